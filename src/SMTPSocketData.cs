/*
 * Per-connection state the SMTP server hands to each receive as its async state: socket, partial
 * line, message text, envelope addresses, recipients and the activity time used for timeouts.
 */
using System;
using System.Net.Sockets;


namespace ZalnoLio
{
    public class smtpSocketData
    {
        // SMTPRetrieval datastructure
        public Socket mainSocket = null;
        public Socket acceptSocket = null;
        public string readString = "";  // used to hold read text
        public string emailString = ""; // used to hold the emails
        public byte[] buffer = new byte[1000];	// the buffer the socket reads into
        public string xSender = "";
        public string xReceiver = "";
        public int ConnectionNumber = 0;
        public DateTime lastActivity = DateTime.Now;
        public System.Collections.ArrayList tousers = null;
        public UserDetails fromuser = null;

        public bool DataMode = false;
        public bool IsDone = false;

        public smtpSocketData()
        {
            buffer.Initialize();
            tousers = new System.Collections.ArrayList();
        }
    }

    /// <summary>
    /// A recipient is local when internalUser is set, otherwise external with externaluser holding
    /// the address.
    /// </summary>
    public class toUser
    {
        public UserDetails internalUser = null;
        public string externaluser = "";
    }
}
