using System;
using System.IO;
using System.Windows.Forms;
using MiraTia.Office;

namespace MiraTia.API
{
	/// <summary>
	/// A new folder of its own under the ZipTemp folder, or the system's temp folder when ZipTemp
	/// is not set. Dispose deletes it with all in it, overwriting each file first when Secure.
	/// </summary>
	public sealed class TempDirectory : IDisposable
	{
		public TempDirectory(bool secure)
		{
			Secure = secure;
			string parent = QuavoTorRegistry.GetValue("ZipTemp") as string;
			if (string.IsNullOrEmpty(parent))
				parent = Path.GetTempPath();
			try
			{
				Folder = Directory.CreateDirectory(Path.Combine(parent, Path.GetRandomFileName())).FullName;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		public string Folder { get; private set; }

		public bool Secure { get; set; }

		public void Dispose()
		{
			if (Folder == null || !Directory.Exists(Folder))
				return;
			if (Secure)
			{
				foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
				{
					using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
						stream.Write(new byte[stream.Length], 0, (int)stream.Length);
				}
			}
			Directory.Delete(Folder, true);
			Folder = null;
		}
	}
}
