namespace ZalnoLio
{
	public enum CopyRuleEvent
	{
		OnMailSent,
		OnMailReceived
	}

	public enum CopyRuleAction
	{
		NoAction,
		SendCopyTo,
		SendOriginalTo,
		Delete
	}

	/// <summary>
	/// One copy rule: when Event fires for FromUser (an index in the users list, -1 for any user)
	/// and every non-empty match is found, Action is taken with ToUser (an index in the users list).
	/// </summary>
	public class CopyRule
	{
		public CopyRuleEvent Event = CopyRuleEvent.OnMailReceived;
		public int FromUser = -1;
		public string SenderMatch = "";
		public string RecipientMatch = "";
		public string HeaderMatch = "";
		public string BodyMatch = "";
		public CopyRuleAction Action = CopyRuleAction.NoAction;
		public int ToUser = 0;
	}
}
