/*
 * Serves PowerPoint presentations to the shared add-in base. It also supplies save defaults read
 * from PowerPoint's per-user registry settings for the host's Office version: the default folder,
 * the default save format, and the file extension for a save format. Each request for the active
 * document wraps the current active presentation in a new document object.
 */
using System;
using Microsoft.Win32;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace MiraTia.Office
{
    class PowerPointAddin : AbstractOfficeAddin
    {
        private PowerPoint._Application app;

        public PowerPointAddin(PowerPoint._Application hostApplication, int hostMajorVersion)
            : base(hostMajorVersion)
        {
            this.app = hostApplication;
        }

        protected override OfficeDocument GetActiveDocument()
        {
            return new PowerPointDocument(this, app, app.ActivePresentation);
        }

        internal string GetDefaultFolder()
        {
            // The user's Personal (Documents) folder is used when the key or value is missing or
            // when the value is not a string.
            return GetRegistryValue("RecentFolderList", "Default") as string
                ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        internal PowerPoint.PpSaveAsFileType GetDefaultFormat()
        {
            // A missing value, or one that is not a DWORD, falls back to ppSaveAsPresentation. The
            // DWORD reads back as a boxed int, which is unboxed before it becomes the enum.
            PowerPoint.PpSaveAsFileType? format = (PowerPoint.PpSaveAsFileType?)(GetRegistryValue("Options", "DefaultFormat") as int?);
            return (format == null ? PowerPoint.PpSaveAsFileType.ppSaveAsPresentation : (PowerPoint.PpSaveAsFileType)format);
        }

        internal string GetExtension(PowerPoint.PpSaveAsFileType format)
        {
            // The cases compare the raw numeric value of the format. For example, 28 gives .pptm,
            // and any unlisted value such as 32 falls through to .pptx.
            switch ((int)format)
            {
                case 0:
                case 3:
                case 4:
                    return ".ppt";
                case 13:
                    return ".htm";
                case 16:
                    return ".mht";
                case 27:
                    return ".pptx";
                case 28:
                    return ".pptm";
                case 52:
                    return ".odp";
                default:
                    return ".pptx";
            }
        }

        private object GetRegistryValue(string path, string name)
        {
            // hostMajorVersion comes from the base class. With 16 and the path Options, this opens
            // Software\Microsoft\Office\16.0\PowerPoint\Options under HKEY_CURRENT_USER. A missing
            // key returns null, and so does a missing value.
            string key = @"Software\Microsoft\Office\" + hostMajorVersion.ToString() + ".0" + @"\PowerPoint\" + path;
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(key))
            {
                if (subKey != null)
                    return subKey.GetValue(name);
            }
            return null;
        }
    }
}
