/*
 * Runs a small SMTP listener: StartService binds the port, and asynchronous accept and receive
 * callbacks gather each client's bytes into lines. ParseCommand walks each line through the MAIL,
 * RCPT and DATA exchange, keeping its state in the connection's smtpSocketData. When a message
 * ends, ForwardEmails applies copy rules and writes one .eml file per recipient, either into a
 * local user's folder after OKToReceive filters attachments, or into an Outbox folder for external
 * addresses. A background thread drops idle connections, and the static IsClosing and HasClosed
 * flags hand shutdown over between StopService and that thread.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Collections;

namespace ZalnoLio
{
    public class SMTPServer
    {
        /// <summary>
        /// Set by StopService so the callbacks and sends return early and CheckThread leaves its
        /// loop; HasClosed is set by that thread once every connection has been killed, and
        /// StopService waits for it.
        /// </summary>
        public static bool IsClosing = false;
        public static bool HasClosed = false;

        /// <summary>
        /// Static lists shared by all connections, one raw line per entry from trusted.dat,
        /// junk.dat and attach.dat; entries may hold * wildcards as used by FindInList and
        /// OKToReceive.
        /// </summary>
        public static ArrayList arrTrusted = new ArrayList();
        public static ArrayList arrJunkSenders = new ArrayList();
        public static ArrayList arrAttachments = new ArrayList();
        /// <summary>
        /// Lets OKToReceive load the lists on first use when no server instance has loaded them
        /// yet.
        /// </summary>
        public static bool arrays_loaded = false;

        #region Settings

        IPEndPoint smtpEndPoint;
        Socket smtpSocket = null;
        /// <summary>
        /// Static, so the constructor and LoadSettings of any instance replace or refill the one
        /// list every connection reads.
        /// </summary>
        public static ArrayList arrUsers;
        public AsyncCallback ReceiveDataCallback;
        public AsyncCallback AcceptConnectionCallback;
        public System.Threading.Thread checkThread = null;

        public bool ServiceStarted = false;

        /// <summary>
        /// Read from the registry by LoadSettings; Timeout is in minutes, as CheckThread uses it
        /// with AddMinutes.
        /// </summary>
        public static int SMTPPort;
        public static int MaxConns;
        public static int Timeout;

        public SMTPServer()
        {
            arrUsers = new ArrayList();
            LoadSettings();
        }

        /// <summary>
        /// Registry values User0, User1 and so on are read in order until the first empty one, each
        /// split on '|' into username, password and any number of email addresses, so "u|p|e1|e2"
        /// gives one user with two addresses. An entry without '|' is skipped but the index still
        /// advances, so later users still load.
        /// </summary>
        void LoadSettings()
        {
            SMTPPort = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPPort", "25"));
            MaxConns = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPConns", "10"));
            Timeout = StaticSystem.StrToInt(StaticSystem.GetRegValue("SMTPTimeout", "10"));

            arrUsers.Clear();
            int i = 0;
            bool done = false;
            while (!done) {
                string s = StaticSystem.GetRegValue("User" + i.ToString());
                if (s == "") {
                    done = true;
                } else {
                    UserDetails ud = new UserDetails();
                    string[] details = s.Split('|');
                    if (details.Length > 1) {
                        ud.Username = details[0];
                        ud.Password = details[1];
                        for (int z = 2; z < details.Length; z++) {
                            ud.arrEmails.Add(details[z]);
                        }
                        arrUsers.Add(ud);
                    }
                    i++;
                }
            }
            LoadStaticData();
        }

        /// <summary>
        /// Refills the three static lists and the attachment mode, then marks them loaded; calling
        /// it again picks up edited files.
        /// </summary>
        public static void LoadStaticData()
        {
            LoadEmailList(arrTrusted, "trusted.dat");
            LoadEmailList(arrJunkSenders, "junk.dat");
            LoadEmailList(arrAttachments, "attach.dat");
            AcceptOnlyAttachmentsInList = StaticSystem.StrToBool(StaticSystem.GetRegValue("OnlyListedAttachments"));
            arrays_loaded = true;
        }

        /// <summary>
        /// Reads the file from the working directory, one untrimmed line per entry; if it cannot be
        /// opened the list is simply left empty.
        /// </summary>
        static void LoadEmailList(ArrayList list, string filename)
        {
            // Function to load list of email addresses to accept
            list.Clear();
            System.IO.StreamReader sr;
            try {
                sr = new System.IO.StreamReader(StaticSystem.GetCWD() + "\\" + filename);
            } catch (Exception) { // cant open trusted list!
                // treat as empty list
                return;
            }
            bool done = false;
            while (!done) {
                string s = sr.ReadLine();
                if (s == null) {
                    done = true;
                } else {
                    list.Add(s);
                }
            }
            sr.Close();
        }

        #endregion
        /// <summary>
        /// Incremented for every accepted socket, refused ones included, to tag that connection's
        /// log lines.
        /// </summary>
        public static int ConnectionNumber = 0;
        /// <summary>
        /// Live connections; every Add and RemoveAt on it is done under lock(arrConns).
        /// </summary>
        public static ArrayList arrConns = new ArrayList();

        /// <summary>
        /// Appends one line to a log file named for today's date (yyyy-MM-dd.log) in the working
        /// directory: timestamp, type, R or S for direction, then the text, e.g. "SMTP
        /// INT...S...Service started" after the date. Opening can fail while another thread holds
        /// the file, so it tries up to five times 200 ms apart and then drops the line.
        /// </summary>
        static void LogText(string logType, bool Received, string logText)
        {
            // Writes Log text to log file
            // First attempt to open log file
            string logDirection = "S";
            if (Received) {
                logDirection = "R";
            }
            string line = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + " " +
                logType + "..." + logDirection + "..." + logText;
            int TryCount = 5;
            bool IsLogged = false;
            while (TryCount > 0 && !IsLogged) {
                try {
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(StaticSystem.GetCWD() + "\\" + DateTime.Today.ToString("yyyy-MM-dd") +
                        ".log", true);
                    sw.WriteLine(line);
                    sw.Flush();
                    sw.Close();
                    sw = null;
                    IsLogged = true;
                } catch (Exception) {
                    // Couldn't open log file, wait a while and try again
                    TryCount--;
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Settings are reloaded on every start, so registry changes apply after a restart. A bind
        /// failure closes the socket and rethrows with ServiceStarted still false, so a later call
        /// can try again; the first BeginAccept and the timeout thread start only after a
        /// successful bind.
        /// </summary>
        public void StartService()
        {
            if (ServiceStarted) {
                // Cant start server as its already started!
                return;
            }
            // Cleared here so a service stopped earlier can run again; otherwise the new check
            // thread would exit at once.
            HasClosed = false;
            IsClosing = false;

            LoadSettings();
            // Setup callbacks and event delegates
            ReceiveDataCallback = new AsyncCallback(OnReceivedData);
            AcceptConnectionCallback = new AsyncCallback(OnNewAccept);
            LogText("SMTP INT", false, "Service started");

            // Setup the SMTP Port to listen on
            try {
                smtpEndPoint = new IPEndPoint(IPAddress.Any, SMTPPort);
            } catch (Exception Ex) {
                LogText("SMTP INT", false, Ex.Message);
                LogText("SMTP INT", false, "Service halted after error");
                return;
            }
            // Server socket creation
            smtpSocket = new Socket(smtpEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            smtpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            try { smtpSocket.Bind(smtpEndPoint); } catch (Exception) { smtpSocket.Close(); throw; }
            ServiceStarted = true;

            // Listen and Accept connection
            smtpSocket.Listen(5);
            smtpSocket.BeginAccept(AcceptConnectionCallback, smtpSocket);
            // Now run the thread to check for connection timeouts
            checkThread = new System.Threading.Thread(new System.Threading.ThreadStart(CheckThread));
            checkThread.Start();
        }

        /// <summary>
        /// Every two seconds, kills connections whose last activity is older than Timeout minutes;
        /// with Timeout 10, a client silent since 10:00 goes at the first check after 10:10.
        /// KillConnection removes the entry at i, so i steps back to visit the item that moved into
        /// its place; KillConnection takes lock(arrConns) again, which works because the monitor is
        /// reentrant on the same thread.
        /// </summary>
        public static void CheckThread()
        {
            while (!IsClosing) {
                lock (arrConns) for (int i = 0; i < arrConns.Count; i++) {
                    smtpSocketData d = (smtpSocketData)arrConns[i];
                    if (d.lastActivity < DateTime.Now.AddMinutes(-Timeout)) {
                        // Connection has timed out
                        LogText("SMTP INT", false, "Connection (" + d.ConnectionNumber.ToString() + ") timed out.");
                        KillConnection(d);
                        i--;
                    }

                }
                System.Threading.Thread.Sleep(2000);
            }
            // Close all connections
            lock (arrConns) for (int i = 0; i < arrConns.Count; i++) {
                smtpSocketData d = (smtpSocketData)arrConns[i];
                LogText("SMTP INT", false, "Connection (" + d.ConnectionNumber.ToString() + ") closed on shutdown.");
                KillConnection(d);
                i--;
            }
            HasClosed = true;
        }

        /// <summary>
        /// Sets IsClosing and blocks, polling every two seconds, until CheckThread reports
        /// HasClosed; only then is the listening socket closed, so the client sockets are gone
        /// first.
        /// </summary>
        public void StopService()
        {
            if (!ServiceStarted) {
                return;
            }
            LogText("SMTP INT", false, "Service stopping");
            IsClosing = true;
            while (!HasClosed) {
                System.Threading.Thread.Sleep(2000);
            }
            if (smtpSocket != null) {
                smtpSocket.Close();
            }
            smtpEndPoint = null;
            LogText("SMTP INT", false, "Service stopped");
            ServiceStarted = false;
        }

        /// <summary>
        /// Callback for the listening socket. The next BeginAccept is issued before the busy check,
        /// so further clients can connect while this one is answered; once IsClosing is set it
        /// returns without re-arming, which ends accepting.
        /// </summary>
        public void OnNewAccept(IAsyncResult ar)
        {
            if (IsClosing) {
                return;
            }
            // A new client connection has been made
            // First accept the connection
            Socket MainSocket = (Socket)ar.AsyncState;
            Socket AcceptedConnection = MainSocket.EndAccept(ar);
            smtpSocketData NewSender = new smtpSocketData();
            NewSender.acceptSocket = AcceptedConnection;
            ConnectionNumber++;
            // assign connection number
            NewSender.ConnectionNumber = ConnectionNumber;
            LogText("SMTP INT", true, "New connection (" + NewSender.ConnectionNumber.ToString() + ") requested from " + AcceptedConnection.RemoteEndPoint.ToString());
            MainSocket.BeginAccept(AcceptConnectionCallback, MainSocket);

            // Is the server currently too busy?
            if (arrConns.Count >= MaxConns) {
                SendSMTPMessage("500 Maximum connections exceeded. Please try again later.", AcceptedConnection);
                AcceptedConnection.Shutdown(SocketShutdown.Both);
                AcceptedConnection.Close();
                LogText("SMTP INT", true, "Connection (" + NewSender.ConnectionNumber.ToString() + ") closed: maximum connections exceeded.");
            } else {
                // Connected and OK, so store sender object
                lock (arrConns) arrConns.Add(NewSender);
                // issue the welcome message
                if (!SendSMTPMessage("220 SELBELIX SMTP Mail Service Ready.", NewSender.acceptSocket)) {
                    KillConnection(NewSender);
                } else {
                    // set up the socket to begin text retrieval
                    AcceptedConnection.BeginReceive(NewSender.buffer, 0, NewSender.buffer.Length, SocketFlags.None, ReceiveDataCallback, NewSender);
                }
            }
        }

        /// <summary>
        /// Plain reply without data logging; the IsData overload does the work.
        /// </summary>
        public bool SendSMTPMessage(string message, Socket writeSocket)
        {
            if (IsClosing) {
                return false;
            }
            return SendSMTPMessage(message, writeSocket, false);
        }

        /// <summary>
        /// Sends one line plus CRLF as ASCII with a 5 second send timeout. A line starting with '.'
        /// and longer than one character gets an extra '.', so ".x" goes out as "..x" while a lone
        /// "." stays as is. Returns false when the send throws or reports fewer bytes than the
        /// message length, which callers use to end the connection.
        /// </summary>
        public bool SendSMTPMessage(string message, Socket writeSocket, bool IsData)
        {
            if (IsClosing) {
                return false;
            }

            if (message.Length > 1 && message.Substring(0, 1) == ".") message = "." + message;
            // Strings must end with a new line
            string writeString = message + "\r\n";
            byte[] byData = System.Text.Encoding.ASCII.GetBytes(writeString);
            writeSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 5000);
            int sentbytes;
            try {
                sentbytes = writeSocket.Send(byData, 0, byData.Length, SocketFlags.None);
            } catch (Exception) {
                sentbytes = 0;
            }
            if (sentbytes < message.Length) {
                // Send failed. Disconnect from user
                return false;
            } else {
                if (IsData) {
                    LogText("SMTP INT", true, "<message data>");
                } else {
                    LogText("SMTP INT", true, message);
                }
            }
            return true;
        }

        /// <summary>
        /// Receive callback: bytes are appended to readString and each complete line ending in \n,
        /// terminator included, goes to ParseCommand, while a trailing partial line waits for the
        /// next read. Reading "HELO h\r\nMAI" parses "HELO h\r\n" and keeps "MAI". A line that is
        /// only "\n" is dropped unparsed. Once ParseCommand returns false no new receive is started
        /// and the connection is killed.
        /// </summary>
        public void OnReceivedData(IAsyncResult ar)
        {
            if (IsClosing) {
                return;
            }
            // A connected client has sent data to the server
            // First we retrieve the state object and then the Socket object
            // from it
            smtpSocketData readData;
            readData = (smtpSocketData)ar.AsyncState;
            int iRx = 0;

            // Acquire the number of characters in the received message
            Socket handle = readData.acceptSocket;
            // EndReceive throws when the client resets the connection; that is handled like a
            // normal disconnect.
            try {
                iRx = handle.EndReceive(ar);
            } catch (Exception) {
                // Client Error.
                KillConnection(readData);
                return;
            }
            // Any completed receive, even of zero bytes, resets the idle time checked by
            // CheckThread.
            readData.lastActivity = DateTime.Now;
            bool keepGoing = true;
            if (iRx > 0) {
                // Received data is put into a string builder to be checked
                // over and be processed when the client sends a CRLF
                readData.readString += Encoding.ASCII.GetString(readData.buffer, 0, iRx);
                // Split the string into lines
                int terminator = 0;
                while (terminator > -1 && keepGoing) {
                    terminator = readData.readString.IndexOf("\n");
                    if (terminator > -1) {
                        if (terminator > 0) {
                            keepGoing = ParseCommand(readData.readString.Substring(0, terminator + 1), readData);
                        }
                        if (terminator < readData.readString.Length - 1) {
                            readData.readString = readData.readString.Substring(terminator + 1);
                        } else {
                            readData.readString = "";
                        }
                    }
                }
                if (keepGoing) {
                    // Read some time now
                    readData.acceptSocket.BeginReceive(readData.buffer, 0, readData.buffer.Length,
                        SocketFlags.None, ReceiveDataCallback, readData);
                }
            } else {
                // Zero bytes means the client closed its side; a leftover partial line of two or
                // more characters is still parsed before the connection is killed.
                if (readData.readString.Length > 1) {
                    ParseCommand(readData.readString, readData);
                }
                keepGoing = false;
            }
            if (keepGoing) {
                readData.lastActivity = DateTime.Now;
            } else {
                KillConnection(readData);
            }
        }


        /// <summary>
        /// Shutdown errors are ignored because the peer may already be gone. Logging and removal
        /// happen only while rsd is still in arrConns, so a second call for the same connection,
        /// say from the timeout thread and a failed receive, does nothing more.
        /// </summary>
        public static void KillConnection(smtpSocketData rsd)
        {
            try { rsd.acceptSocket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            rsd.acceptSocket.Close();
            lock (arrConns) {
                int i = arrConns.IndexOf(rsd);
                if (i > -1) {
                    LogText("SMTP INT", true, "Closed connection (" + rsd.ConnectionNumber.ToString() + ").");
                    arrConns.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Runs when the terminating '.' arrives. Copy rules are applied first for a sender that
        /// matched a local user, then for each local recipient, and finally every entry in tousers
        /// is written out as its own .eml file.
        /// </summary>
        public void ForwardEmails(smtpSocketData rsd)
        {
            // First check 'copy' options for fromuser
            bool RemoveAllExternal = false;
            if (rsd.fromuser != null) {
                int i = POP3Server.FindUser(rsd.fromuser.Username);
                toUser to = null;
                // CopyActions may change i through ref, and i is then the index into
                // POP3Server.arrUsers of the user who gets the copy or the redirected original.
                // SendOriginalTo replaces all recipients and skips the recipient rules below;
                // Delete empties tousers so nothing is written.
                switch (POP3Server.CopyActions(ref i, rsd.xSender, rsd.xReceiver, CopyRuleEvent.OnMailSent, rsd.emailString)) {
                    case CopyRuleAction.SendCopyTo:
                        to = new toUser();
                        to.externaluser = null;
                        to.internalUser = (UserDetails)POP3Server.arrUsers[i];
                        rsd.tousers.Add(to);
                        break;
                    case CopyRuleAction.SendOriginalTo:
                        to = new toUser();
                        to.externaluser = null;
                        to.internalUser = (UserDetails)POP3Server.arrUsers[i];
                        rsd.tousers.Clear();
                        rsd.tousers.Add(to);
                        RemoveAllExternal = true;
                        break;
                    case CopyRuleAction.Delete:
                        rsd.tousers.Clear();
                        break;
                }
            }
            // Next check copy options for all tousers
            if (!RemoveAllExternal) {
                // Count is captured first so recipients added by these rules are not checked
                // themselves. When the current entry is removed, i and Count both drop by one so
                // the next original recipient is not skipped.
                int Count = rsd.tousers.Count;
                for (int i = 0; i < Count; i++) { // we dont need to check any new tousers as it will stop infinite loops!
                    // For all true 'to' users
                    toUser to = (toUser)rsd.tousers[i];
                    if (to.internalUser != null) {
                        int i2 = POP3Server.FindUser(to.internalUser.Username);
                        toUser to2 = null;
                        switch (POP3Server.CopyActions(ref i2, rsd.xSender, rsd.xReceiver, CopyRuleEvent.OnMailReceived, rsd.emailString)) {
                            case CopyRuleAction.SendCopyTo:
                                to2 = new toUser();
                                to2.internalUser = (UserDetails)POP3Server.arrUsers[i2];
                                to2.externaluser = to.externaluser;
                                rsd.tousers.Add(to2);
                                break;
                            case CopyRuleAction.SendOriginalTo:
                                to2 = new toUser();
                                to2.internalUser = (UserDetails)POP3Server.arrUsers[i2];
                                to2.externaluser = to.externaluser;
                                rsd.tousers.Add(to2);
                                rsd.tousers.RemoveAt(i);
                                i--;
                                Count--;

                                break;
                            case CopyRuleAction.Delete:
                                rsd.tousers.RemoveAt(i);
                                i--;
                                Count--;
                                break;
                        }
                    }
                }
            }
            // Each file name is the current tick count with the recipient index appended, e.g.
            // ticks ending 5000 and index 2 give a name ending 50002.eml, so recipients of one
            // message get different names.
            for (int i = 0; i < rsd.tousers.Count; i++) { // now we dont need to check number of tousers as it will no longer change
                toUser to = (toUser)rsd.tousers[i];
                bool islocal = false;
                if (rsd.fromuser != null) {
                    islocal = true;
                }
                // External recipients are queued in Outbox with x-sender and x-receiver header
                // lines ahead of the message, lowercased because ParseCommand stored them
                // uppercased.
                if (to.internalUser == null) {
                    // personal forwarding to external user
                    string filename = StaticSystem.GetCWD() + "\\Outbox\\" + DateTime.Now.Ticks.ToString() + i.ToString() + ".eml";
                    Form1.ForceExist("Outbox");
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(filename, false);
                    sw.WriteLine("x-sender: " + rsd.xSender.ToLower());
                    sw.WriteLine("x-receiver: " + to.externaluser.ToLower());
                    sw.Write(rsd.emailString);
                    sw.Flush();
                    sw.Close();
                } else {
                    string save_email = rsd.emailString;
                    // OKToReceive may rewrite save_email with attachments removed; a false result,
                    // given for a junk sender, means this local copy is not saved at all.
                    if (OKToReceive(to.internalUser.Username, rsd.xSender, ref save_email, islocal)) {
                        string path = StaticSystem.GetCWD() + "\\" + to.internalUser.Username;
                        Form1.ForceExist(to.internalUser.Username);
                        string path2 = path + "\\" + DateTime.Now.Ticks.ToString() + i.ToString() + ".eml";
                        System.IO.StreamWriter sw2 = new System.IO.StreamWriter(path2, false);
                        sw2.Write(save_email);
                        sw2.Flush();
                        sw2.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses how attach.dat is read: when true it lists the only allowed attachment names,
        /// when false it lists the names to strip.
        /// </summary>
        public static bool AcceptOnlyAttachmentsInList = false;

        /// <summary>
        /// Returns false only when the sender matches the junk list, and a local sender with
        /// AccAttInternal "T" is accepted before that check. Trusted senders with AccAttTrusted "T"
        /// also keep the message unchanged. Otherwise the message is rebuilt part by part at each
        /// "------=_NextPart_" boundary, and an attachment whose filename the attach.dat patterns
        /// reject is replaced with a short plain-text note naming the file.
        /// </summary>
        public static bool OKToReceive(string Recipient, string Sender, ref string Email, bool IsLocal)
        {
            // First check trusted settings
            if (!arrays_loaded) {
                LoadStaticData();
            }
            if (IsLocal && StaticSystem.GetRegValue("AccAttInternal") == "T") {
                // Local servers accept all attachment types
                return true;
            }
            // Then check who sender is
            if (FindInList(arrJunkSenders, Sender, false) > -1) {
                return false;
            }
            bool istrusted = false;
            if (FindInList(arrTrusted, Sender, false) > -1) {
                istrusted = true;
            }
            if (istrusted && StaticSystem.GetRegValue("AccAttTrusted") == "T") {
                // trusted servers accept all attachment types
                return true;
            }
            // else check attachments
            string check = Email;
            string newemail = "";
            bool done = false;
            while (!done) {
                // The cut point is moved to the end of the boundary line, so the boundary text is
                // copied unchanged and check starts at its line break.
                int marker = check.IndexOf("------=_NextPart_");
                if (marker > -1) {
                    marker = check.IndexOf("\n", marker);
                }
                if (marker < 0) {
                    newemail += check;
                    done = true;
                } else {
                    // Found a new part
                    newemail += check.Substring(0, marker);
                    check = check.Substring(marker);
                    string filename = "";
                    bool hide_att = false;
                    // This part ends at the next boundary in check, or at the last character when
                    // there is none.
                    int newmark = check.IndexOf("------=_NextPart_");
                    if (newmark < 0) newmark = check.Length - 1;
                    int att = check.IndexOf("Content-Disposition: attachment;");
                    // Only a Content-Disposition header found before the next boundary belongs to
                    // this part.
                    if (att < newmark && att > -1) {
                        string att2 = check.Substring(att);
                        int filepos = att2.IndexOf("filename=");
                        if (filepos > -1) {
                            // Skips the 10 characters of filename= and its opening quote; the name
                            // runs up to the closing quote, so filename="a.exe" gives a.exe.
                            filename = att2.Substring(filepos + 10);
                            int filend = filename.IndexOf("\"");
                            if (filend > -1) {
                                filename = filename.Substring(0, filend);
                            }
                            // found a filename
                            bool isinlist = false;
                            for (int i = 0; i < arrAttachments.Count; i++) {
                                string pattern = (string)arrAttachments[i];
                                // Each pattern must match the whole name, ignoring case, with *
                                // standing for any run of characters, so "*.exe" becomes ^.*\.exe$
                                // and matches "SETUP.EXE".
                                if (System.Text.RegularExpressions.Regex.IsMatch(filename, "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                                    isinlist = true;
                                    i = arrAttachments.Count; // force exit of loop
                                }
                            }
                            if (AcceptOnlyAttachmentsInList) {
                                hide_att = !isinlist;
                            } else {
                                hide_att = isinlist;
                            }
                        }
                    }
                    if (!hide_att) {
                        newemail += check.Substring(0, newmark);
                    } else {
                        // The removed part's content is replaced by plain-text part headers and a
                        // notice, with the boundary before it kept.
                        newemail +=
"\nContent-Type: text/plain;\r\n\tcharset=\"iso-8859-1\"" +
"\r\nContent-Transfer-Encoding: 7bit" +
"\r\n\r\nThe attachment \"" + filename + "\" was removed from this e-mail automatically by Bluefield Mail Exchange." +
"\r\n\r\n";
                    }
                    // The rest from newmark on, starting with the next boundary, is handled in the
                    // next pass.
                    if (newmark <= check.Length) {
                        check = check.Substring(newmark);
                    } else {
                        check = "";
                    }
                }
            }
            Email = newemail;
            return true;
        }

        /// <summary>
        /// With exact false, entry and search are both trimmed and uppercased and the entry is used
        /// as a wildcard pattern like the attachment list, so an entry starting with * matches any
        /// sender ending in the rest of it; with exact true it needs an exact, case-sensitive
        /// match. Returns the first matching index, or -1, which is all an empty list can give.
        /// </summary>
        public static int FindInList(ArrayList list, string search, bool exact)
        {
            // Returns the index of the matching entry or -1 if not found
            if (exact) {
                for (int i = 0; i < list.Count; i++) {
                    if (((string)list[i]) == search) {
                        return i;
                    }
                }
            } else {
                for (int i = 0; i < list.Count; i++) {
                    string ts = (string)list[i];
                    ts = ts.Trim().ToUpper();
                    search = search.Trim().ToUpper();
                    if (System.Text.RegularExpressions.Regex.IsMatch(search, "^" + System.Text.RegularExpressions.Regex.Escape(ts).Replace("\\*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                        return i;
                    }

                }
            }
            return -1;
        }

        /// <summary>
        /// Returns whether the connection should stay open: false after QUIT or when a reply cannot
        /// be sent, which makes OnReceivedData kill it. In DATA mode each line, still ending in
        /// CRLF, is appended to emailString until a line that is only ".\r\n"; one leading dot is
        /// removed to undo dot-stuffing, so "..x" is stored as ".x".
        /// </summary>
        public bool ParseCommand(string command, smtpSocketData rsd)
        {
            if (rsd.DataMode) {
                // Logs once per message, on the first line received after DATA.
                if (rsd.emailString == "") LogText("SMTP EXT", true, "<data>");
                if (command.Length < 1) {
                    return true;
                }
                if (command.Length >= 3) {
                    if (command.Substring(0, 3) == ".\r\n") {
                        ForwardEmails(rsd);
                        rsd.DataMode = false;
                        return SendSMTPMessage("250 OK", rsd.acceptSocket);
                    }
                }
                if (command.StartsWith(".")) command = command.Substring(1);
                rsd.emailString += command;
                return true;
            }
            string buffer;
            // CR and LF are stripped and the whole line uppercased, so verbs match in any case and
            // stored addresses are uppercase; the verb is the text before the first space.
            buffer = command.Replace("\n", "");
            buffer = buffer.Replace("\r", "");
            LogText("SMTP INT", true, buffer);
            buffer = buffer.ToUpper();
            string Command = "";
            int i = buffer.IndexOf(" ");
            if (i > 0) {
                Command = buffer.Substring(0, i);
                buffer = buffer.Substring(i + 1);
            } else {
                Command = buffer;
                buffer = "";
            }
            if (Command == "MAIL") {
                // buffer holds the text after the verb, and Substring(6) skips "FROM:" plus one
                // more character, a space or '<'. "FROM:<U@H>" gives "U@H>" and "FROM: <U@H>"
                // gives "<U@H>", both ending as "U@H" once the brackets are cut. An empty path
                // "FROM:<>" leaves ">", and '>' at index 0 yields an empty sender.
                if (buffer.Length < 6) {
                    return SendSMTPMessage("500 Invalid command.", rsd.acceptSocket);
                }
                if (buffer.Substring(0, 5) != "FROM:") {
                    return SendSMTPMessage("500 Invalid command.", rsd.acceptSocket);
                }
                string from = buffer.Substring(6);
                i = from.IndexOf("<");
                if (i > -1) from = from.Substring(i + 1);
                i = from.IndexOf(">");
                if (i > 0) from = from.Substring(0, i);
                if (i == 0) from = "";
                rsd.xSender = from;
                rsd.fromuser = null;
                // Setup accordingly if sender is local: a local user's address, from this machine or the local network
                byte[] peer = ((IPEndPoint)rsd.acceptSocket.RemoteEndPoint).Address.GetAddressBytes();
                bool fromLocalNetwork = peer[0] == 127 || peer[0] == 10 || (peer[0] == 172 && (peer[1] & 0xF0) == 16) || (peer[0] == 192 && peer[1] == 168);
                for (int i2 = 0; fromLocalNetwork && i2 < arrUsers.Count; i2++) {
                    UserDetails ud = (UserDetails)arrUsers[i2];
                    for (int j = 0; j < ud.arrEmails.Count; j++) {
                        string email = (string)ud.arrEmails[j];
                        if (email.ToUpper() == from) {
                            rsd.fromuser = ud;
                            j = ud.arrEmails.Count;
                            i2 = arrUsers.Count;
                        }
                    }
                }
                // A new MAIL drops the recipients of any earlier transaction.
                rsd.tousers.Clear();
                return SendSMTPMessage("250 OK", rsd.acceptSocket);
            } else if (Command == "HELO") {
                return SendSMTPMessage("250 SELBELIX.net", rsd.acceptSocket);
            } else if (Command == "RSET") {
                // Clears sender and recipients; xReceiver is left for the next RCPT and
                // emailString for the next DATA to overwrite.
                rsd.fromuser = null;
                rsd.tousers.Clear();
                rsd.xSender = "";
                return SendSMTPMessage("250 OK", rsd.acceptSocket);
            } else if (Command == "RCPT") {
                // Same address extraction as MAIL, with Substring(4) skipping "TO:" plus one
                // character. Every user with the address among their emails is added as a local
                // recipient, so an address two users share delivers to both.
                if (buffer.Length < 4) {
                    return SendSMTPMessage("500 Invalid command.", rsd.acceptSocket);
                }
                if (buffer.Substring(0, 3) != "TO:") {
                    return SendSMTPMessage("500 Invalid command.", rsd.acceptSocket);
                }
                string to = buffer.Substring(4);
                i = to.IndexOf("<");
                if (i > -1) to = to.Substring(i + 1);
                i = to.IndexOf(">");
                if (i > 0) to = to.Substring(0, i);
                if (i == 0) to = "";
                rsd.xReceiver = to;
                UserDetails found = null;
                for (int i2 = 0; i2 < arrUsers.Count; i2++) {
                    // Check if recipient is local account
                    UserDetails ud = (UserDetails)arrUsers[i2];
                    for (int j = 0; j < ud.arrEmails.Count; j++) {
                        string email = (string)ud.arrEmails[j];
                        if (email.ToUpper() == to) {
                            found = ud;
                            // Add a local user to the 'tousers' so attachments can be filtered later
                            toUser ts = new toUser();
                            if (rsd.fromuser == null) {
                                // from external!
                                // Check functionality for local users
                                ts.internalUser = ud;
                            } else if (ud == null) {
                                // local user sending to external
                                ts.externaluser = to;
                            } else {
                                // local user sending to another local user
                                ts.internalUser = ud;
                            }
                            rsd.tousers.Add(ts);
                            j = ud.arrEmails.Count;
                        }
                    }
                }
                // An address no user owns is external. Unless the sender matched a local user, the
                // Relaying registry value decides: 2 allows any sender, 1 only a sender equal,
                // ignoring case and without wildcards, to a trusted.dat line, and anything else
                // refuses with 550 while the connection stays open.
                if (found == null) {
                    // Account is external
                    if (rsd.fromuser == null) {
                        // Stop all relaying by default
                        bool allow = false;
                        // check configured settings
                        int r = StaticSystem.StrToInt(StaticSystem.GetRegValue("Relaying"));
                        if (r == 2) {
                            allow = true;
                        }
                        if (r == 1) {
                            // Check Trusted Addresses
                            for (int z = 0; z < arrTrusted.Count; z++) {
                                string trust = (string)arrTrusted[z];
                                if (trust.ToUpper() == rsd.xSender.ToUpper()) {
                                    allow = true;
                                    z = arrTrusted.Count;
                                }
                            }
                        }
                        if (!allow) {
                            // Relaying from an external user - decline
                            return SendSMTPMessage("550 Unable to relay for " + rsd.xSender, rsd.acceptSocket);
                        }
                    }
                    toUser ts = new toUser();
                    ts.internalUser = null;
                    ts.externaluser = to;
                    rsd.tousers.Add(ts);
                }
                return SendSMTPMessage("250 OK", rsd.acceptSocket);
            } else if (Command == "DATA") {
                // DATA needs at least one accepted recipient; emailString is reset so each message
                // starts empty.
                if (rsd.tousers.Count == 0) {
                    return SendSMTPMessage("500 Invalid command", rsd.acceptSocket);
                }
                rsd.DataMode = true;
                rsd.emailString = "";
                return SendSMTPMessage("354 Enter mail, end with a '.'", rsd.acceptSocket);
            } else if (Command == "QUIT") {
                // The result is ignored and false returned, so the caller closes the connection
                // after the goodbye line.
                SendSMTPMessage("221 SELBELIX Mail service closing", rsd.acceptSocket);
                return false;
            } else {
                // Any other verb, EHLO included, gets 500.
                return SendSMTPMessage("500 Invalid command", rsd.acceptSocket);
            }
        }
    }
}
