/*
 * Adapts one open Excel workbook to the shared office document base. The default save path
 * combines Excel's default file folder, the document name and an extension that the owning add-in
 * maps from the workbook's current file format. Saving shows Excel's built-in Save As dialog and
 * then judges success by refreshing the document state. Copies go through the workbook's own
 * SaveCopyAs. Dispose releases the workbook's COM reference but not the application's.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Excel = Microsoft.Office.Interop.Excel;

namespace MiraTia.Office
{
    class ExcelDocument : AbstractOfficeDocument
    {
        private ExcelAddin addin;
        private Excel._Application app;
        private Excel._Workbook xls;

        public ExcelDocument(ExcelAddin addin, Excel._Application application, Excel._Workbook workbook)
        {
            this.addin = addin;
            this.app = application;
            this.xls = workbook;
        }

        /// <summary>
        /// The name comes from the base class. For example, folder C:\Docs, name Book1 and an
        /// extension of .xlsx combine to C:\Docs\Book1.xlsx.
        /// </summary>
        public override string GetDefaultFullName(out string folder, out string name, out string extension)
        {
            folder = app.DefaultFilePath;
            name = this.Name;
            extension = GetExtension(xls.FileFormat);
            return Path.Combine(folder, name + extension);
        }

        public override bool Save()
        {
            Excel.Dialogs dialogs = app.Dialogs;
            try
            {
                // Just display the "Save As" dialog for the user to select manually
                Excel.Dialog dialog = dialogs[Excel.XlBuiltInDialog.xlDialogSaveAs];
                try
                {
                    // Show takes thirty optional arguments, all passed as Missing so the dialog
                    // opens with Excel's own defaults. A false return ends the save with nothing
                    // written and skips the refresh.
                    if (!dialog.Show(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                     Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                     Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                     Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                     Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                     Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value))
                        return false;
                }
                finally
                {
                    Marshal.ReleaseComObject(dialog);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(dialogs);
            }
            // Success is read from the refreshed document state rather than from the dialog's
            // result: the save counts only if the document is no longer new.
            Refresh();
            return !IsNew;
        }

        public override bool SaveCopyAs(string filename)
        {
            xls.SaveCopyAs(filename);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the workbook reference is released here, whatever the value of disposing.
            Marshal.ReleaseComObject(xls);
        }

        protected override string GetFullName()
        {
            // The full name is read while the thread culture matches Excel's UI language, and the
            // culture scope is disposed as the return completes.
            using (new ExcelCultureFix(app))
                return xls.FullName;
        }

        private string GetExtension(Excel.XlFileFormat format) { return addin.GetExtension(format); }
    }
}
