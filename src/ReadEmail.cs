/*
 * Plain data holder: two flags and two strings, each with defaults.
 */
namespace ZalnoLio
{
	public class ReadEmail
	{
		public bool loaded = false;
		public bool todownload = false;
		public string number = "";
		public string ident = "";
	}
}
