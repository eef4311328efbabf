using System.Globalization;
using Microsoft.Win32;

namespace MiraTia.API
{
	/// <summary>
	/// The product's key, HKEY_CURRENT_USER\Software\QuavoTor\&lt;name&gt;, where its settings live.
	/// </summary>
	public static class QuavoTorRegistry
	{
		private static string keyPath;

		public static void SetRegistryLocation(string name)
		{
			keyPath = @"Software\QuavoTor\" + name;
		}

		/// <summary>
		/// The product's key for reading, null when it does not exist.
		/// </summary>
		internal static RegistryKey OpenKey()
		{
			return Registry.CurrentUser.OpenSubKey(keyPath);
		}

		/// <summary>
		/// The administrator's policy for the product, under HKEY_LOCAL_MACHINE\Software\Policies.
		/// </summary>
		internal static object GetPolicy(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Policies\" + keyPath.Substring(@"Software\".Length)))
				return key == null ? null : key.GetValue(name);
		}

		internal static object GetValue(string name)
		{
			using (RegistryKey key = OpenKey())
				return key == null ? null : key.GetValue(name);
		}

		internal static void SetValue(string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
				key.SetValue(name, value);
		}

		public static class Language
		{
			/// <summary>
			/// The culture the product key's "Language" value names, else the installed UI culture.
			/// </summary>
			public static CultureInfo InstalledUILanguage
			{
				get
				{
					string name = GetValue("Language") as string;
					return string.IsNullOrEmpty(name) ? CultureInfo.InstalledUICulture : new CultureInfo(name);
				}
			}
		}
	}
}
