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
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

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
                SaveAs(dialog.FileName);
                return true;
            }
        }

        /// <summary>Writes the document to the file, which becomes its own.</summary>
        public void SaveAs(string file)
        {
            WriteTo(file);
            FullName = Path.GetFullPath(file);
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

    /// <summary>PowerPoint: the presentation is the file given, or a new Presentation1.</summary>
    [ComVisible(true)]
    public class PowerPointApplication : PowerPoint._Application, PowerPoint._Presentation
    {
        public PowerPointApplication(string file)
        {
            Document = new StubDocument(file, "Presentation1", ".pptx");
        }

        public StubDocument Document { get; private set; }
        public Core.MsoTriState Visible { get; set; }

        public PowerPoint._Presentation ActivePresentation { get { return ComObject.Wrap<PowerPoint._Presentation>(this); } }

        /// <summary>FileDialog(type), reached late-bound. It is handed out plain: Mono cannot late-bind a COM object.</summary>
        [System.Runtime.CompilerServices.IndexerName("FileDialog")]
        public StubFileDialog this[PowerPoint.PpFileDialogType type] { get { return new StubFileDialog(Document); } }

        string PowerPoint._Presentation.FullName { get { return Document.FullName; } }
        string PowerPoint._Presentation.Name { get { return Document.Name; } }
        void PowerPoint._Presentation.SaveCopyAs(string fileName, PowerPoint.PpSaveAsFileType format, Core.MsoTriState embedFonts)
        {
            Document.WriteTo(fileName);
        }
    }

    /// <summary>PowerPoint's save FileDialog: Show (-1 when a name is chosen), then Execute saves there.</summary>
    public class StubFileDialog
    {
        private readonly StubDocument document;
        private string chosen;

        public StubFileDialog(StubDocument document)
        {
            this.document = document;
        }

        public string InitialFileName { get; set; }

        public int Show()
        {
            using (var dialog = new SaveFileDialog { FileName = InitialFileName })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return 0;
                chosen = Path.GetFullPath(dialog.FileName);
                return -1;
            }
        }

        public void Execute()
        {
            document.SaveAs(chosen);
        }
    }

    /// <summary>Word: the document is the file given, or a new Document1.</summary>
    [ComVisible(true)]
    public class WordApplication : Word._Application, Word.Document, Word.Options, Word.Range
    {
        public WordApplication(string file)
        {
            Document = new StubDocument(file, "Document1", ".docx");
        }

        public StubDocument Document { get; private set; }
        public bool Visible { get; set; }

        public Word.Document ActiveDocument { get { return ComObject.Wrap<Word.Document>(this); } }
        public Word.Options Options { get { return this; } }

        string Word.Options.get_DefaultFilePath(Word.WdDefaultFilePath path)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        string Word.Document.FullName { get { return Document.FullName; } }
        string Word.Document.Name { get { return Document.Name; } }
        Word.Range Word.Document.Content { get { return this; } }
        void Word.Document.Save() { Document.Save(); }

        string Word.Range.Text { get { return Document.Text; } }
        void Word.Range.ExportFragment(string fileName, Word.WdSaveFormat format) { Document.WriteTo(fileName); }
    }
}
