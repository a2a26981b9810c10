using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections;

namespace ZalnoLio
{
	
	//**************************
	// Handles POP3 connections
	//**************************

	public class POP3Server
	{

		/// <summary>
		/// Set by StopService and read by the check thread and the socket callbacks; once true, all
		/// sending and receiving stops and the check thread closes every connection.
		/// </summary>
		public static bool IsClosing = false;
		public static bool HasClosed = false;
		private IPEndPoint popEndPoint;
		private Socket popSocket = null;
		public static int POP3Port;
		public static int MaxConns;
		public static int Timeout;
		public static int ConnectionNumber = 0;
		public Thread checkThread = null;
		public System.AsyncCallback AcceptConnectionCallback;
		public System.AsyncCallback ReceiveDataCallback;
		public bool ServiceStarted = false;
		public static bool OpenNewAccept = false;

		/// <summary>
		/// Shared by the accept callback, the receive callbacks and the check thread; adds,
		/// removes and the check thread's scans lock it.
		/// </summary>
		public static ArrayList arrConns = new ArrayList();
		public static ArrayList arrUsers;
		public static ArrayList arrRules = new ArrayList();

		public POP3Server()
		{
			arrUsers = new ArrayList();
			LoadSettings();
		}

		private void LoadSettings()
		{
			// Falls back to port 110, 10 connections and a 10 minute idle timeout
			// when the registry values are absent.
			POP3Port		= StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Port", "110"));
			MaxConns		= StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Conns", "10"));
			Timeout			= StaticSystem.StrToInt(StaticSystem.GetRegValue("POP3Timeout", "10"));

			// order is username/password/emails

			arrUsers.Clear();		// load users next

			// Users are read from consecutive values User0, User1 and so on; the first empty value
			// ends the list, so a gap hides every later user.
			int i = 0;
			bool Done = false;
			bool Over = false;
			while (!Done)
			{
				// Once MaxMailboxes users are loaded, later entries are still parsed but not
				// added, so a limit of 3 keeps User0 to User2.
				if (Form1.MaxMailboxes > 0 && Form1.MaxMailboxes <= arrUsers.Count)
				{
					Over = true;
				}

				string strUser = StaticSystem.GetRegValue("User"+i.ToString());
				if (strUser == "") { Done = true; }
				else
				{
					// Create UserDetails object and store in array
					UserDetails user = new UserDetails();
					string[] arrDetails = strUser.Split('|');
					// Entries without at least a username and a password are skipped but still
					// advance the index.
					if (arrDetails.Length > 1)
					{
						user.Username = arrDetails[0];
						user.Password = arrDetails[1];
					
						// Every field after the password is an email address for this user.
						for (int j=2; j < arrDetails.Length; j++)
						{
							user.arrEmails.Add(arrDetails[j]);
						}

						if (!Over)
						{
							arrUsers.Add(user);
						}
					}

					i++;
				}
			} // of while

			CopyMailForm.LoadRules(arrRules);

		}

		private static void LogText(string logType, bool Received, string logText)
		{
			string Direction = "S";
			if (Received) {Direction = "R";}
			string Line = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")+" "+logType+"..."+Direction+"..."+logText;
			// A locked or busy log file is retried five times, 200 ms apart, and the line is
			// dropped after that.
			int Attempts = 5;
			bool Done = false;
			while (Attempts > 0 && !Done)
			{
				try
				{
					StreamWriter sw = new StreamWriter((StaticSystem.GetCWD()+"\\"+DateTime.Today.ToString("yyyy-MM-dd")+".log"), true);
					sw.WriteLine(Line);
					sw.Flush();
					sw.Close();
					sw = null;
					Done = true;
				}
				catch(System.Exception)
				{
					Attempts--;
					Thread.Sleep(200);
				}
			}
		}

