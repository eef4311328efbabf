/*
 * Adds "save as zip" and "send as zip" commands to an Office host, with Excel as the concrete
 * host. ExcelAddinFactory builds an ExcelAddin, whose GetActiveDocument creates a fresh document
 * object for the active workbook. The shared flow runs PrepareZip first, which calls Initialize to
 * fill the document's window handle and path parts. It then saves a copy into a TempDirectory,
 * optionally converts it through DoSelectedTransform, and packs it with Zip. One Settings
 * instance, read from the registry when the add-in is built, is shared by every call and updated
 * from the dialogs' choices.
 */
using System;
using System.Windows.Forms;
using MiraTia.API;
using MiraTia.Utils;

namespace MiraTia.Office
{
	internal static class ExcelAddinFactory
	{
		public static ExcelAddin Create(Microsoft.Office.Interop.Excel._Application hostApplication, int hostMajorVersion)
		{
			return new ExcelAddin(hostApplication, hostMajorVersion);
		}
	}

	internal abstract class AbstractOfficeAddin : OfficeAddin
	{
		#region Constructors

		/// <summary>
		/// Settings are read once here, so later changes made by SaveAsZip live in this in-memory
		/// instance and carry over to the next command.
		/// </summary>
		protected AbstractOfficeAddin(int hostMajorVersion)
		{
			this.hostMajorVersion = hostMajorVersion;
			this.settings = Settings.LoadFromRegistry();
		}
		#endregion

		#region Abstract Members

		/// <summary>
		/// Callers wrap the result in a using block and dispose it, so each call must return a new
		/// object that the caller owns.
		/// </summary>
		protected abstract OfficeDocument GetActiveDocument();

		#endregion


		#region Public Properties

