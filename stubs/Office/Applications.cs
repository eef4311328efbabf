// Stand-in for the three Office applications: one application class for each host, holding the
// open document (a file, or a new document whose text is typed into the host window). The objects
// the add-in releases with Marshal.ReleaseComObject are handed out as COM objects.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Core = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeStubs
{
    /// <summary>Hands a managed object out as a COM object, as Office hands out its objects.</summary>
    public static class ComObject
    {
        private static readonly MethodInfo getProxy = Type.GetType("Mono.Interop.ComInteropProxy")
            .GetMethod("GetProxy", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                new[] { typeof(IntPtr), typeof(Type) }, null);

        public static T Wrap<T>(T managed)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(managed);
            try
            {
                object proxy = getProxy.Invoke(null, new object[] { unknown, Type.GetType("System.__ComObject") });
                return (T)proxy.GetType().GetMethod("GetTransparentProxy").Invoke(proxy, null);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }

    /// <summary>The open document of a stand-in application.</summary>
    [ComVisible(true)]
    public class StubDocument
    {
        public StubDocument(string file, string newName, string extension)
        {
            FullName = file != null ? Path.GetFullPath(file) : newName;
            Extension = extension;
            Text = "";
        }

        public string FullName { get; set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        /// <summary>The extension a Save As proposes.</summary>
        public string Extension { get; private set; }
        /// <summary>What the user typed into the host window.</summary>
        public string Text { get; set; }

        private bool IsSaved { get { return Path.IsPathRooted(FullName) && File.Exists(FullName); } }

        /// <summary>Writes a copy of the document: the file's bytes, or the typed text of a new one.</summary>
        public void WriteTo(string file)
        {
            if (!IsSaved)
                File.WriteAllText(file, Text);
            else if (Path.GetFullPath(file) != FullName)
                File.Copy(FullName, file, true);
        }

        /// <summary>Saves the document; a new one asks for its name first. False when cancelled.</summary>
        public bool Save()
        {
            if (IsSaved)
                return true;
            using (var dialog = new SaveFileDialog { FileName = Name + Extension, DefaultExt = Extension })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                WriteTo(dialog.FileName);
                FullName = Path.GetFullPath(dialog.FileName);
                return true;
            }
        }
    }

    [ComVisible(true)]
    public class StubLanguageSettings : Core.LanguageSettings
    {
        public int get_LanguageID(Core.MsoAppLanguageID id)
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }

    /// <summary>Excel: the workbook is the file given, or a new Book1.</summary>
    [ComVisible(true)]
    public class ExcelApplication : Excel._Application, Excel._Workbook, Excel.Dialogs, Excel.Dialog
    {
        public ExcelApplication(string file)
        {
            Document = new StubDocument(file, "Book1", ".xlsx");
        }

        public StubDocument Document { get; private set; }
        public bool Visible { get; set; }

        public Excel._Workbook ActiveWorkbook { get { return ComObject.Wrap<Excel._Workbook>(this); } }
        public string DefaultFilePath { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); } }
        public Excel.Dialogs Dialogs { get { return ComObject.Wrap<Excel.Dialogs>(this); } }
        public Core.LanguageSettings LanguageSettings { get { return ComObject.Wrap<Core.LanguageSettings>(new StubLanguageSettings()); } }

        string Excel._Workbook.FullName { get { return Document.FullName; } }
        Excel.XlFileFormat Excel._Workbook.FileFormat { get { return Excel.XlFileFormat.xlOpenXMLWorkbook; } }
        void Excel._Workbook.SaveCopyAs(object filename) { Document.WriteTo((string)filename); }

        Excel.Dialog Excel.Dialogs.this[Excel.XlBuiltInDialog index] { get { return this; } }

        bool Excel.Dialog.Show(object a1, object a2, object a3, object a4, object a5, object a6, object a7,
            object a8, object a9, object a10, object a11, object a12, object a13, object a14, object a15,
            object a16, object a17, object a18, object a19, object a20, object a21, object a22, object a23,
            object a24, object a25, object a26, object a27, object a28, object a29, object a30)
        {
            return Document.Save();
        }
    }
}