		public void StartService()
		{
			if (ServiceStarted) {return;}
			// The check thread sets HasClosed once it has closed every connection on shutdown, and
			// StopService waits for that.
			HasClosed = false;
			IsClosing = false;

			LoadSettings();
			AcceptConnectionCallback = new AsyncCallback(OnNewAccept);
			ReceiveDataCallback = new AsyncCallback(OnReceivedData);

			LogText("POP3 INT", false, "Service started");

			// create endpoints
			try
			{
				popEndPoint = new IPEndPoint(IPAddress.Any, POP3Port);
			}
			catch (System.Exception exep)
			{
				LogText("POP3 INT", false, exep.Message);
				LogText("POP3 INT", false, "Service halted after error");
				return;
			}

			// create sockets
			popSocket = new Socket(popEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			// Lets the port be bound again straight after a restart instead of waiting for the old
			// socket to clear.
			popSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

			// bind the listening sockets to the endpoints; a port in use closes the socket again
			try {popSocket.Bind(popEndPoint);} catch (System.Exception) {popSocket.Close(); throw;}

			// Set before Listen, so a failure in Bind leaves the service marked as stopped.
			ServiceStarted = true;

			// start the listeners
			popSocket.Listen(5);

			// setup an accept callback
			popSocket.BeginAccept(AcceptConnectionCallback, popSocket);

			// spawn a thread
			checkThread = new Thread(new ThreadStart(CheckThread));
			checkThread.Start();
		}
	
		public static void CheckThread()
		{
			int i;
			while (!IsClosing)
			{
				// check timeouts
				lock (arrConns) for (i=0; i < arrConns.Count; i++)
				{
					recSocketData rsd = (recSocketData) arrConns[i];
					// A connection idle longer than Timeout minutes is closed; with Timeout 10, a
					// last activity at 12:00 is cut at about 12:10, within two seconds of the
					// check.
					if (rsd.lastActivity < DateTime.Now.AddMinutes(-Timeout))
					{
						LogText("POP3 INT", false, "Connection ("+rsd.ConnectionNumber.ToString()+") timed out.");
						KillConnection(rsd);
						// KillConnection removes the entry from arrConns, so the index steps back
						// to avoid skipping the next connection.
						i--;
					}
				}
				Thread.Sleep(2000);
			}
			lock (arrConns) for (i=0; i < arrConns.Count; i++)
			{
				recSocketData rsd = (recSocketData) arrConns[i];
				LogText("POP3 INT", false, "Connection ("+rsd.ConnectionNumber.ToString()+") closed on shutdown.");
				KillConnection(rsd);
				i--;
			}
			HasClosed = true;
		}

		public void StopService()
		{
			if (!ServiceStarted) {return;}
			LogText("POP3 INT", false, "Service stopping");
			IsClosing = true;
			// Waits for the check thread to close all connections before the listening socket is
			// closed.
			while (!HasClosed) {Thread.Sleep(2000);}

			if (popSocket != null) {popSocket.Close();}
			popSocket = null;
			popEndPoint = null;
			LogText("POP3 INT", false, "Service stopped");

			ServiceStarted = false;
		}

		public void OnNewAccept(IAsyncResult ar)
		{
			if (IsClosing) {return;}

			// create accept socket for this session
			Socket Listener = (Socket) ar.AsyncState;
			Socket acceptSock = Listener.EndAccept(ar);

			// create data structure for this connection
			recSocketData rsd = new recSocketData();
			rsd.acceptSocket = acceptSock;
			ConnectionNumber++;
			rsd.ConnectionNumber = ConnectionNumber;

			LogText("POP3 INT", true, "New connection ("+rsd.ConnectionNumber.ToString()+") requested from "+acceptSock.RemoteEndPoint.ToString());

			// listen for another connection
			Listener.BeginAccept(AcceptConnectionCallback, Listener);		// Listener is Session, Acceptor is new socket to send/recv

			// send an error and disconnect if we've maxed out
			if (arrConns.Count >= MaxConns)
			{
				SendPOPMessage("-ERR Maximum connections exceeded. Please try again later.", acceptSock);
				acceptSock.Shutdown(SocketShutdown.Both);
				acceptSock.Close();
				LogText("POP3 INT", true, "Connection ("+rsd.ConnectionNumber.ToString()+") closed: maximum connections exceeded.");
				return;				
			}

			// add connection object to arraylist
			lock (arrConns) {arrConns.Add(rsd);}

			// Say welcome & move onto reading
			if (!SendPOPMessage("+OK SELBELIX server ready.", acceptSock))
			{
				KillConnection(rsd);
				return;
			}

			acceptSock.BeginReceive(rsd.buffer, 0, rsd.buffer.Length, SocketFlags.None, ReceiveDataCallback, rsd);
		}
	
		public bool SendPOPMessage(string message, Socket writeSocket)
		{
			if (IsClosing) {return false;}
			return SendPOPMessage(message, writeSocket, false);
		}

		public bool SendPOPMessage(string message, Socket writeSocket, bool IsData)
		{
			if (IsClosing) {return false;}

			// Byte-stuffs a leading period so the client cannot read a data line as the
			// end-of-data marker; a lone "." that is not data is left as is, which is how
			// terminators are sent.
			if (message.StartsWith(".") && (message.Length > 1 || IsData))
			{
				message = "." + message;
			}
			string Bmessage = message + "\r\n" ;
			
			// translate into bytes & send
			Byte[] SendBytes = Encoding.ASCII.GetBytes(Bmessage);
			writeSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 5000);
			int result;
			try
			{
				result = writeSocket.Send(SendBytes, 0, SendBytes.Length, SocketFlags.None);
			}
			catch(System.Exception){result=0;}

			// Compares bytes sent with character count, which match because ASCII gives one byte
			// per character.
			if (result < message.Length) {return false;}

			if (IsData)
			{
				POP3Server.LogText("POP3 INT", false, "<message data>");
			}
			else
			{
				POP3Server.LogText("POP3 INT", false, message);
			}

			return true;
		}

