namespace ZalnoLio
{
    /// <summary>
    /// Settings for one POP3 account, held as public fields with defaults.
    /// </summary>
    public class POP3Connection
    {
        public string POP3Server = "";      // Name of server to connect to
        public string Username = "";        // Account username
        public string Password = "";        // Account password
        public int PortNumber = 110;        // Port number to connect to (default 110)
        public string Description = "New POP3 Connection";     // Description of account (shows in host window)
        public bool LeaveCopyOnServer= false;
    }
}
