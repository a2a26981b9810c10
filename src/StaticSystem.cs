/*
 * Holds the folder saved by SaveCWD and reads, writes and deletes string settings under one
 * per-user registry key, with converters for stored numbers and flags; GetCWD gives "" until
 * SaveCWD has run.
 */
using System;
using Microsoft.Win32;

namespace ZalnoLio
{
	/// <summary>
	/// The program folder, the settings kept under HKEY_CURRENT_USER\Software\SyveRia, and the
	/// conversions the settings are stored with.
	/// </summary>
	public class StaticSystem
	{
		private static string CWD = "";
		private const string SettingsKey = "Software\\SyveRia";

		public static void SaveCWD()
		{
			CWD = System.IO.Directory.GetCurrentDirectory();
		}

		public static string GetCWD()
		{
			return CWD;
		}

		public static string GetRegValue(string name)
		{
			return GetRegValue(name, "");
		}

		public static string GetRegValue(string name, string defaultValue)
		{
			// A missing key yields defaultValue without creating the key.
			RegistryKey MyReg = Registry.CurrentUser.OpenSubKey(SettingsKey);
			if (MyReg == null) return defaultValue;

			string value = MyReg.GetValue(name, defaultValue).ToString();
			MyReg.Close();
			return value;
		}

		public static void SetRegValue(string name, string value)
		{
			// CreateSubKey makes the key if it is absent, so a first save on empty settings works.
			RegistryKey MyReg = Registry.CurrentUser.CreateSubKey(SettingsKey);
			MyReg.SetValue(name, value);
			MyReg.Close();
		}

		public static void DeleteRegValue(string name)
		{
			RegistryKey MyReg = Registry.CurrentUser.OpenSubKey(SettingsKey, true);
			if (MyReg == null) return;

			MyReg.DeleteValue(name, false);
			MyReg.Close();
		}

		public static int StrToInt(string s)
		{
			int value;
			// Unparsable or empty text gives 0, e.g. "abc" -> 0.
			if (int.TryParse(s, out value)) return value;
			return 0;
		}

		public static bool StrToBool(string s)
		{
			// Only "T" or "Y", in either case, count as true; "yes" gives false.
			s = s.ToUpper();
			return s == "T" || s == "Y";
		}

		public static string BoolToStr(bool b)
		{
			if (b) return "T"; else return "F";
		}
	}
}