		public void OnReceivedData(IAsyncResult ar)
		{
			if (IsClosing) {return;}

			// get the connection
			recSocketData rsd = (recSocketData) ar.AsyncState;

			// get the bytes
			int bytes=0;
			try
			{
				bytes = rsd.acceptSocket.EndReceive(ar);
			}
			catch(System.Exception)
			{
				// A failed EndReceive closes the connection.
				KillConnection(rsd);
				return;
			}

			// see if we lost a connection
				rsd.lastActivity = DateTime.Now;

				bool socketActive = true;
				if (bytes>0)
				{
					rsd.readString = rsd.readString + Encoding.ASCII.GetString(rsd.buffer, 0, bytes);

					// we have a packet - look for a line feed
					int i = rsd.readString.IndexOf("\n");

					// while we've got a whole command
					while (i > -1 && socketActive)
					{
						// process if not a blank line (cr)
						if (i > 0)
						{
							// its all receieved so prepare for next command
							socketActive = ParseCommand(rsd.readString.Substring(0, i), rsd);
						}
						// is there anything left in the buffer?
						if (i < rsd.readString.Length-1)
						{
							rsd.readString = rsd.readString.Substring(i+1);
						}
						else
						{
							rsd.readString = "";
						}
						i = rsd.readString.IndexOf("\n");
					}
				
					// if our socket is active
					if (socketActive)
					{
						rsd.acceptSocket.BeginReceive(rsd.buffer, 0, rsd.buffer.Length, SocketFlags.None, ReceiveDataCallback, rsd);
					}
				}
				else
				{
					// process last command; the client has gone, so the connection closes
					if (rsd.readString.Length > 1) {ParseCommand(rsd.readString, rsd);}
					socketActive = false;
				}

				if (socketActive)	// Everything is ok
				{
					rsd.lastActivity = DateTime.Now;
				}
				else
				{
					KillConnection(rsd);
				}
		}

		public static void KillConnection(recSocketData rsd)
		{

			// Shutdown is called before Close; on a socket that is already closed or reset it throws.
			try {rsd.acceptSocket.Shutdown(SocketShutdown.Both);} catch (System.Exception) {}
			rsd.acceptSocket.Close();
			lock (arrConns)
			{
				int ci = arrConns.IndexOf(rsd);
				if (ci > -1)
				{
					LogText("POP3 INT", true, "Closed connection ("+rsd.ConnectionNumber.ToString()+").");
					arrConns.RemoveAt(ci);
				}
			}
		}
	
