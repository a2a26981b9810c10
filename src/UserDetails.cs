/*
 * Holds one mailbox account: name, password, address list, and a lock flag with its time.
 */
using System;
using System.Collections;

namespace ZalnoLio
{
	public class UserDetails
	{

		public ArrayList arrEmails;

		public string Username = "New user";
		public string Password = "";
		public bool Locked = false;
		public DateTime LockTime = DateTime.Now;

		public UserDetails()
		{
			arrEmails = new ArrayList();
		}
	}
}
