/*
 * Runs a background mail exchange loop: a worker thread started by StartService ticks once a
 * second, and on each check period it pushes Outbox .eml files out over SMTP and pulls mail in
 * from each configured POP3 account and an optional drop folder, filing it into per-user folders.
 * Outgoing files start with x-sender and x-receiver lines, which Send reads and which
 * ParseReceivedEmail also writes for failure notices. All network talk goes through SendAMessage
 * and GetMessage; these share the static received text, and it is reset on each new connection.
 * StopService sets Closing, which the loop, CollectEmail and GetMessage poll, and then waits for
 * ServiceMain to set Closed.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;

namespace ZalnoLio
{
	/// <summary>
	/// This class forms the Send and Receive emails service.
	/// </summary>
	public class SendAndReceive
	{
		/// <summary>
		/// Set by StopService and polled by ServiceMain, CollectEmail and GetMessage, so that a
		/// running check can be cut short.
		/// </summary>
		private static bool Closing=false;
		/// <summary>
		/// Set by ServiceMain once its loop has ended, so StopService knows it can stop waiting.
		/// </summary>
		private static bool Closed=false;
		/// <summary>
		/// Guards StartService against starting a second worker thread, and lets StopService return
		/// at once when nothing is running.
		/// </summary>
		private static bool Running=false;
		/// <summary>
		/// Rebuilt by LoadSettings from the numbered POP3Conn values; Receive walks it in order.
		/// </summary>
		private static ArrayList arrPOP3Connections;

        /// <summary>
        /// Holds text that has been read from the socket but not yet returned as a line. GetMessage
        /// consumes it line by line, and SendEmail and CollectEmail set it to empty after
        /// connecting, so leftovers from the previous server are dropped.
        /// </summary>
        public static string received = "";

		/// <summary>
		/// Relay settings used when SendEmail is called with sendDirect false; DefaultPort applies
		/// only on that path, and direct delivery always uses 25.
		/// </summary>
		public static string DefaultSMTPMail="";
		public static string DefaultUserName="";
		public static string DefaultPassword="";
		public static int DefaultPort=25;

		/// <summary>
		/// Scratch space for each socket Receive call in GetMessage, which reads at most 10000
		/// bytes per call.
		/// </summary>
		public static byte[] buffer=new byte[10000];

        /// <summary>
        /// Set by GetMessage when a socket receive throws, and cleared again by StartService.
        /// </summary>
        public static bool NeedRestart = false;
        /// <summary>
        /// When true, ServiceMain also scans the Outbox about every ten seconds between full
        /// checks.
        /// </summary>
        public static bool SendImmediate = false;

        /// <summary>
        /// The worker running ServiceMain; StopService aborts it if it has not finished in time.
        /// </summary>
        Thread thd;

		/// <summary>
		/// Loads the settings here so the POP3 list and relay values are filled in before
		/// StartService is ever called.
		/// </summary>
		public SendAndReceive()
		{
			arrPOP3Connections=new ArrayList();
			LoadSettings();

		}
		/// <summary>
		/// Reloads the settings on every start, so registry changes take effect after a stop and
		/// start, and clears Closing so the new loop does not exit at once.
		/// </summary>
		public void StartService()
		{
			if (Running) return;

			NeedRestart=false;

			LoadSettings();

			buffer.Initialize();
			Closing = false;
		    
			thd=new Thread(new ThreadStart(ServiceMain));
			if (thd==null)
			{
				System.Windows.Forms.MessageBox.Show("Unable to create thread for checking mail.","Mail Exchange system error");
				Running=false;
				return;
			}
            thd.Start();
            Running = true;
            LogText("SMTP EXT", true, "Service Started");
            LogText("POP3 EXT", true, "Service Started");
            
		}

		/// <summary>
		/// Polls Closed every 100 ms up to 100 times, so it waits about 10 seconds (100 × 100 ms)
		/// before aborting the thread. The stopping message is logged even when the service was not
		/// running.
		/// </summary>
		public void StopService()
		{


            LogText("SMTP EXT", true, "Service Stopping...");
			LogText("POP3 EXT",true,"Service Stopping...");

			if (!Running) return;
			int timeout=100;

			Closing=true;
			Closed=false;

			while (!Closed)
			{
				Thread.Sleep(100);
				timeout--;
				if (timeout==0)
				{
					if (!Closed)
					{
                        thd.Abort();
					}
					Closed=true;
					LogText("SMTP EXT",true,"Service aborted...");
				}
			}
			// Clearing Running and the thread lets a later StartService create a fresh worker.
			thd=null;
			Running=false;
			LogText("SMTP EXT",true,"Service Stopped...");
			LogText("POP3 EXT",true,"Service Stopped...");

		}
		public static void SendEmail()
		{
			Send();
		}
		public static void ReceiveEmail()
		{
			Receive();
		}

		/// <summary>
		/// SecondsToNextCheck starts at 0, so the first pass sends and receives at once. It is then
		/// set to CheckPeriod minutes × 60 (5 gives 300) and counts down one step per tick. The
		/// countdown is reset only after Send and Receive return, so each interval is measured from
		/// the end of the previous check.
		/// </summary>
		public static void ServiceMain()
		{
			int SecondsToNextCheck=0;
			int DelayToSendNew=0;

			while (!Closing)
			{
				
				if (SecondsToNextCheck==0)
				{
					Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Check.ico");

					Send();
					Receive();
		
					Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Running.ico");

					SecondsToNextCheck=StaticSystem.StrToInt(StaticSystem.GetRegValue("CheckPeriod"))*60;
					// An unset or zero CheckPeriod falls back to 600 seconds.
					if (SecondsToNextCheck==0) SecondsToNextCheck=600;
				
				}

				// DelayToSendNew counts ticks between Outbox scans. A scan resets it to 10, so the
				// next scan comes about ten ticks later. If the scan throws, the counter stays at
				// 0, so the scan is retried on the very next tick.
				if (SendImmediate)
				{
					if (DelayToSendNew==0)
					{
						try
						{
							Form1.ForceExist("Outbox");
							string [] checkfiles;

							checkfiles=Directory.GetFiles(StaticSystem.GetCWD()+"\\Outbox\\","*.eml");
							if (checkfiles.Length>0)
							{
								LogText("SMTP EXT",false,"Sending immediately - mail in outbox?");

								Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Check.ico");

								Send();
		
								Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Running.ico");

								LogText("SMTP EXT",false,"Finished sending immediately");
							}
							DelayToSendNew=10;
						}
						catch (Exception)
						{}
					}
					else
					{
						DelayToSendNew--;
					}
				}

				// One tick is a one-second sleep, and time spent in Send or Receive is not
				// counted, so real intervals run longer than the countdown suggests.
				Thread.Sleep(1000);
				SecondsToNextCheck--;
			}

			// This signals StopService that the loop has ended normally, so it can skip aborting
			// the thread.
			Closed=true;

			LogText("POP3 EXT",true,"All checking completed...");
			LogText("SMTP EXT",true,"All checking completed...");
		}

		/// <summary>
		/// POP3 accounts are read from POP3Conn0, POP3Conn1 and onward until the first empty value.
		/// Each value is description|server|port|username|password|leaveCopy. A value such as
		/// "Work|mailhost|110|user|pw|T" splits into six parts and is added. Values with fewer than
		/// six parts are skipped, but the index still advances. An empty value ends the scan, so
		/// entries numbered after a gap are never read.
		/// </summary>
		private void LoadSettings()
		{
            //Settings specific to POP3 and STMP
			arrPOP3Connections=new ArrayList();

			int i2=0;
			bool finished=false;
			while (!finished)
			{
				string pop3conn=StaticSystem.GetRegValue("POP3Conn"+i2.ToString());
				if (pop3conn=="")
				{
					finished=true;
				}
				else
				{
					POP3Connection newPOP3=new POP3Connection();

					string[] details=pop3conn.Split('|');
					if (details.Length>5)
					{
						newPOP3.Description=details[0];
						newPOP3.POP3Server=details[1];
						newPOP3.PortNumber=StaticSystem.StrToInt(details[2]);
						newPOP3.Username=details[3];
						newPOP3.Password=details[4];
						newPOP3.LeaveCopyOnServer=StaticSystem.StrToBool(details[5]);
						arrPOP3Connections.Add(newPOP3);
					}
					i2++;		
				}
			}
            

			DefaultSMTPMail=StaticSystem.GetRegValue("SendViaServer");
			DefaultUserName=StaticSystem.GetRegValue("SendViaUsername");
			DefaultPassword=StaticSystem.GetRegValue("SendViaPassword");
			DefaultPort=StaticSystem.StrToInt(StaticSystem.GetRegValue("SendViaPort"));
            SendImmediate = StaticSystem.StrToBool(StaticSystem.GetRegValue("SendImmediate", "T"));
		}

        #region Logging

        /// <summary>
        /// Writes "dd-MM-yyyy HH:mm:ss TYPE...R...text" for received traffic or "...S..." for sent
        /// traffic. Lines are appended to a file named after today's date in yyyy-MM-dd form, in
        /// the working directory. If the file cannot be opened or written, the write is retried up
        /// to five times, 200 ms apart, and then the line is dropped without an error.
        /// </summary>
        private static void LogText(string logType, bool Received, string logText)
		{
			string txtSendRec="S";
			if (Received)
			{
				txtSendRec="R";
			}
			logText=DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")+" "+logType+"..."+txtSendRec+"..."+logText;

			int retryCount=5;
			bool wasLogged=false;

			while (retryCount>0 && !wasLogged)
			{
				try
				{
					StreamWriter write1 = new StreamWriter(StaticSystem.GetCWD()+"\\"+DateTime.Today.ToString("yyyy-MM-dd")+".log",true);

					write1.WriteLine(logText);
					write1.Flush();
					write1.Close();
					write1=null;
					wasLogged=true;
				}
				catch(Exception)
				{
					retryCount--;
					Thread.Sleep(200);
				}
			}
		}
        #endregion

        #region SendMail
        /// <summary>
        /// Each Outbox .eml must begin with an "x-sender: " line and an "x-receiver: " line, and
        /// everything after them is sent as the message. Direct delivery is tried first and relay
        /// second. The file is deleted only after a successful send, so failed mail stays for the
        /// next run. Files with bad header lines are closed and left in place.
        /// </summary>
        public static void Send()
		{
			LogText("SMTP EXT",false,"Sending mail...");

			string[] arrEmails;
			try
			{
				Form1.ForceExist("Outbox");
				arrEmails=Directory.GetFiles(StaticSystem.GetCWD()+"\\Outbox\\","*.eml");
			}
			catch (Exception e)
			{
				LogText("SMTP EXT",false,"Unable to open Outbox - Error: "+e.Message);
				return;
			}
			if (arrEmails.Length>0)
			{
				Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\CheckOut.ico");
			}
			for (int i=0;i<arrEmails.Length;i++)
			{
				try
				{
					StreamReader readMail=new StreamReader(arrEmails[i]);
					string sender=readMail.ReadLine();
					string rcpt=readMail.ReadLine();
					bool valid=true;
					// The 10-character "x-sender: " prefix and the 12-character "x-receiver: "
					// prefix need lengths of at least 11 and 13. That keeps the Substring calls
					// below in range and guarantees at least one character after each prefix.
					if (sender==null || sender.Length<11) 
					{
						valid=false;
					}
					if (rcpt==null || rcpt.Length<13)
					{
						valid=false;
					}
					if (valid)
					{
						if(sender.Substring(0,10)!="x-sender: ") 
						{
							valid=false;
						}
						if(rcpt.Substring(0,12)!="x-receiver: ") 
						{
							valid=false;
						}
					}
					if (valid)
					{
						sender=sender.Substring(10);
						rcpt=rcpt.Substring(12);
						// The rest of the file, from its third line on, becomes the DATA content,
						// including any further header lines it holds.
						string emContent=readMail.ReadToEnd();
						readMail.Close();
					
						bool sent=false;

						if (SendEmail(sender,rcpt,emContent,true))
						{
							sent=true;
						}
						if (sent==false)
						{
							if (SendEmail(sender,rcpt,emContent,false))
							{
								sent=true;
							}
						}
						if (sent)
						{
							// The file is deleted only on success; an exception thrown for one
							// file is caught below and logged, and the loop moves on to the next
							// file.
							File.Delete(arrEmails[i]);
							LogText("SMTP EXT",false,"E-mail sent from "+sender+" to "+rcpt);
						}
						else
						{
							LogText("SMTP EXT",false,"Unable to send e-mail from "+sender+" to "+rcpt);
						}

					}
					else
					{
						readMail.Close();
					}
				}
				catch(Exception e)
				{
					LogText("SMTP EXT",false,"Unable to send e-mail file "+arrEmails[i]+" - Error: "+e.Message);
				}
			}
			LogText("SMTP EXT",false,"All mail sent.");

			Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Check.ico");
		}

		public static bool SendEmail(string xSender,string xReceiver,string emailBody, bool sendDirect)
		{

			Socket sktDestination;
			IPHostEntry IPHostToSend=null;

			int atPos;
			string xReceiverDomain;
			string xSenderDomain;

			atPos=xReceiver.IndexOf("@");
			if (atPos<1)
			{
				return false;
			}
			if (atPos>=xReceiver.Length-1)
			{
				return false;
			}
			xReceiverDomain=xReceiver.Substring(atPos+1);

			atPos=xSender.IndexOf("@");
			if (atPos<1)
			{
				return false;
			}
			if (atPos>=xSender.Length-1)
			{
				return false;
			}
			xSenderDomain=xSender.Substring(atPos+1);

			if (sendDirect)
			{
				try
				{
					// Each failed lookup throws a SocketException that is swallowed, so the next
					// name is tried. Only the last lookup can reach the outer catch, which logs it
					// and returns false.
					try {IPHostToSend=Dns.Resolve("mail."+xReceiverDomain);} catch (SocketException) {}
					if (IPHostToSend==null)
					{
						try {IPHostToSend=Dns.Resolve("www."+xReceiverDomain);} catch (SocketException) {}
					}
					if (IPHostToSend==null)
					{
						IPHostToSend=Dns.Resolve(xReceiverDomain);
					}
				}
				catch(Exception e)
				{
					LogText("POP3 EXT",true,"DNS Error: "+e.Message);
					return false;
				}
			}
			else
			{
				if (DefaultSMTPMail=="")
				{
					return false;
				}
				try
				{
					IPHostToSend=Dns.Resolve(DefaultSMTPMail);
				}
				catch(Exception e)
				{
					LogText("POP3 EXT",true,"DNS Error: "+e.Message);
					return false;
				}
			}
			if (IPHostToSend==null)
			{
				return false;
			}

			IPEndPoint endPoint;
			int PortToSendMail=25;
			if (!sendDirect)
			{
				PortToSendMail=DefaultPort;
			}

			try
			{
				// Only AddressList[0] is used; if connecting to it fails, the method returns false
				// without trying other addresses.
				endPoint = new IPEndPoint(IPHostToSend.AddressList[0],PortToSendMail);
				sktDestination=new Socket(endPoint.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
				
				sktDestination.Connect(endPoint);

			}
			catch(Exception e)
			{
				LogText("POP3 EXT",true,"Socket Error: "+e.Message);
				return false;
			}

			received="";

			string Message="";
		
			try
			{
				// The 10 passed to GetMessage is a limit in minutes, counted from the last data
				// that arrived.
				Message=GetMessage(10,sktDestination);
				LogText("SMTP EXT",true,Message);
				if (IsError(Message,false))
				{
					QuitConnection("SMTP EXT",sktDestination);
					return false;
				}
			}
			catch (Exception e)
			{
				LogText("POP3 EXT",true,"Connect Error: "+e.Message);
				return false;
			}

			/****
		HELO <SP> <domain> <CRLF>

		EHLO <SP> <domain> <CRLF>
			 ****/

			bool smtpAuthSuccess = false;

			// Authentication is attempted only for relay delivery and only when a password is
			// configured; otherwise smtpAuthSuccess stays false and HELO is used.
			if (!sendDirect)
			{
				if (DefaultPassword!="")
				{
					SendAMessage("SMTP EXT","EHLO "+xSenderDomain,sktDestination);
					Message=GetMessage(10,sktDestination);
					LogText("SMTP EXT",true,Message);
					if (!IsError(Message,false))
					{

						/**
						 * If we get a reply here, it will be one line... "250<SP><domain><SP><greeting><CRLF>"

						 * However - it might not be a reply - it becomes a multi-line response:
						250<CRLF>
						250-PIPELINING<CRLF>
						250-DSN<CRLF>
						250-AUTH=LOGIN<CRLF>
						250-some keyword<CRLF>
						250 blah<CRLF>

						Normally this can be ignored and the first line stripped off
						 */
						bool finishedGrabbing=false;
						bool supportsAUTH=false;
						while (!finishedGrabbing)
						{
							// A fourth character of "-" marks a continuation line. Lines are read
							// until one lacks it, as with "250 HELP". Each line read here is
							// checked at characters 4 to 7, so "250-AUTH LOGIN" sets supportsAUTH.
							// The first EHLO line is not checked this way, and neither is any line
							// of eight characters or fewer.
							if (Message.Length>3 && Message.Substring(3,1)=="-")
							{
								Message=GetMessage(10,sktDestination);
								LogText("SMTP EXT",true,Message);
								if (IsError(Message,false))
								{
									finishedGrabbing=true;
								}
								if (Message.Length>8)
								{
									if (Message.Substring(4,4).ToUpper()=="AUTH")
									{
										supportsAUTH=true;

									}
								}
							}
							else
							{
								finishedGrabbing=true;
							}
						}

						// If the last EHLO line was an error, AUTH is skipped and the HELO
						// fallback below runs on the same connection.
						if (!IsError(Message,false))
						{
							if (supportsAUTH)
							{
								// The flag is set to true first and cleared by any error reply to
								// AUTH LOGIN, the username or the password. Both values are sent
								// in Base64, so the username "user" goes out as "dXNlcg==".
								smtpAuthSuccess=true;
								SendAMessage("SMTP EXT","AUTH LOGIN",sktDestination);
								Message=GetMessage(10,sktDestination);
								LogText("SMTP EXT",true,Message);
								if (IsError(Message,false))
								{
									smtpAuthSuccess=false;
								}
								if (smtpAuthSuccess)
								{
									string enUserName = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(DefaultUserName));
									SendAMessage("SMTP EXT", enUserName,sktDestination);
									Message=GetMessage(10,sktDestination);
									LogText("SMTP EXT",true,Message);
									if (IsError(Message,false))
									{
										smtpAuthSuccess=false;
									}				
								}
								if (smtpAuthSuccess)
								{
									string enPassWrd = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(DefaultPassword));
									// An empty log type stops SendAMessage from logging the
									// encoded password; a masked line is logged in its place.
									SendAMessage("",enPassWrd,sktDestination ) ;
									LogText("SMTP EXT",false,"********");
									Message=GetMessage(10,sktDestination);
									LogText("SMTP EXT",true,Message);
									if (IsError(Message,false))
									{
										smtpAuthSuccess=false;
									}				
								}
							}
						}
					}
				}
			}

			// Also reached after a failed AUTH step, so HELO is then sent on the connection that
			// has already been through EHLO.
			if (!smtpAuthSuccess)
			{
				SendAMessage("SMTP EXT","HELO "+xSenderDomain,sktDestination);
				Message=GetMessage(10,sktDestination);
				LogText("SMTP EXT",true,Message);

				if (IsError(Message,false))
				{
					QuitConnection("SMTP EXT",sktDestination);
					return false;
				}
			}


			/*****
		MAIL <SP> FROM:<reverse-path> <CRLF>
			*****/
			SendAMessage("SMTP EXT","MAIL FROM: "+xSender,sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("SMTP EXT",true,Message);
			if (IsError(Message,false))
			{
				QuitConnection("SMTP EXT",sktDestination);
				return false;
			}

			/*****
		RCPT <SP> TO:<forward-path> <CRLF>
			*****/
			SendAMessage("SMTP EXT","RCPT TO: "+xReceiver,sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("SMTP EXT",true,Message);
			if (IsError(Message,false))
			{
				QuitConnection("SMTP EXT",sktDestination);
				return false;
			}

			/*****
		DATA <CRLF>
			*****/
			SendAMessage("SMTP EXT","DATA",sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("SMTP EXT",true,Message);
			if (IsError(Message,false))
			{
				QuitConnection("SMTP EXT",sktDestination);
				return false;
			}

			/*****
			However, before sending the text, all lines beginning
			with '.' will be doubled ('..'). These headers will be (supposed to be) removed
			by the destination server...?
			 *****/


			bool atEnd=false;

			// The body is split on "\n", each "\r" is removed, and every line is sent with IsData
			// true so dot-stuffing applies. "A\r\n\r\nB" is sent as "A", "" and "B". An empty
			// first line (indPos 0) goes out as a blank line. A body that ends with a newline
			// sends one extra empty line before the terminator.
			while (!atEnd)
			{
				int indPos=emailBody.IndexOf("\n");
				
				string toSend="";
				if (indPos>0)
				{
					toSend=emailBody.Substring(0,indPos);
					emailBody=emailBody.Substring(indPos+1);
				}
				else if (indPos==0)
				{
					emailBody=emailBody.Substring(1);
				}
				else
				{
					toSend=emailBody;
					emailBody="";
					atEnd=true;
				}
				SendAMessage("",toSend.Replace("\r",""),sktDestination,true);
			}

			/*****
			When done, send a '.' on an otherwise blank line.
			Then wait for the OK.
			 *****/

			SendAMessage("",".",sktDestination);
			// The body is not logged; "<data>" is logged in its place.
			LogText("SMTP EXT",false,"<data>");
			Message=GetMessage(10,sktDestination);
			LogText("SMTP EXT",true,Message);
			if (IsError(Message,false))
			{
				QuitConnection("SMTP EXT",sktDestination);
				return false;
			}

			QuitConnection("SMTP EXT",sktDestination);
			return true;
		}
        #endregion

        #region ReceiveMail

        /// <summary>
        /// POP3 accounts are handled first, then the DropFolder. Each drop-folder .eml is read
        /// whole, filed and then deleted. An exception stops the remaining files for this run.
        /// Files already filed are gone, and the file that failed stays for the next run. The icon
        /// is reset at the end only if a drop-folder file changed it.
        /// </summary>
        public static void Receive()
		{
			bool iconUnchanged=true;
			LogText("POP3 EXT",false,"Receiving mail...");
			for (int i=0;i<arrPOP3Connections.Count;i++)
			{
				POP3Connection thisPOP3=(POP3Connection)arrPOP3Connections[i];

				LogText("POP3 EXT",false,"Receiving mail from "+thisPOP3.Description);

				CollectEmail(thisPOP3);

				LogText("POP3 EXT",false,"Mail received from "+thisPOP3.Description);
			}
			
			string DropFolder=StaticSystem.GetRegValue("DropFolder");
			if (DropFolder!="")
			{
				LogText("POP3 EXT",false,"Receiving mail from IIS DropFolder");

				try
				{
					string [] incomingEmails=Directory.GetFiles(StaticSystem.GetRegValue("DropFolder"),"*.eml");

					for (int i=0;i<incomingEmails.Length;i++)
					{
						if (iconUnchanged)
						{
							Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\CheckIn.ico");
							iconUnchanged=false;
						}
						StreamReader readEml=new StreamReader(incomingEmails[i]);
						string emailtext=readEml.ReadToEnd();
						readEml.Close();
						ParseReceivedEmail(emailtext);
						File.Delete(incomingEmails[i]);
					} 
				}
				catch(Exception e)
				{
					LogText("POP3 EXT",false,"Unable to receive mail from IIS DropFolder: "+e.Message);
				}

				LogText("POP3 EXT",false,"Mail received from IIS DropFolder");

			}
			LogText("POP3 EXT",false,"All mail received");

			if (!iconUnchanged)
			{
				Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Check.ico");
			}
						

		}

		/// <summary>
		/// Identifiers of messages already fetched are kept in a .prev file in the working
		/// directory, named after the server with backslashes removed; "mailhost" gives
		/// "mailhost.prev". The session runs greeting, USER, PASS and STAT, then UIDL or a LIST
		/// fallback, then RETR for each new message. It then rewrites .prev, sends DELE when copies
		/// are not kept, and ends with QUIT.
		/// </summary>
		private static void CollectEmail(POP3Connection pop3conn)
		{
			ArrayList arrPrevIdentsLoaded=new ArrayList();
			string[] arrPrevIdents=null;

			Stream prevFile;
			StreamReader prevReader;
			try
			{
				prevReader=new StreamReader(StaticSystem.GetCWD()+"\\"+pop3conn.POP3Server.Replace("\\","")+".prev");

				String prevText = prevReader.ReadToEnd();
				prevReader.Close();

				arrPrevIdents=prevText.Split('|');

				for (int i=0;i<arrPrevIdents.Length;i++)
				{
					arrPrevIdentsLoaded.Add(arrPrevIdents[i]);
				}
			}
			catch (System.Exception)
			{
				// A missing or unreadable .prev leaves arrPrevIdentsLoaded empty, so every message
				// on the server counts as new.
				arrPrevIdents=null;
			}
		
			Socket sktDestination;
			IPHostEntry IPHostToGet=null;
			
			try
			{
				IPHostToGet=Dns.Resolve(pop3conn.POP3Server);
			}
			catch(Exception e)
			{
				LogText("POP3 EXT",true,"DNS Error: "+e.Message);
				return;
			}

			IPEndPoint endPoint;
			try
			{
				endPoint = new IPEndPoint(IPHostToGet.AddressList[0],pop3conn.PortNumber);

				sktDestination=new Socket(endPoint.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
				
				sktDestination.Connect(endPoint);

			}
			catch(Exception e)
			{
				LogText("POP3 EXT",true,"Fatal error: "+e.Message);
				return;
			}
			received="";

			if (Closing)
			{
				return;
			}

			string Message=GetMessage(10,sktDestination);
			LogText("POP3 EXT",true,Message);
			// IsFatalError is checked first, because GetMessage has already sent QUIT and closed
			// the socket when it returns a -FATAL line. Plain -ERR replies are answered with QUIT
			// here.
			if (IsFatalError(Message))
			{
				return;
			}
			if (IsError(Message,true))
			{
				QuitConnection("POP3 EXT",sktDestination);
				return;
			}

			if (Closing)
			{
				return;
			}

			SendAMessage("POP3 EXT","USER "+pop3conn.Username,sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("POP3 EXT",true,Message);
			if (IsFatalError(Message))
			{
				return;
			}
			if (IsError(Message,true))
			{
				QuitConnection("POP3 EXT",sktDestination);
				return;
			}
		
			if (Closing)
			{
				return;
			}
			SendAMessage("POP3 EXT","PASS "+pop3conn.Password,sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("POP3 EXT",true,Message);
			if (IsFatalError(Message))
			{
				return;
			}
			if (IsError(Message,true))
			{
				QuitConnection("POP3 EXT",sktDestination);
				return;
			}

			if (Closing)
			{
				return;
			}

			SendAMessage("POP3 EXT","STAT",sktDestination);
			Message=GetMessage(10,sktDestination);
			LogText("POP3 EXT",true,Message);
			if (IsFatalError(Message))
			{
				return;
			}
			if (IsError(Message,true))
			{
				QuitConnection("POP3 EXT",sktDestination);
				return;
			}

			// A STAT reply of "+OK 3 1200" gives arrStat[1] = "3". With zero messages the session
			// ends early and .prev is left as it was.
			string[] arrStat=Message.Split(' ');
			if (Convert.ToInt32(arrStat[1])==0)
			{
				QuitConnection("POP3 EXT",sktDestination);
				return;
			}

			if (Closing)
			{
				return;
			}

			ArrayList emailsToGet=new ArrayList();

			SendAMessage("POP3 EXT","UIDL",sktDestination);
			Message=GetMessage(10,sktDestination);

			if (IsFatalError(Message))
			{
				return;
			}

			// If UIDL is refused, LIST is used instead. Each "number size" line then yields only a
			// message number, with no identifier, and is always marked for download.
			if (IsError(Message,true))
			{
				SendAMessage("POP3 EXT","LIST",sktDestination);
				bool finished=false;
				Message=GetMessage(10,sktDestination);
				LogText("POP3 EXT",true,Message);
				if (IsFatalError(Message))
				{
					return;
				}
				if (IsError(Message,true))
				{
					QuitConnection("POP3 EXT",sktDestination);
					return;
				}

				while (!finished)
				{
					if (Closing)
					{
						return;
					}

					Message=GetMessage(10,sktDestination);
					LogText("POP3 EXT",true,Message);
					if (IsFatalError(Message))
					{
						return;
					}
					if (Message==".")
					{
						finished=true;
					}
					else
					{

						string[] emailfound=Message.Split(' ');

						ReadEmail newEmail=new ReadEmail();

						newEmail.number=emailfound[0];
						newEmail.todownload=true;

											
						emailsToGet.Add(newEmail);
					}
				}

			}
			else
			{
				bool finishedEmail=false;
				while (!finishedEmail)
				{
					if (Closing)
					{
						return;
					}

					Message=GetMessage(10,sktDestination);
					LogText("POP3 EXT",true,Message);
					if (IsFatalError(Message))
					{
						return;
					}

					if (Message==".")
					{
						finishedEmail=true;
					}
					else
					{
						// A UIDL line "1 abc" gives number "1" and ident "abc". A match in the
						// .prev list marks the message as already fetched, and setting j to the
						// count stops the search at the first match. Lines without a space are
						// skipped.
						string[] emailfound=Message.Split(' ');
					
						if (emailfound.Length>1)
						{
							string ident=emailfound[1];
							bool todownload=true;
							
							for (int j=0;j<arrPrevIdentsLoaded.Count;j++)
							{
								string sc=(string)arrPrevIdentsLoaded[j];
								if (sc==ident)
								{
									todownload=false;
									j=arrPrevIdentsLoaded.Count;
								}
							}
					
							ReadEmail newEmail=new ReadEmail();
					
							newEmail.number=emailfound[0];
							newEmail.ident=ident;
							newEmail.todownload=todownload;
												
							emailsToGet.Add(newEmail);
						}
					}
				}
			}
					
			for (int i=0;i<emailsToGet.Count;i++)
			{
				if (Closing)
				{
					return;
				}

				ReadEmail email=(ReadEmail)emailsToGet[i];
				if (email.todownload)
				{
					Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\CheckIn.ico");

					SendAMessage("POP3 EXT","RETR "+email.number,sktDestination);
					Message=GetMessage(10,sktDestination);
					LogText("POP3 EXT",true,Message);
					if (IsFatalError(Message))
					{
						// A fatal reply removes every entry from i onward that still needed
						// downloading, then ends the outer loop by setting i to the count. Those
						// messages are then neither recorded in .prev nor deleted, while entries
						// already known stay listed.
						for (int j=emailsToGet.Count-1;j>=i;j--)
						{
							if (((ReadEmail)emailsToGet[j]).todownload) emailsToGet.RemoveAt(j);
						}
						i=emailsToGet.Count;
					}
					else if (!IsError(Message,true))
					{
						string emailtext="";
						email.loaded=true;
						bool finishedEmail=false;
						while (!finishedEmail)
						{
							Message=GetMessage(10,sktDestination);
							
							if (IsFatalError(Message))
							{
								LogText("POP3 EXT",true,Message);
								for (int j=emailsToGet.Count-1;j>=i;j--)
								{
									if (((ReadEmail)emailsToGet[j]).todownload) emailsToGet.RemoveAt(j);
								}
								i=emailsToGet.Count;
								finishedEmail=true;
								email.loaded=false;
							}
							else if (Message==".")
							{
								finishedEmail=true;
							}
							else
							{
								// POP3 dot-stuffing is undone by removing one leading ".", so
								// "..x" becomes ".x"; the lines are rejoined with CRLF.
								if (Message.StartsWith(".")) Message=Message.Substring(1);
								emailtext+=Message+"\r\n";
							}
						}
						if (email.loaded)
						{
							LogText("POP3 EXT",true,"<data>");
					
							ParseReceivedEmail(emailtext);
						}
					}
					Form1.SELBELIXIcon.Icon = new System.Drawing.Icon(StaticSystem.GetCWD()+"\\Check.ico");
				}
			}


			// The .prev file is rewritten from scratch with the identifier of every message loaded
			// now or already known, so identifiers no longer on the server drop out. "a|b|" is
			// trimmed to "a|b". A Closing break writes a partial list, and any write error is
			// ignored.
			try
			{
				
				prevFile = File.Create(StaticSystem.GetCWD()+"\\"+pop3conn.POP3Server.Replace("\\","")+".prev");
				StreamWriter sw1 = new StreamWriter(prevFile); 
		
				string newPrevText="";

				for (int i=0;i<emailsToGet.Count;i++)
				{
					if (Closing)
					{
						break;
					}

					ReadEmail email=(ReadEmail)emailsToGet[i];
					if (email.ident!="" && (email.loaded || !email.todownload))
					{
						newPrevText=newPrevText+email.ident+"|";
					}
				}
				if (newPrevText.Length>1)
				{
					newPrevText=newPrevText.Substring(0,newPrevText.Length-1);
				}

				sw1.Write(newPrevText);
				sw1.Flush();
				sw1.Close();
			}
			catch (Exception)
			{
			}

			if (!pop3conn.LeaveCopyOnServer)
			{
				// DELE is sent for every message that was loaded or already known; the replies are
				// logged but not checked. A Closing return here skips QUIT.
				for (int i=0;i<emailsToGet.Count;i++)
				{
					if (Closing)
					{
						return;
					}

					ReadEmail email=(ReadEmail)emailsToGet[i];
					if (email.loaded || !email.todownload)
					{
					
						//after getting email delete it from server.
						SendAMessage("POP3 EXT","DELE "+email.number,sktDestination);
						Message=GetMessage(10,sktDestination);
						LogText("POP3 EXT",true,Message);
					}
				}
			}
			QuitConnection("POP3 EXT",sktDestination);
		}

		/// <summary>
		/// An archive copy is written first when KeepCopy is set. The header lines, up to the first
		/// blank line, are then uppercased and scanned. X-RECEIVER lines take priority: the first
		/// one clears recipients gathered from earlier To: and Cc: lines, and later To: and Cc:
		/// lines are then ignored. Recipients become "username|ADDRESS" entries, and unknown ones
		/// follow UNDAction. The mail then passes OKToReceive, copy rules and the per-account
		/// writes.
		/// </summary>
		private static void ParseReceivedEmail(string emailtext) 
		{
			ArrayList arrAccounts=new ArrayList();
			ArrayList arrFailedAccounts=new ArrayList();

			if (StaticSystem.StrToBool(StaticSystem.GetRegValue("KeepCopy")))
			{
				string fileName=DateTime.Now.Ticks.ToString("X");
				string archivePath=StaticSystem.GetCWD()+"\\Archive";
				Form1.ForceExist("Archive");
				StreamWriter sw2=new StreamWriter(archivePath+"\\"+fileName+".eml");
				sw2.Write(emailtext);
				sw2.Flush();
				sw2.Close();
			}

			string SenderRecorded="";
			bool foundReceiver=false;
			string[] arrLines=emailtext.Split('\n');
			for (int i=0;i<arrLines.Length;i++)
			{
				string ln=arrLines[i].ToUpper().Replace("\r","");
				if (ln=="")
				{
					// Setting i to the length ends the loop after this pass; the empty line
					// matches none of the checks below.
					i=arrLines.Length;
				}

				string receiver="";

				// A length over 12 leaves at least one character after the 11-character
				// "X-RECEIVER:"; the length check on the To:/Cc: test does the same for its
				// 3-character prefix.
				if (ln.Length>12)
				{
					if (ln.Substring(0,11)=="X-RECEIVER:")
					{
						if (!foundReceiver)
						{
							arrAccounts.Clear();
						}
						foundReceiver=true;
						receiver=TidyEmail(ln.Substring(11));
					}
				}
				if (ln.Length>4&!foundReceiver)
				{
					if (ln.Substring(0,3)=="TO:" || ln.Substring(0,3)=="CC:")
					{
						receiver=TidyEmail(ln.Substring(3));
					}
				}
				if (receiver!="")
				{
					string receiveremail=receiver;
					bool foundReceiverEmail=false;
					for (int a=0;a<POP3Server.arrUsers.Count;a++)
					{
						UserDetails aUser=(UserDetails)POP3Server.arrUsers[a];
						for (int n=0;n<aUser.arrEmails.Count;n++)
						{
							string anEmail=(string)aUser.arrEmails[n];
							// Both sides are uppercase here. Setting n to the count stops at the
							// first match for this user only, so an address listed under two users
							// delivers to both.
							if (anEmail.ToUpper()==receiveremail)
							{
								string accountPlusReceiver=aUser.Username+"|"+receiveremail;
								if (arrAccounts.IndexOf(accountPlusReceiver)==-1)
								{
									arrAccounts.Add(accountPlusReceiver);
								}
								foundReceiverEmail=true;
								n=aUser.arrEmails.Count;
							}
						}
					}
		
					if (!foundReceiverEmail)
					{
						string accountPlusReceiver="";
						// Action 0 files to the Undeliverable account, 1 adds the address to the
						// failure notice, 2 drops it, and 3 forwards it to the ForwardUNDTo
						// account. The IndexOf checks keep any one account from being listed
						// twice.
						switch (StaticSystem.StrToInt(StaticSystem.GetRegValue("UNDAction")))
						{
							case 0:
								arrAccounts.Add("Undeliverable|<undeliverable>");
								break;
							case 1:
								arrFailedAccounts.Add(receiveremail);
								break;
							case 2:
								break;

							case 3:
								accountPlusReceiver=StaticSystem.GetRegValue("ForwardUNDTo")+"|<undeliverable>";
								if (arrAccounts.IndexOf(accountPlusReceiver)==-1)
								{
									arrAccounts.Add(accountPlusReceiver);
								}
								break;
						}
					}
				}
				// Only the first From: line is kept, reduced to a bare address by TidyEmail.
				if (ln.Length>6 && SenderRecorded=="")
				{
					if (ln.Substring(0,5).ToUpper()=="FROM:")
					{
						SenderRecorded=ln.Substring(5);
						SenderRecorded=TidyEmail(SenderRecorded);
					}
				}
			}
			// With no deliverable account left, UNDAction is applied once more to the message as a
			// whole.
			if (arrAccounts.Count==0)
			{
				string accountPlusReceiver="";
				switch (StaticSystem.StrToInt(StaticSystem.GetRegValue("UNDAction")))
				{
					case 0:
						arrAccounts.Add("Undeliverable|<undeliverable>");
						break;
					case 1:
						arrFailedAccounts.Add("No destination address given.");
						break;
					case 2:
						break;
					case 3:
						accountPlusReceiver=StaticSystem.GetRegValue("ForwardUNDTo")+"|<undeliverable>";
						if (arrAccounts.IndexOf(accountPlusReceiver)==-1)
						{
							arrAccounts.Add(accountPlusReceiver);
						}
						break;
				}
			}
			// The failure notice is written into the Outbox with x-sender and x-receiver lines, so
			// a later Send delivers it to the recorded sender.
			if (arrFailedAccounts.Count>0)
			{
				string fileName=DateTime.Now.Ticks.ToString("X")+arrAccounts.Count.ToString();
				string outboxPath=StaticSystem.GetCWD()+"\\Outbox";
				Form1.ForceExist("Outbox");
				StreamWriter swout2=new StreamWriter(outboxPath+"\\"+fileName+".eml");
				swout2.WriteLine("x-sender: postmaster@defaultwebsitename");
				swout2.WriteLine("x-receiver: "+SenderRecorded);
				swout2.WriteLine("from: postmaster@defaultwebsitename");
				swout2.WriteLine("to: "+SenderRecorded);
				swout2.WriteLine ("Subject: Delivery Status Notification (Failure)");
				swout2.WriteLine ("This is an automatically generated delivery status notification.");
				swout2.WriteLine ("");
				swout2.WriteLine ("Delivery to the following recipient(s) failed:");
				swout2.WriteLine ("");
				for (int i=0;i<arrFailedAccounts.Count;i++)
				{
					swout2.WriteLine ((string)arrFailedAccounts[i]);
				}
				swout2.Flush();
				swout2.Close();
			}
			// A rejection stops delivery, but any archive copy and failure notice have already
			// been written. emailtext is passed by ref, so the call may replace the text that is
			// filed below.
			if (!SMTPServer.OKToReceive("",SenderRecorded,ref emailtext,false))
			{
				return;
			}
			// num is fixed at the original count, so accounts appended as auto-forwards are not
			// themselves passed through the rules. Removing entry a steps a and num back, so no
			// entry is skipped. With [A,B], SendOriginalTo on A gives [B, X|<auto-forward>] with
			// num 1, and B is handled next. userIndex is passed by ref, and the user at the
			// resulting index receives the copy.
			int num=arrAccounts.Count;
			for (int a=0;a<num;a++)
			{

				string theAccount=(string)arrAccounts[a];
				string[] accountSplit=theAccount.Split('|');
				int userIndex=POP3Server.FindUser(accountSplit[0]);
				if (userIndex>-1)
				{
					CopyRuleAction copyAction=POP3Server.CopyActions(ref userIndex,SenderRecorded,accountSplit[1],CopyRuleEvent.OnMailReceived,emailtext);
					UserDetails copyUser=(UserDetails)POP3Server.arrUsers[userIndex];
					switch(copyAction)
					{
						case CopyRuleAction.SendCopyTo:
							arrAccounts.Add(copyUser.Username+"|<auto-forward>");
							break;
						case CopyRuleAction.SendOriginalTo:
							arrAccounts.Add(copyUser.Username+"|<auto-forward>");
							arrAccounts.RemoveAt(a);
							a--;
							num--;
							break;
						case CopyRuleAction.Delete:
							arrAccounts.RemoveAt(a);
							a--;
							num--;
							break;
					}
				}
			}
			
			// Each account gets its own copy in a folder named after the account under the working
			// directory. Adding i to the tick-based name keeps two copies written in the same tick
			// from colliding.
			for (int i=0;i<arrAccounts.Count;i++)
			{
				string account=(string)arrAccounts[i];
				string[] accountSplit=account.Split('|');

				string fileName=DateTime.Now.Ticks.ToString("X")+i.ToString();
				string userPath=StaticSystem.GetCWD()+"\\"+accountSplit[0];
				Form1.ForceExist(accountSplit[0]);
				StreamWriter sw2=new StreamWriter(userPath+"\\"+fileName+".eml");
				sw2.Write(emailtext);
				sw2.Flush();
				sw2.Close();
			}
		}

		/// <summary>
		/// QUIT is sent without waiting for a reply before the socket is closed.
		/// </summary>
		private static void QuitConnection(string LogType,Socket readSkt)
		{
			SendAMessage(LogType,"QUIT",readSkt);
			readSkt.Close();
		}

		/// <summary>
		/// With POP3 true, any reply of three or more characters that does not start with "+OK"
		/// (any case) counts as an error, while shorter ones do not. For SMTP, a leading 4 or 5
		/// counts, so "550 ..." is an error and "354 ..." is not, as does a "-FATAL" line from
		/// GetMessage. An empty reply is never an error.
		/// </summary>
		private static bool IsError(string response,bool POP3)
		{
			if (POP3)
			{
				if (response.Length<3)
				{
					return false;
				}
				if (response.Substring(0,3).ToUpper()=="+OK")
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			if (response.Length<1) 
			{
				return false;
			}
			if (response.Substring(0,1)=="5" || response.Substring(0,1)=="4")
			{
				return true;
			}
			
			if (response.Length<6) 
			{
				return false;
			}
			if (response.Substring(0,6)=="-FATAL")
			{
				return true;
			}
			else
			{
				return false;
			}
			

			
		}

		private static bool IsFatalError(string response)
		{
			// Matches only the "-FATAL" lines built by GetMessage; it needs six or more
			// characters.
			if (response.Length>5)
			{
				if (response.Substring(0,6)=="-FATAL")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A line starting with "." is dot-stuffed, so ".x" goes out as "..x". A lone "." is
		/// stuffed only as data, which lets the terminating "." command through unchanged. The text
		/// is sent as ASCII with CRLF added, so characters outside ASCII become "?". The call
		/// returns true when Send reports any bytes written, and false on exception.
		/// </summary>
		private static bool SendAMessage(string LogType,string message,Socket theSkt,bool IsData=false)
		{

			// A line of mail data that is a lone "." is stuffed too; the end-of-data "." is not.
			if (message.Length>1 || (IsData && message.Length>0))
			{
				if (message.Substring(0,1)==".")
				{
					message="."+message;
				}
			}
			string messageLog=message;
			if (messageLog.StartsWith("PASS "))
			{
				messageLog="PASS ********";
			}
			message=message+"\r\n";

			byte[] bufferToSend = System.Text.Encoding.ASCII.GetBytes(message);

			

			try
			{
				//set socket to time out and pass from sleeping state after a few minutes	    
	    
				theSkt.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendTimeout,60000);
	    
				// Send the message.
				if (theSkt.Send(bufferToSend,0,bufferToSend.Length,SocketFlags.None)>0)
				{
					if (LogType!="")
					{
						LogText(LogType,false,messageLog);
					}
					return true;
				}

				
				return false;
			}
			catch (Exception e)
			{
				if (LogType!="")
				{
					LogText(LogType,false,"FATAL ERROR: "+e.Message);
				}
				
				return false;
			}		



       
			
		}

		/// <summary>
		/// The method returns one line, without its CRLF, from received, and reads more only when
		/// no full line is buffered. lineEnd -1 means search again, and -2 means nothing was found,
		/// so read. With received "250-A\r\n250 B\r\n", the first call returns "250-A" and the next
		/// returns "250 B" and empties received. Every failure path sends QUIT, closes the socket
		/// and returns a "-FATAL" line.
		/// </summary>
		private static string GetMessage(int timeouts,Socket theSkt)
		{
			DateTime timeToQuit=DateTime.Now.AddMinutes(timeouts);

			int ret;

			int lineEnd=-1;

			string ReturnMessage;
			while (true)
			{
				if (Closing)
				{
					QuitConnection("POP3 EXT",theSkt);
					return "-FATAL ERROR: Closing down server";
				}

				if (lineEnd>-2)
				{
					if (lineEnd==-1)
					{
						lineEnd=received.IndexOf("\r\n");
					}
	
					// A CRLF at the very start is an empty line; it is consumed and returned as
					// "".
					if (lineEnd==0)
					{
						received=received.Substring(2);
						return "";
					}
					else if (lineEnd>0)
					{
						ReturnMessage=received.Substring(0,lineEnd);
						// When the CRLF ends the buffer, received is cleared rather than cut past
						// its end.
						if (lineEnd>=received.Length-2)
						{
							received="";
						}
						else
						{
							received=received.Substring(lineEnd+2);
						}
						return ReturnMessage;
					}
					lineEnd=-2;
				}

				

				ret=0;
		
				try
				{
					// Each receive waits at most 60 seconds; a timeout throws, which the catch
					// turns into a fatal line and sets NeedRestart.
					theSkt.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,60000);

					ret=theSkt.Receive(buffer,0,buffer.Length,SocketFlags.None);

				}
				catch (Exception e)
				{
					NeedRestart=true;
					QuitConnection("POP3 EXT",theSkt);
					return "-FATAL Error receiving: "+e.Message;
				}

				if (ret > 0)
				{
					
					received+=System.Text.Encoding.ASCII.GetString(buffer, 0, ret);
					// look for the line end in all that has come, as its CR and LF may arrive apart
					lineEnd=-1;
					
					timeToQuit=DateTime.Now.AddMinutes(timeouts);
				}
				else
				{
					// A zero-byte receive means the server closed the connection.
					QuitConnection("POP3 EXT",theSkt);
					return "-FATAL Connection closed by the server";
				}
	
				if (DateTime.Now>=timeToQuit)
				{
					QuitConnection("POP3 EXT",theSkt);
					return "-FATAL Timed out waiting for response";
				}
			}
			
		}

		/// <summary>
		/// Text between "&lt;" and "&gt;" wins, so "Name &lt;a@b&gt;" gives "a@b". Without that,
		/// the first space-separated word is kept, so "a@b (x)" gives "a@b". "&lt;&gt;" has nothing
		/// inside, so it falls through and comes back as "&lt;&gt;".
		/// </summary>
		public static string TidyEmail(string rawemail)
		{
			string ret=rawemail.Trim();
			int findIndex=ret.IndexOf("<");
			if (findIndex>-1)
			{
				int findIndex2=ret.IndexOf(">");
				if (findIndex2>findIndex+1)
				{
					return ret.Substring(findIndex+1,findIndex2-findIndex-1).Trim();
				}
			}
			findIndex=ret.IndexOf(" ");
			if (findIndex==-1) return ret;
			return ret.Substring(0,findIndex);
		}
		#endregion

    }
}