		public bool ParseCommand(string command, recSocketData rsd)
		{
			// remove '\n'
			string CmdLine = command.Replace("\n", "");
			
			// remove '\r' if needed
			CmdLine = CmdLine.Replace("\r", "");

			// track telnet
			string logLine = command;
			// The password is masked in the log but the username is logged in full.
			if (CmdLine.ToUpper().StartsWith("PASS")) {logLine = "PASS ****";}
			LogText("POP3 INT", true, logLine);

			// split by spaces
			string[] Params = CmdLine.Split(' ');
			if (Params.Length == 0)
			{
				return SendPOPMessage("-ERR No command", rsd.acceptSocket);
			}

			string cmd = Params[0].ToUpper();

			if (cmd == "USER")	// log in as user
			{
				// A new USER always clears any earlier login on this connection.
				rsd.user = null;
				rsd.IsLoggedIn = false;
				
				if (Params.Length < 2)
				{
					return SendPOPMessage("-ERR Must specify a user.", rsd.acceptSocket);
				}

				for (int i=0; i < arrUsers.Count; i++)
				{
					UserDetails ud = (UserDetails) arrUsers[i];
					if (ud.Username.ToUpper() == Params[1].ToUpper())
					{
						rsd.user = ud;
						i = arrUsers.Count;
					}
				}

				if (rsd.user == null)
				{
					SendPOPMessage("-ERR Invalid user or password.", rsd.acceptSocket);
					// Returning false closes the connection after an unknown username.
					return false;
				}

				// Lock mailbox if already checked within last 15 minutes
				if (rsd.user.Locked)
				{
					DateTime LT = rsd.user.LockTime;
					// A lock older than 15 minutes is treated as stale and cleared, so a client
					// that never sent QUIT cannot hold a mailbox forever.
					if (LT < DateTime.Now.AddMinutes(-15))
					{
						rsd.user.Locked = false;
					}
					else
					{
						rsd.user = null;
						return SendPOPMessage("-ERR Mailbox for "+Params[1]+" is locked.", rsd.acceptSocket);
					}
				}

				return SendPOPMessage("+OK Password required for " + Params[1] + ".", rsd.acceptSocket);
			}

			if (cmd == "PASS")	// specify password to log in
			{

				// user not specified prior to pass
				if (rsd.user == null)
				{
					SendPOPMessage("-ERR Must specify user first.", rsd.acceptSocket);
					return false;
				}

				// already logged in
				if (rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR Already logged in.", rsd.acceptSocket);
				}

				if (Params.Length < 2)
				{
					return SendPOPMessage("-ERR Must specify a password.", rsd.acceptSocket);
				}

				// Takes everything after the first space, so a password may itself contain spaces.
				int sp = CmdLine.IndexOf(" ");	// NOT params.length as spaces in password would count...
				string password = CmdLine.Substring(sp + 1);
				if (password != rsd.user.Password)
				{
					return SendPOPMessage("-ERR Invalid user or password.", rsd.acceptSocket);
				}

				// user is logged in
				rsd.IsLoggedIn = true;
				
				// go and collect mail
				rsd.CollectMail();
				
				// lock mailbox
				rsd.user.Locked = true;
				rsd.user.LockTime = DateTime.Now;			

				return SendPOPMessage("+OK Mailbox locked and ready - "+rsd.user.Username+" has "+rsd.numMessages.ToString()+" message(s) ("+rsd.totaloctets.ToString()+").", rsd.acceptSocket);
			}

			if (cmd == "TOP")	// get the headers and first y lines of message x
			{
				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}

				// check params
				if (Params.Length < 3)
				{
					return SendPOPMessage("-ERR Invalid command.", rsd.acceptSocket);
				}

				// Message numbers are 1-based on the wire and 0-based in the list; a non-number
				// becomes the index StrToInt gives minus one.
				int messageNum = StaticSystem.StrToInt(Params[1]) - 1;

				// verify message number (shouldn't be needed, but eh)
				if (messageNum < 0 || messageNum >= rsd.messages.Count)
				{
					return SendPOPMessage("-ERR No such message number.", rsd.acceptSocket);
				}

				// One extra line is counted for the blank line that ends the headers, so TOP 5 2
				// sends all headers, the blank line and two body lines.
				int numlines = 1 + StaticSystem.StrToInt(Params[2]);
				messageData md = (messageData) rsd.messages[messageNum];

				if (md.Deleted)
				{
					return SendPOPMessage("-ERR Message is deleted.", rsd.acceptSocket);
				}
				SendPOPMessage("+OK Data Follows.", rsd.acceptSocket);

				// split into lines and count them out
				string sm = md.GetMessageBody();
				string[] lines = sm.Split('\n');

				// Lines are not counted until the first blank line, so headers never count against
				// the line limit.
				bool InHeaders = true;

				for (int i=0; i < lines.Length; i++)
				{
					string line = lines[i].Replace("\r", "");

					// the first blank line ends the headers
					if (line == "") {InHeaders = false;}
					SendPOPMessage(line, rsd.acceptSocket, true);

					if (!InHeaders)
					{
						numlines--;
						if (numlines == 0) {i = lines.Length;}
					}
				}

				return SendPOPMessage(".", rsd.acceptSocket);
			}

