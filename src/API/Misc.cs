using System;
using System.IO;
using System.Windows.Forms;
using MiraTia.Office;

namespace MiraTia.API
{
	public enum ValidateFileResult
	{
		VFN_OK,
		VFN_EMPTY,
		VFN_HAS_PATH,
		VFN_INVALID,
		VFN_LONG
	}

	public enum ValidateFileFlag
	{
		VFN_NONE,
		VFN_NOPATH
	}

	/// <summary>
	/// The product's small services: the state the dialogs read, file-name checks, the password
	/// dialog, the evaluation reminder and the mail.
	/// </summary>
	public static partial class Misc
	{
		internal static bool NoEncryption { get; private set; }
		internal static bool AlwaysEncrypt { get; private set; }

		public static void SetNoEncryption(bool value)
		{
			NoEncryption = value;
		}

		public static void SetAlwaysEncrypt(bool value)
		{
			AlwaysEncrypt = value;
		}

		/// <summary>
		/// Checks a file name, or a full path without VFN_NOPATH, as Resource's VFN_ messages tell.
		/// </summary>
		public static ValidateFileResult ValidateFilespec(string filespec, ValidateFileFlag flag)
		{
			if (filespec == null || filespec.Trim().Length == 0)
				return ValidateFileResult.VFN_EMPTY;
			if (filespec.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return ValidateFileResult.VFN_INVALID;
			string folder = Path.GetDirectoryName(filespec) ?? "";
			string name = Path.GetFileName(filespec);
			if (folder.Length > 0 && flag == ValidateFileFlag.VFN_NOPATH)
				return ValidateFileResult.VFN_HAS_PATH;
			if (name.Trim().Length == 0)
				return ValidateFileResult.VFN_EMPTY;
			if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(WindowsInvalidChars) >= 0)
				return ValidateFileResult.VFN_INVALID;
			if (name.Length >= 128 || (folder.Length > 0 && !Directory.Exists(folder)))
				return ValidateFileResult.VFN_LONG;
			return ValidateFileResult.VFN_OK;
		}

		private static readonly char[] WindowsInvalidChars = { '<', '>', ':', '"', '|', '?', '*' };
	}
}
