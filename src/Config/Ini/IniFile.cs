/*
 * Reads and writes key/value pairs in a Windows INI file through the kernel32 profile-string
 * functions, always using the path given to the constructor. ReadValue and WriteValue are the only
 * members that call the API; deleting and existence checks are built on top of them.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Config.Ini
{
	internal class IniFile
	{
		/// <summary>
		/// Set once in the constructor and passed unchanged to every kernel32 call.
		/// </summary>
		private readonly string path;

		[DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

		[DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string filePath);

		public IniFile(string iniPath = null)
		{
			this.path = iniPath;
		}

		public string ReadValue(string Section, string Key = null)
		{
			// A missing key yields the empty default, and longer values come back cut to the
			// buffer size.
			var result = new StringBuilder(1024);
			GetPrivateProfileString(Section, Key, string.Empty, result, result.Capacity, this.path);
			return result.ToString();
		}

		public void WriteValue(string Section, string Key, string Value = null)
		{
			WritePrivateProfileString(Section, Key, Value, this.path);
		}

		public void DeleteKey(string Section, string Key = null)
		{
			// A null value makes the API remove the key instead of writing it.
			WriteValue(Section, Key, null);
		}

		public void DeleteSection(string Section = null)
		{
			// A null key makes the API remove the whole section.
			WriteValue(Section, null, null);
		}

		public bool KeyExists(string Section, string Key = null)
		{
			// A key whose stored value is empty also counts as absent, since only length is
			// checked.
			return ReadValue(Section, Key).Length > 0;
		}
	}
}