			if (cmd == "LIST")	// gets details of messages
			{
				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}
				
				if (Params.Length > 1)
				{
					int MessageNumber = StaticSystem.StrToInt(Params[1]);
					int arrIndex = MessageNumber - 1;
					if (arrIndex < 0 || arrIndex >= rsd.messages.Count)
					{
						return SendPOPMessage("-ERR No such message number.", rsd.acceptSocket);
					}
					messageData md = (messageData) rsd.messages[arrIndex];
					if (md.Deleted)
					{
						return SendPOPMessage("-ERR Message is deleted.", rsd.acceptSocket);
					}
					return SendPOPMessage("+OK " + MessageNumber.ToString() + " " + md.Octets.ToString(), rsd.acceptSocket);
				}

				// The counts exclude deleted messages, while the numbers listed below keep their
				// original positions.
				if (!SendPOPMessage("+OK " + rsd.numMessages.ToString() + " messages (" + rsd.totaloctets.ToString() + " octets).", rsd.acceptSocket))
				{
					return false;
				}

				for (int i=0; i < rsd.messages.Count; i++)
				{
					int n = i + 1;
					messageData md = (messageData) rsd.messages[i];
					if (!md.Deleted)
					{
						if (!SendPOPMessage(n.ToString() + " " + md.Octets.ToString(), rsd.acceptSocket))
						{
							return false;
						}
					}
				}

				// must send a line with just a period to finish (post data)
				return SendPOPMessage(".", rsd.acceptSocket);
			}

			if (cmd == "UIDL")	// gets unique ids of messages
			{
				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}
				
				if (Params.Length > 1)
				{
					int MessageNumber = StaticSystem.StrToInt(Params[1]);
					int arrIndex = MessageNumber - 1;
					if (arrIndex < 0 || arrIndex >= rsd.messages.Count)
					{
						return SendPOPMessage("-ERR No such message number.", rsd.acceptSocket);
					}
					messageData md = (messageData) rsd.messages[arrIndex];
					if (md.Deleted)
					{
						return SendPOPMessage("-ERR Message is deleted.", rsd.acceptSocket);
					}
					return SendPOPMessage("+OK " + MessageNumber.ToString() + " " + md.GetUIDL(), rsd.acceptSocket);
				}

				if (!SendPOPMessage("+OK " + rsd.numMessages.ToString() + " messages (" + rsd.totaloctets.ToString() + " octets).", rsd.acceptSocket))
				{
					return false;
				}

				for (int i=0; i < rsd.messages.Count; i++)
				{
					int n = i + 1;
					messageData md = (messageData) rsd.messages[i];
					if (!md.Deleted)
					{
						if (!SendPOPMessage(n.ToString() + " " + md.GetUIDL(), rsd.acceptSocket))
						{
							return false;
						}
					}
				}

