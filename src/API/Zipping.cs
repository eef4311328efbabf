/*
 * Collects an archive's options and file list through setters, then Zip writes each listed file as
 * an entry named by its file name. Entries are compressed with BZip2 for ZIPX and Deflate
 * otherwise, and password-encrypted unless EncryptNone is set. The archive is first saved under a
 * random name in the temp folder, or the system's when none is set, and only then replaces
 * zipName, so a failure while building or saving leaves an existing zipName untouched. Dispose
 * clears the list and the password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using MiraTia.Office;

namespace MiraTia.API
{
	/// <summary>
	/// Packs files into a .zip or .zipx archive with DotNetZip, encrypted on request. The archive
	/// is built in the temp folder and then moved to its name.
	/// </summary>
	public sealed class Zipping : IDisposable
	{
		private readonly List<string> files = new List<string>();
		private Encryption encryption;
		private string password;
		private Compression compression;
		private string zipName;
		private string tempFolder;
		private bool ignoreInUse;

		public void SetEncrypt(Encryption encryption) { this.encryption = encryption; }
		public void SetPassword(string password) { this.password = password; }
		public void SetCompression(Compression compression) { this.compression = compression; }
		public void SetZipName(string zipName) { this.zipName = zipName; }
		public void SetTempFolder(string tempFolder) { this.tempFolder = tempFolder; }
		public void SetIgnoreInUse(bool ignoreInUse) { this.ignoreInUse = ignoreInUse; }
		public void AddFile(string file) { files.Add(file); }

		/// <summary>
		/// Writes the archive; false, after a message, when it cannot be written.
		/// </summary>
		public bool Zip(IntPtr owner)
		{
			string temp = Path.Combine(tempFolder ?? Path.GetTempPath(), Path.GetRandomFileName());
			// The streams are kept until the finally block because DotNetZip reads an added stream
			// only when Save runs. They are closed even when opening a later file throws.
			var streams = new List<Stream>();
			try
			{
				using (ZipFile zip = new ZipFile())
				{
					zip.CompressionMethod = compression == Compression.WZ_METHOD_ZIPX
						? Ionic.Zip.CompressionMethod.BZip2 : Ionic.Zip.CompressionMethod.Deflate;
					if (encryption != Encryption.EncryptNone)
					{
						zip.Password = password;
						// ZIP20 maps to PkzipWeak and AES128 to WinZipAes128; every other value
						// that is not EncryptNone maps to WinZipAes256.
						zip.Encryption = encryption == Encryption.EncryptZip20 ? EncryptionAlgorithm.PkzipWeak
							: encryption == Encryption.EncryptAES128 ? EncryptionAlgorithm.WinZipAes128
							: EncryptionAlgorithm.WinZipAes256;
					}
					foreach (string file in files)
					{
						// With ignoreInUse, the share mode lets other programs keep the file open
						// for writing or deletion, so a file open elsewhere can still be read.
						// Otherwise only readers may share it.
						Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read,
							ignoreInUse ? FileShare.ReadWrite | FileShare.Delete : FileShare.Read);
						streams.Add(stream);
						// Only the file name is kept, so two files with the same name in different
						// folders give the same entry name.
						zip.AddEntry(Path.GetFileName(file), stream);
					}
					zip.Save(temp);
				}
				// File.Move does not overwrite, so an existing archive of that name is deleted
				// first.
				if (File.Exists(zipName))
					File.Delete(zipName);
				File.Move(temp, zipName);
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(new Utils.Win32Window(owner), e.Message, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			finally
			{
				streams.ForEach(s => s.Dispose());
				// After success the temp file has already been moved away; after a failure any
				// partial archive is removed here.
				if (File.Exists(temp))
					File.Delete(temp);
			}
		}

		public void Dispose()
		{
			files.Clear();
			password = null;
		}
	}
}
