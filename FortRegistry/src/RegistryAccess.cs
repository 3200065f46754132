using System;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace FortRegistry
{
  /// <summary>
  /// Class for high-level access to application registry settings.
  /// </summary>
  public static class RegistryAccess
  {
    /// <summary>
    /// Initialize keys.
    /// </summary>
    /// <param name="appPath">application file path</param>
		private static void InitializeKeys(string appPath)
		{
		  // Registry key names are case-insensitive, so this lookup finds the key created below
		  // despite the different casing. Defaults are written only when the per-user key is
		  // absent, so existing settings are never overwritten.
		  using (RegistryKey existing = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension", true))
		  if (existing == null)
			{
			  RegistryKey rKey = Registry.CurrentUser.CreateSubKey("Software\\FortCryptoExtension");
			  rKey.SetValue("LangPath", appPath);
			  rKey.SetValue("Language", "English");
			  rKey.Close();
			}
		}
    
	/// <summary>
	/// Is it a standalone portable version?
	/// </summary>
	/// <returns>true if no machine-wide installation detected, false otherwise</returns>
	public static bool IsPortable
	{
	  get
	  {
		// If the application is installed machine-wide then we are not in the portable mode
		RegistryKey rKey = Registry.LocalMachine.OpenSubKey("Software\\FortCryptoextension", false);
		// Only the presence of the machine-wide key decides the mode; none of its values are
		// checked.
		if (rKey == null)
		{
		  return true;
		}
		else
		{
		  rKey.Close();
		  return false;
		}
	  }
	}

    /// <summary>
    /// Get Translation folder path.
    /// </summary>
    /// <returns>folder path</returns>
		public static string GetTranslationPath()
		{
			string appPath;

			RegistryKey rKey = Registry.LocalMachine.OpenSubKey("Software\\FortCryptoextension", false);
			if (rKey == null) 
			{
				// Portable version
			  appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Lang";
			}
			else
			{
				// The machine-wide InstallPath value is used as is, without appending Lang.
				appPath = (string) rKey.GetValue("InstallPath");
				rKey.Close();
			}
					
			// This must run before LangPath is read so that a first-time user gets the path
			// computed above. For an existing user the stored LangPath wins and appPath is
			// ignored.
			InitializeKeys(appPath);

			string langPath = string.Empty;
			RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension");
			if (Key != null)
			{
				object val = Key.GetValue("LangPath");
				// A trailing backslash is added so callers can append a file name, e.g.
				// "C:\App\Lang" becomes "C:\App\Lang\". An empty string is returned when the key
				// or value is absent.
				if (val != null) langPath = (string) val + @"\";
				Key.Close();
			}					
			return langPath;
		}

    /// <summary>
    /// Sets current language name.
    /// </summary>
    /// <param name="languageName">language name</param>
		public static void SetCurrentLanguageName(string languageName)
		{
			// Does nothing when the per-user key does not exist yet; GetTranslationPath creates
			// it.
			RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension", true);
			if (Key != null)
			{
			  Key.SetValue("Language", languageName);
				Key.Close();
			}					
		}

    /// <summary>
    /// Gets current language name.
    /// </summary>
    /// <returns>language name or empty string if not set.</returns>
		public static string GetCurrentLanguageName()
		{
			string languageName = string.Empty;
			RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension");
			if (Key != null)
			{
				object val = Key.GetValue("Language");
				if (val != null) languageName = (string) val;
				Key.Close();
			}					
			return languageName;
		}

    /// <summary>
    /// Install license code and enter the product.
    /// </summary>
    /// <param name="code">Code string</param>
    /// <returns>True if done</returns>
		public static bool InstallLicenseCode(string code)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension", true);
			if (key == null)
			{
			  // A key created here holds only License; LangPath and Language are not added.
			  key = Registry.CurrentUser.CreateSubKey("Software\\FortCryptoExtension");
			}
			key.SetValue("License", code);
			key.Close();
			return true;
		}

    /// <summary>
    /// Retrieve a license code if any.
    /// </summary>
    /// <returns>Code string or empty one if not installed.</returns>
		public static string RetrieveLicenseCode()
		{
			string code = string.Empty;
			RegistryKey Key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension");
			if (Key != null)
			{
				object val = Key.GetValue("License");
				if (val != null) code = (string) val;
				Key.Close();
			}					
			return code;
		}

    private static string GetSha256(string from)
    {
      string result = "";
      byte[] hash;
      System.Security.Cryptography.SHA256CryptoServiceProvider sha256CSP = new System.Security.Cryptography.SHA256CryptoServiceProvider();
      hash = sha256CSP.ComputeHash(System.Text.Encoding.UTF8.GetBytes(from));
      foreach (byte b in hash)
      {
        // Each byte becomes two lowercase hex digits, giving a 64-character string for the 32-byte
        // hash.
        result = result + String.Format("{0:x2}", b);
      }
      return result;
    }
    
    /// <summary>
    /// Return true if license code is installed.
    /// </summary>
    /// <returns>boolean value</returns>
		public static bool IsLicenseInstalled
		{
			get 
			{
				bool result = false;
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\FortCryptoextension");
				if (key != null)
				{
					// Only the presence of the value counts, so an empty code string still reads
					// as installed.
					if (key.GetValue("License") != null) 
					  result = true;
					else
					  result = false;
				}
				return result;
			}
		}

    /// <summary>
    /// Enable or disable clipboard monitor at user log on.
    /// </summary>
    /// <param name="enable">Enable if true</param>
    /// <param name="exePath">Path to the monitor executable</param>
		public static void EnableClipboardMonitor(bool enable, string exePath)
		{
		  RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			if (enable) 
			  key.SetValue("FortClipboardMonitor", exePath);
			else
				key.DeleteValue("FortClipboardMonitor", false);
			key.Close();
		}
  }
}
