/*
 * Reads the product's options in one pass from the key QuavoTorRegistry.OpenKey gives. Each DWORD
 * option falls back to its default when the key or value is missing or not an int. The two strings
 * stay null then.
 */
using Microsoft.Win32;

namespace MiraTia.API
{
	public enum Compression
	{
		WZ_METHOD_ZIP = 0,
		WZ_METHOD_ZIPX = 1
	}

	public enum Encryption
	{
		EncryptNone = 0,
		EncryptZip20 = 1,
		EncryptAES128 = 2,
		EncryptAES256 = 3
	}

	/// <summary>
	/// The product's settings, read once from its registry key. Nothing is written back.
	/// </summary>
	public class Settings
	{
		public bool NoEncryption { get; set; }
		public bool AlwaysEncrypt { get; set; }
		public bool AutoConvertPDF { get; set; }
		public bool AutoWatermark { get; set; }
		public bool AutoEncrypt { get; set; }
		/// <summary>
		/// The stored number is cast without a check. For example, a stored 5 gives (Compression)5,
		/// which Zipping packs with Deflate, since only ZIPX selects BZip2.
		/// </summary>
		public Compression CompressionMethod { get; set; }
		public Encryption EncryptionMethod { get; set; }
		public string ZipTemp { get; set; }
		public string AltExtension { get; set; }

		public static Settings LoadFromRegistry()
		{
			// The key may be null: GetInt and both string reads check for it, and every option
			// then takes its default.
			using (RegistryKey key = QuavoTorRegistry.OpenKey())
			{
				return new Settings
				{
					NoEncryption = GetInt(key, "NoEncryption", 0) != 0,
					AlwaysEncrypt = GetInt(key, "AlwaysEncrypt", 0) != 0,
					AutoConvertPDF = GetInt(key, "AutoConvertPDF", 0) != 0,
					AutoWatermark = GetInt(key, "AutoWatermark", 0) != 0,
					AutoEncrypt = GetInt(key, "AutoEncrypt", 0) != 0,
					CompressionMethod = (Compression)GetInt(key, "CompressionMethod", (int)Compression.WZ_METHOD_ZIP),
					EncryptionMethod = (Encryption)GetInt(key, "EncryptionMethod", (int)Encryption.EncryptAES256),
					ZipTemp = key == null ? null : key.GetValue("ZipTemp") as string,
					AltExtension = key == null ? null : key.GetValue("AltExtension") as string
				};
			}
		}

		private static int GetInt(RegistryKey key, string name, int defaultValue)
		{
			object value = key == null ? null : key.GetValue(name);
			// A value of another registry kind fails the int test and gives the default. For
			// example, "1" stored as a string leaves that option off.
			return value is int ? (int)value : defaultValue;
		}
	}
}
