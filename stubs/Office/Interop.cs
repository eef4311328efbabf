// Stand-in for the Office primary interop assemblies: the interfaces and enums of the Office
// object model that the add-in calls, and no others. The stand-in applications implement them.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoTriStateMixed = -2 }

    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID id);
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface CommandBars
    {
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlSYLK = 2, xlCSV = 6, xlDIF = 9, xlExcel2 = 16, xlTemplate = 17, xlAddIn = 18, xlTextMac = 19,
        xlTextWindows = 20, xlTextMSDOS = 21, xlCSVMac = 22, xlCSVWindows = 23, xlCSVMSDOS = 24,
        xlExcel3 = 29, xlExcel4 = 33, xlExcel4Workbook = 35, xlTextPrinter = 36, xlExcel5 = 39,
        xlUnicodeText = 42, xlExcel9795 = 43, xlHtml = 44, xlWebArchive = 45, xlXMLSpreadsheet = 46,
        xlExcel12 = 50, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52,
        xlOpenXMLTemplateMacroEnabled = 53, xlOpenXMLTemplate = 54, xlOpenXMLAddIn = 55,
        xlCurrentPlatformText = -4158
    }

    public enum XlBuiltInDialog { xlDialogSaveAs = 5 }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C10"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Application
    {
        _Workbook ActiveWorkbook { get; }
        string DefaultFilePath { get; }
        Dialogs Dialogs { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        bool Visible { get; set; }
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Workbook
    {
        string FullName { get; }
        XlFileFormat FileFormat { get; }
        void SaveCopyAs(object Filename);
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Dialogs
    {
        Dialog this[XlBuiltInDialog Index] { get; }
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C13"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Dialog
    {
        /// <summary>
        /// Every one of the 30 arguments must be passed here because the stub marks none of them
        /// optional, while in the Excel interop assembly each Show argument is optional and may be
        /// omitted.
        /// </summary>
        bool Show(object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7,
            object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14,
            object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21,
            object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28,
            object Arg29, object Arg30);
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType { ppSaveAsPresentation = 1, ppSaveAsDefault = 11 }

    public enum PpFileDialogType { ppFileDialogSave = 2 }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C20"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Application
    {
        _Presentation ActivePresentation { get; }
        Microsoft.Office.Core.MsoTriState Visible { get; set; }
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C21"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Presentation
    {
        string FullName { get; }
        string Name { get; }
        /// <summary>
        /// Both format arguments must be passed here, while the PowerPoint interop assembly
        /// declares FileFormat and EmbedTrueTypeFonts optional, defaulting to ppSaveAsDefault and
        /// msoTriStateMixed.
        /// </summary>
        void SaveCopyAs(string FileName, PpSaveAsFileType FileFormat, Microsoft.Office.Core.MsoTriState EmbedTrueTypeFonts);
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdDefaultFilePath { wdDocumentsPath = 0 }

    public enum WdSaveFormat { wdFormatDocumentDefault = 16 }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C30"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface _Application
    {
        Document ActiveDocument { get; }
        Options Options { get; }
        bool Visible { get; set; }
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C31"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Options
    {
        string get_DefaultFilePath(WdDefaultFilePath Path);
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C32"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Document
    {
        string FullName { get; }
        string Name { get; }
        Range Content { get; }
        void Save();
    }

    [ComImport, Guid("5C0E0F3A-9D44-4C1B-8E51-0B7A2F6D1C33"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Range
    {
        string Text { get; }
        void ExportFragment(string FileName, WdSaveFormat Format);
    }
}
