/*
 * Adapts one open PowerPoint presentation to the shared office document base. Default save paths
 * combine the add-in's registry-derived folder and format with the presentation name. Saving opens
 * PowerPoint's file dialog through late-bound reflection calls, pre-filled with that default path.
 * It loops until the document is saved, the user cancels the dialog, or the user declines to
 * retry. Copies are saved in PowerPoint's default format, and Dispose releases only the
 * presentation's COM reference.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace MiraTia.Office
{
    class PowerPointDocument : AbstractOfficeDocument
    {
        private PowerPointAddin addin;
        private PowerPoint._Application app;
        private PowerPoint._Presentation ppt;

        public PowerPointDocument(PowerPointAddin addin, PowerPoint._Application application, PowerPoint._Presentation presentation)
        {
            this.addin = addin;
            this.app = application;
            this.ppt = presentation;
        }

        public override string GetDefaultFullName(out string folder, out string name, out string extension)
        {
            // Unlike the workbook case, the folder and extension come from the add-in's registry
            // lookups rather than from the open document.
            folder = GetDefaultFolder();
            name = ppt.Name;
            extension = GetExtension(GetDefaultFormat());
            return Path.Combine(folder, name + extension);
        }

        public override bool Save()
        {
            string folder, name, extension;
            string defaultName = GetDefaultFullName(out folder, out name, out extension);
            // FileDialog, InitialFileName, Show and Execute are all reached by late binding
            // through InvokeMember instead of the typed interop interface. The dialog-type
            // argument asks for a save dialog.
            object dialog = app.GetType().InvokeMember(
                "FileDialog",
                BindingFlags.GetProperty,
                null,
                app,
                new object[] { PowerPoint.PpFileDialogType.ppFileDialogSave });
            try
            {
                dialog.GetType().InvokeMember(
                    "InitialFileName",
                    BindingFlags.SetProperty,
                    null,
                    dialog,
                    new object[] { defaultName });
                for (; ; )
                {
                    int result = (int)dialog.GetType().InvokeMember(
                        "Show",
                        BindingFlags.InvokeMethod,
                        null,
                        dialog,
                        new object[] { });
                    // Show returns -1 when the user confirms. Any other value is treated as a
                    // cancel and returns false before Execute runs.
                    if (result != -1)
                        return false;
                    // Execute performs the save to the name chosen in the dialog.
                    dialog.GetType().InvokeMember(
                        "Execute",
                        BindingFlags.InvokeMethod,
                        null,
                        dialog,
                        new object[] { });
                    Refresh();
                    // If the document still counts as new after Execute, the save did not take
                    // effect. Retry shows the same dialog again, and Cancel gives up with false.
                    if (IsNew)
                    {
                        if (MessageBox.Show("Can not save to a used file.", "Microsoft Office PowerPoint", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry)
                            continue;
                        return false;
                    }
                    break;
                }
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
            Refresh();
            return !IsNew;
        }

        public override bool SaveCopyAs(string filename)
        {
            // ppSaveAsDefault lets PowerPoint choose the format. The third argument is the
            // embed-TrueType-fonts flag, passed as msoTriStateMixed.
            ppt.SaveCopyAs(filename, PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Marshal.ReleaseComObject(ppt);
        }

        protected override string GetFullName()
        {
            return ppt.FullName;
        }

        private string GetDefaultFolder() { return addin.GetDefaultFolder(); }

        private PowerPoint.PpSaveAsFileType GetDefaultFormat() { return addin.GetDefaultFormat(); }

        private string GetExtension(PowerPoint.PpSaveAsFileType format) { return addin.GetExtension(format); }
    }
}