		public Settings Settings
		{
			get
			{
				return settings;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The steps run in a fixed order: validate, choose the target folder and name, show the
		/// dialog, store its choices, save a temporary copy, transform it, and zip it. Any false
		/// result or cancel ends the command without a message.
		/// </summary>
		public void SaveAsZip()
		{
			using (OfficeDocument activeDocument = GetActiveDocument())
			{
				if (!PrepareZip(activeDocument))
					return ;

				string filePath;
				string fileName;
				string defaultExtension;

				// A new document has an empty Folder, so the subclass supplies the default folder,
				// name and extension.
				if (activeDocument.IsNew)
				{
					activeDocument.GetDefaultFullName(out filePath, out fileName, out defaultExtension);
				}
				else
				{
					filePath = activeDocument.Folder;
					fileName = activeDocument.Name;
					defaultExtension = activeDocument.Extension;
				}

				Misc.SetNoEncryption(settings.NoEncryption);
				Misc.SetAlwaysEncrypt(settings.AlwaysEncrypt);

				string password;
				MiraTia.API.Compression compressionMethod = settings.CompressionMethod;
				MiraTia.API.Encryption encryptionMethod = settings.EncryptionMethod;
				// Each checkbox is hidden when its provider is unavailable, and otherwise
				// pre-checked from settings. For example, with no PDF provider, a watermark
				// provider present and AutoWatermark true, flags become HidePDFCheckbox |
				// CreateWatermark.
				ConversionFlag flags = 0;

				if (!WXFLibApi.IsSupportProvider(
					WzSvcProviderIDs.WZSVC_SEL_PROVIDER_PDFCONVERT,
					WzSvcProviderCaps.WZSVC_CAPS_ENABLE))
				{
					flags |= ConversionFlag.HidePDFCheckbox;
				}
				else
				{
					if (settings.AutoConvertPDF)
						flags |= ConversionFlag.ConvertPDF;
				}

				if (!WXFLibApi.IsSupportProvider(
					WzSvcProviderIDs.WZSVC_SEL_PROVIDER_DOCWATERMARK,
					WzSvcProviderCaps.WZSVC_CAPS_ENABLE))
				{
					flags |= ConversionFlag.HideWatermarkCheckbox;
				}
				else
				{
					if (settings.AutoWatermark)
						flags |= ConversionFlag.CreateWatermark;
				}

				if (settings.AutoEncrypt)
					flags |= ConversionFlag.NotifyOnEncrypt;

				if (! SaveZipDialog.Show(activeDocument.WindowHandle, ref filePath, ref fileName, out password, ref compressionMethod, ref encryptionMethod, ref flags))
					return ;

				// The dialog's choices are written back because DoSelectedTransform and Zip read
				// settings, not the local flags.
				if ((flags & ConversionFlag.ConvertPDF) != 0)
					settings.AutoConvertPDF = true;
				else
					settings.AutoConvertPDF = false;

				if ((flags & ConversionFlag.CreateWatermark) != 0)
					settings.AutoWatermark = true;
				else
					settings.AutoWatermark = false;

				if ((flags & ConversionFlag.NotifyOnEncrypt) != 0)
					settings.AutoEncrypt = true;
				else
					settings.AutoEncrypt = false;


				settings.CompressionMethod = compressionMethod;
				settings.EncryptionMethod = encryptionMethod;

				using (TempDirectory tmp = new TempDirectory(settings.AutoEncrypt))
				{
					// A null Folder means no temporary directory is available, so the command
					// stops.
					if (tmp.Folder == null)
						return ;

					string file;

					// Name has no extension, so a saved workbook named "Report" with Extension
					// ".xlsx" is copied as "Report.xlsx" in the temporary folder.
					if (activeDocument.IsNew)
						file = System.IO.Path.Combine(tmp.Folder, System.IO.Path.ChangeExtension(fileName, defaultExtension));
					else
						file = System.IO.Path.Combine(tmp.Folder, activeDocument.Name + defaultExtension);
					activeDocument.SaveCopyAs(file);

					// When conversion runs, file may be replaced with the path of the converted
					// output.
					if (! DoSelectedTransform(ref file, new Win32Window(activeDocument.WindowHandle)))
						return ;

					Zip(activeDocument.WindowHandle, System.IO.Path.Combine(filePath, fileName), file, tmp.Folder, password);
				}
			}

		}

		/// <summary>
		/// Unlike SaveAsZip, the archive is written inside the temporary folder and then attached
		/// to a new mail message. A new document must be saved first so that it has a real name and
		/// extension.
		/// </summary>
		public void SendAsZip()
		{
			using (OfficeDocument activeDocument = GetActiveDocument())
			{
				if (! PrepareZip(activeDocument))
					return ;

				if(activeDocument.IsNew && !activeDocument.Save())
					return ;

				// The secure flag starts from the configured encryption method and is set again
				// after the dialog from AutoEncrypt, which is the same setting Zip checks.
				using (TempDirectory tempDir = new TempDirectory(settings.EncryptionMethod != Encryption.EncryptNone))
				{
					if (tempDir.Folder == null)
						return;

					string file = System.IO.Path.Combine(tempDir.Folder, activeDocument.Name + activeDocument.Extension);
					activeDocument.SaveCopyAs(file);

					// Starts as the document name without extension; the dialog may change it, and
					// the result names the archive.
					string fileName = activeDocument.Name;
					string password;
					if (!SendZipDialog.Show(activeDocument.WindowHandle, tempDir.Folder, ref fileName, out password, settings))
						return;

					if (! DoSelectedTransform(ref file, new Win32Window(activeDocument.WindowHandle)))
						return ;

					tempDir.Secure = settings.AutoEncrypt;

					string zipFilename = System.IO.Path.Combine(tempDir.Folder, fileName);

					if (! Zip(activeDocument.WindowHandle, zipFilename, file, tempDir.Folder, password))
						return;

					int retCode = Misc.CreateMail(zipFilename);

					// Only -1 and -2 show an error; any other return code shows no message.
					switch (retCode)
					{
						case -1:
							MessageBox.Show(Resource.MAPI_E_NOT_AVAIL, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
							break;
						case -2:
							MessageBox.Show(Resource.MAPI_E_CANT_LOAD_DLL, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
							break;
					}
				}
			}
		}

		#endregion

		#region Protected Method
		/// <summary>
		/// Acts only when AutoConvertPDF is set. The watermark provider is selected only together
		/// with PDF conversion, so AutoWatermark alone changes nothing here. The progress bar gets
		/// a one-element array and may replace its entry with the output path. Returns false when
		/// the progress bar returns false.
		/// </summary>
		protected bool DoSelectedTransform(ref string filename, IWin32Window parent)
		{
			if (settings.AutoConvertPDF)
			{
				WXFLibApi.SelectProviders(
					WzSetSelectedOptions.WZSVC_SELECT_SET,
					WzSvcProviderIDs.WZSVC_SEL_PROVIDER_PDFCONVERT);

				if (settings.AutoWatermark)
				{
					WXFLibApi.SelectProviders(
						WzSetSelectedOptions.WZSVC_SELECT_SET,
						WzSvcProviderIDs.WZSVC_SEL_PROVIDER_DOCWATERMARK);
				}

				string[] src = {filename};

				if (!ConversionProgressBar.ShowProgessBar(src, parent, Resource.APP_TITLE, Resource.Courier))
					return false;

				filename = src[0];
			}

			return true;
		}

		/// <summary>
		/// Must run before any read of Folder, Name or IsNew, because Initialize fills them. It
		/// also returns false when the nag step or CanSaveCopy refuses.
		/// </summary>
		protected bool PrepareZip(OfficeDocument document)
		{
			document.Initialize();

			// Disallow save to Zip Temp folder.
			string zipTemp = settings.ZipTemp;

			// The prefix test ignores case, so with ZipTemp "C:\Temp\Zip" a document in
			// "c:\temp\zip\a" is rejected.
			if (zipTemp != null && document.Folder.ToUpper().StartsWith(zipTemp.ToUpper()))
			{
				MessageBox.Show(Resource.SAVE_TO_TEMP_NOT_ALLOW, Resource.APP_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return false;
			}

			if (! Misc.Nag(document.WindowHandle))
				return false;

			if (document.IsNew)
			{
				if (! document.CanSaveCopy())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a single-file archive. Encryption is applied only when AutoEncrypt is on and a
		/// password was given; otherwise encryption is set to none explicitly. Returns the result
		/// of Zip.
		/// </summary>
		protected bool Zip(IntPtr windowHandle, String zip, String file, String temp, String password)
		{
			using (MiraTia.API.Zipping z = new MiraTia.API.Zipping())
			{
				if (settings.AutoEncrypt && password != null)
				{
					z.SetEncrypt(settings.EncryptionMethod);
					z.SetPassword(password);
				}
				else
					z.SetEncrypt(Encryption.EncryptNone);

				z.SetCompression(settings.CompressionMethod);
				z.SetZipName(zip);
				z.SetTempFolder(temp);
				z.SetIgnoreInUse(true);
				z.AddFile(file);
				return z.Zip(windowHandle);
			}
		}
		#endregion

		#region Protected Fields

		protected readonly int hostMajorVersion;
		protected readonly Settings settings;

		#endregion

		#region Properties

		/// <summary>
		/// Returns the host major version passed in at construction.
		/// </summary>
		public int Version
		{
			get
			{
				return hostMajorVersion;
			}
		}

		#endregion

	}

	internal class ExcelAddin : AbstractOfficeAddin
	{

		#region Constructors

		public ExcelAddin(Microsoft.Office.Interop.Excel._Application hostApplication, int hostMajorVersion)
			:base(hostMajorVersion)
		{
			app = hostApplication;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Each call creates a new document object for the currently active workbook; the caller
		/// disposes it.
		/// </summary>
		protected override OfficeDocument GetActiveDocument()
		{
			return new ExcelDocument(this, app, app.ActiveWorkbook);
		}

		#endregion

		#region Protected Fields

		protected Microsoft.Office.Interop.Excel._Application app;

		#endregion

		#region Internal Methods

		/// <summary>
		/// Maps an Excel save format to a file extension; several formats share ".xls", ".csv" or
		/// ".txt", and any format not listed falls back to ".xlsx".
		/// </summary>
		internal string GetExtension(Microsoft.Office.Interop.Excel.XlFileFormat format)
		{
			switch (format)
			{
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel9795 :
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlAddIn :
					return ".xlam";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlCSV :
					return ".csv";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlCSVMac :
					return ".csv";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlCSVMSDOS :
					return ".csv";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlCSVWindows :
					return ".csv";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlCurrentPlatformText :
					return ".xlsx";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlDIF :
					return ".dif";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel12 :
					return ".xlsb";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel2 :
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel3:
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel4 :
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel4Workbook :
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel5:
					return ".xls";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlHtml :
					return ".htm";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlXMLSpreadsheet :
					return ".xml";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLAddIn:
					return ".xlam";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLTemplate :
					return ".xltx";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLTemplateMacroEnabled :
					return ".xltm";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook :
					return ".xlsx";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled :
					return ".xlsm";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlSYLK :
					return ".slk";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlTemplate:
					return ".xltx";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlTextMac :
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlTextMSDOS:
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlTextWindows :
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlUnicodeText:
					return ".txt";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlTextPrinter :
					return ".prn";
				case Microsoft.Office.Interop.Excel.XlFileFormat.xlWebArchive:
					return ".mht";
				default :
					return ".xlsx";
			}
		}
		#endregion
	}

	/// <summary>
	/// Caches the window handle and the split parts of the full name. These stay unset until
	/// Initialize runs, and they change only when Refresh is called again.
	/// </summary>
	internal abstract class AbstractOfficeDocument : OfficeDocument, IDisposable
	{
		#region Fields
		private IntPtr windowHandle;
		private string fullname;
		private string folder;
		private string name;
		private string extension;

		#endregion

		#region Abstract Methods

		public abstract string GetDefaultFullName(out string folder, out string name, out string extension);
		public abstract bool Save();
		public abstract bool SaveCopyAs(string filename);

		#endregion

		#region Protected Abstract Methods

		protected abstract void Dispose(bool disposing);
		protected abstract string GetFullName();
		#endregion

		#region Constructors and Destructor

		/// <summary>
		/// The finalizer runs only if Dispose() was not called, because Dispose() suppresses
		/// finalization.
		/// </summary>
		~AbstractOfficeDocument()
		{
			Dispose(false);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Captures whichever window is active at this moment, then splits the current full name
		/// into its parts.
		/// </summary>
		public void Initialize()
		{
			windowHandle = GetWindowHandle();
			Refresh();
		}
		#endregion

		#region Properties
		public IntPtr WindowHandle
		{
			get
			{
				return windowHandle;
			}
		}

		public bool IsNew
		{
			get
			{
				// Path.GetDirectoryName returns an empty string for a bare name such as "Book1",
				// which marks a document never saved to disk.
				return folder.Length == 0;
			}
		}

		public string FullName
		{
			get
			{
				return fullname;
			}
		}

		public string Folder
		{
			get
			{
				return folder;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Extension
		{
			get
			{
				return extension;
			}
		}
		#endregion

		#region IDisposable Interface
		public virtual bool CanSaveCopy()
		{
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// For "C:\Docs\Report.xlsx" this gives folder "C:\Docs", name "Report" and extension
		/// ".xlsx".
		/// </summary>
		protected void Refresh()
		{
			fullname = GetFullName();
			folder = System.IO.Path.GetDirectoryName(fullname);
			name = System.IO.Path.GetFileNameWithoutExtension(fullname);
			extension = System.IO.Path.GetExtension(fullname);
		}

		protected virtual IntPtr GetWindowHandle()
		{
			return NativeMethods.GetActiveWindow();
		}

		/// <summary>
		/// Derives a file name from document content. The length cap is 255 minus the folder length
		/// minus 5, clamped to 0..150; a 120-character folder gives 130. It skips to the first
		/// letter or digit and keeps letters, digits and spaces until any other character, then
		/// trims trailing spaces. For example, "--Sales plan: Q3" becomes "Sales plan". Empty,
		/// all-space or symbol-led content falls back to defaultName.
		/// </summary>
		protected string GetDefaultName(string content, string folder, string defaultName)
		{
			// The file path+name must shorter than 260.
			int fullPathLen = folder != null ? folder.Length : 0;
			int maxLen = 255 - fullPathLen - 5;

			if (maxLen > 150)	// Restrict the max length of default filename to 150.
				maxLen = 150;
			// A folder longer than 250 characters would make the cap negative, and Substring would
			// then throw.
			if (maxLen < 0)
				maxLen = 0;

			content = maxLen < content.Length ? content.Substring(0, maxLen) : content;

			int startIndex = 0;
			int endIndex = content.Length;
			for (int i = 0; i < content.Length; i++)
			{
				char ch = content[i];

				if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
				{
					startIndex = i;
					break;
				}
			}

			for (int i = startIndex; i < content.Length; i++)
			{
				char ch = content[i];

				if ((ch < '0' || ch > '9') && (ch < 'a' || ch > 'z') && (ch < 'A' || ch > 'Z') && (ch != ' '))
				{
					endIndex = i;
					break;
				}
			}

			string defaultFilename = content.Substring(startIndex, endIndex - startIndex).TrimEnd();

			if (defaultFilename.Length == 0)
				defaultFilename = defaultName;

			return defaultFilename;
		}
		#endregion

		#region Native methods

		/// <summary>
		/// GetActiveWindow returns the active window attached to the calling thread's message
		/// queue, or zero when there is none.
		/// </summary>
		private static class NativeMethods
		{
			[System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true)]
			internal static extern IntPtr GetActiveWindow();
		}

		#endregion
	}
}