				// must send a line with just a period to finish (post data)
				return SendPOPMessage(".", rsd.acceptSocket);
			}

			if (cmd == "STAT")	// gets count and size of messages
			{
				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}
				return SendPOPMessage("+OK " + rsd.numMessages.ToString() + " " + rsd.totaloctets.ToString(), rsd.acceptSocket);
			}

			if (cmd == "QUIT")	// end session
			{
				SendPOPMessage("+OK SELBELIX server signing off.", rsd.acceptSocket);
				if (rsd.user != null && rsd.IsLoggedIn)
				{
					rsd.user.Locked = false;
				}
				// Files are only removed here, so deletions are lost if the client disconnects
				// without QUIT.
				rsd.UpdateAllMessages();
				// returning false makes the connection close
				return false;
			}
			
			if (cmd == "RETR")	// get mail
			{

				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}
				if (Params.Length < 2)
				{
					return SendPOPMessage("-ERR No message number given.", rsd.acceptSocket);
				}

				int MessageNumber = StaticSystem.StrToInt(Params[1]);
				int arrIndex = MessageNumber - 1;
				if (arrIndex < 0 || arrIndex >= rsd.messages.Count)
				{
					return SendPOPMessage("-ERR No such message number.", rsd.acceptSocket);
				}

				messageData md = (messageData) rsd.messages[arrIndex];
				if (md.Deleted)
				{
					return SendPOPMessage("-ERR Message is deleted.", rsd.acceptSocket);
				}

				if (!SendPOPMessage("+OK "+md.Octets.ToString()+" octets", rsd.acceptSocket))
				{
					return false;
				}
				if (!SendPOPMessage(md.GetMessageBody().Replace("\n.", "\n.."), rsd.acceptSocket, true))
				{
					return false;
				}
				return SendPOPMessage(".", rsd.acceptSocket);
			}

			if (cmd == "DELE")	// delete mail
			{

				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}

				if (Params.Length < 2)
				{
					return SendPOPMessage("-ERR No message number given.", rsd.acceptSocket);
				}

				int MessageNumber = StaticSystem.StrToInt(Params[1]);
				int arrIndex = MessageNumber - 1;

				// verify message number
				if (arrIndex < 0 || arrIndex >= rsd.messages.Count)
				{
					return SendPOPMessage("-ERR No such message number.", rsd.acceptSocket);
				}

				messageData md = (messageData) rsd.messages[arrIndex];
				if (md.Deleted)
				{
					return SendPOPMessage("-ERR Message is deleted.", rsd.acceptSocket);
				}

				rsd.DeleteMessage(md);

				return SendPOPMessage("+OK Message deleted.", rsd.acceptSocket);
			}
			
			if (cmd == "NOOP")	// no operation
			{
				return SendPOPMessage("+OK", rsd.acceptSocket);
			}

			if (cmd == "RSET")	// undelete mail
			{
				if (!rsd.IsLoggedIn)
				{
					return SendPOPMessage("-ERR User is not logged in.", rsd.acceptSocket);
				}

				for (int i=0; i < rsd.messages.Count; i++)
				{
					messageData md = (messageData) rsd.messages[i];
					if (md.Deleted)
					{
						rsd.UndeleteMessage(md);
					}
				}
				return SendPOPMessage("+OK", rsd.acceptSocket);
			}
			
			// invalid command!
			return SendPOPMessage("-ERR Invalid command", rsd.acceptSocket);
		}

		/// <summary>
		/// Returns the action of the first matching rule for this event and user; on a match UserID
		/// is changed to the rule's target user. FromUser -1 matches any user.
		/// </summary>
		public static CopyRuleAction CopyActions(ref int UserID, string Sender, string Receiver, CopyRuleEvent firedEvent, string emailBody)
		{
			for (int i=0; i < arrRules.Count; i++)
			{
				CopyRule cr = (CopyRule) arrRules[i];
				if (cr.Event == firedEvent)
				{
					if (cr.FromUser == -1 || cr.FromUser == UserID)
					{
						bool KeepGoing = true;

						// All non-empty match fields must be found, case-insensitively, for the
						// rule to apply.
						if (cr.SenderMatch != "")
						{
							if (Sender.ToUpper().IndexOf(cr.SenderMatch.ToUpper()) == -1) {KeepGoing = false;}
						}

						if (cr.RecipientMatch != "")
						{
							if (Receiver.ToUpper().IndexOf(cr.RecipientMatch.ToUpper()) == -1) {KeepGoing = false;}
						}

						if (cr.HeaderMatch != "")
						{
							// The headers end at the first blank line, or with the mail when it has
							// none; the body text starts with that blank line.
							int l = emailBody.IndexOf("\r\n\r\n");
							if (l < 0) {l = emailBody.Length;}
							string h = emailBody.Substring(0, l);
							if (h.ToUpper().IndexOf(cr.HeaderMatch.ToUpper()) == -1) {KeepGoing = false;}
						}

						if (cr.BodyMatch != "")
						{
							int l = emailBody.IndexOf("\r\n\r\n");
							if (l < 0) {l = emailBody.Length;}
							string h = emailBody.Substring(l);
							if (h.ToUpper().IndexOf(cr.BodyMatch.ToUpper()) == -1) {KeepGoing = false;}
						}

						if (KeepGoing)
						{
							UserID = cr.ToUser;
							return cr.Action;
						}
					}
				}
			}
			return CopyRuleAction.NoAction;
		}

		/// <summary>
		/// Returns the zero-based position in arrUsers, matched case-insensitively, or -1 when
		/// absent.
		/// </summary>
		public static int FindUser(string username)
		{
			for (int i=0; i < arrUsers.Count; i++)
			{
				UserDetails ud = (UserDetails) arrUsers[i];
				if (ud.Username.ToUpper() == username.ToUpper()) {return i;}
			}
			return -1;
		}
	}

	/// <summary>
	/// State for one POP3 connection: its socket, partial input, login and the mailbox snapshot.
	/// </summary>
	public class recSocketData
	{
		public Socket acceptSocket = null;
		public UserDetails user = null;
		public bool IsLoggedIn = false;
		public bool IsDone = false;
		public ArrayList messages = null;
		/// <summary>
		/// Each receive reads at most 1000 bytes.
		/// </summary>
		public byte[] buffer = new byte[1000];
		public string readString = "";

		/// <summary>
		/// Track only messages not marked deleted, so STAT and LIST reflect pending deletions.
		/// </summary>
		public long totaloctets = 0;
		public int numMessages = 0;

		public int ConnectionNumber = 0;

		public System.DateTime lastActivity = DateTime.Now;

		public recSocketData()
		{
			messages = new ArrayList();
			buffer.Initialize();
		}

		public void DeleteMessage (messageData message)
		{
			// Repeated calls are ignored, so the counters drop only once per message.
			if (message.Deleted) {return;}
			message.Deleted = true;
			numMessages--;
			totaloctets = totaloctets - message.Octets;
		}

		public void UndeleteMessage (messageData message)
		{
			if (!message.Deleted) {return;}
			message.Deleted = false;
			numMessages++;
			totaloctets = totaloctets + message.Octets;
		}

		public void CollectMail()
		{

			// Create a list of all the RFC822 encoded messages within this directory
			// There will only be messages pointed here IFF the transport checked the mail
			// recently, so this list is always up-to-date
			messages = new ArrayList();
			totaloctets = 0;
			numMessages = 0;

			// Path of the user's mail folder
			string path = StaticSystem.GetCWD()+"\\"+user.Username;
			
			// ensure the directories exist in case users were added when offline
			Form1.ForceExist(user.Username);
			

			// Only files ending in .eml are offered as messages, in the order the file system
			// returns them.
			string[] fileEntries = Directory.GetFiles(path, "*.eml");
			// Get the size and filename of every file in that directory

			for (int i=0; i < fileEntries.Length; i++)
			{
				// Create the message data
				messageData md = new messageData();
				md.MessageFileName = fileEntries[i];
				
				FileInfo fi = new FileInfo(fileEntries[i]);
				// Size is the file's byte count, used as the octet count in LIST, STAT and RETR.
				md.Octets = fi.Length;
				totaloctets = totaloctets + md.Octets;

				// Check if the file has been read at all via POP3
				md.Unread = true;
				md.Deleted = false;

				// add it to the arraylist
				messages.Add(md);
				numMessages++;
			}
		}

		public void UpdateAllMessages()
		{
			// Update all the messages (i.e. delete them whether for real, remove property or whatever)
			for (int i=0; i < messages.Count; i++)
			{
				messageData md = (messageData) messages[i];
				md.UpdateMessage();
			}
		}
	}

	public class messageData
	{

		public String MessageFileName = "";
		public long Octets = 0;
		public bool Unread = true;
		public bool Deleted = false;

		public messageData()
		{

		}

		public string GetMessageBody()
		{
			// Deleted messages return this text instead of reading the file.
			if (Deleted) {return "-ERR Message Deleted.";}

			StreamReader sr = new StreamReader(MessageFileName);
			string messageData = sr.ReadToEnd();
			sr.Close();
			Unread = false;
			return messageData;
		}

		public string GetUIDL()
		{
			// The UIDL is the file name without folder or extension, so "C:\mail\bob\abc.def.eml"
			// gives "abc".
			string UIDL = MessageFileName;
			int i = UIDL.LastIndexOf("\\");
			if (i > -1)
			{
				UIDL = UIDL.Substring(i+1);
			}

			i = UIDL.IndexOf(".");
			if (i > 0) {UIDL = UIDL.Substring(0,i);}
			return UIDL;
		}

		public void UpdateMessage()
		{
			// Removes the file only for messages marked deleted; others are left untouched.
			if (Deleted) {File.Delete(MessageFileName);}
		}
	
	}

}
