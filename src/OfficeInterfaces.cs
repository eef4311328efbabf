using System;

namespace MiraTia.Office
{
	/// <summary>
	/// The commands AddinModule runs on the add-in created for its host.
	/// </summary>
	internal interface OfficeAddin
	{
		void SaveAsZip();
		void SendAsZip();
	}

	/// <summary>
	/// The open document a command works on.
	/// </summary>
	internal interface OfficeDocument : IDisposable
	{
		void Initialize();
		bool CanSaveCopy();
		string GetDefaultFullName(out string folder, out string name, out string extension);
		bool Save();
		bool SaveCopyAs(string filename);

		IntPtr WindowHandle { get; }
		bool IsNew { get; }
		string Folder { get; }
		string Name { get; }
		string Extension { get; }
	}
}
