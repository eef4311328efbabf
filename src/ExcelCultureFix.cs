/*
 * Temporarily switches the calling thread's culture to the culture whose identifier Excel reports
 * as its user interface language. Disposing the object puts back the culture that was current when
 * it was created, so callers wrap Excel calls in a using block.
 */
using System;
using System.Globalization;
using System.Threading;
using Excel = Microsoft.Office.Interop.Excel;
using Core = Microsoft.Office.Core;

namespace MiraTia.Office
{
    /// <summary>
    /// A class that forces the current culture to match the user interface
    /// language of Excel.
    /// </summary>
    class ExcelCultureFix : IDisposable
    {
        private CultureInfo oldCultureInfo;

        public ExcelCultureFix(Excel._Application application)
        {
            // The culture is saved first so Dispose can restore it. If the language lookup or the
            // CultureInfo constructor throws, the constructor throws and the thread culture is
            // left unchanged.
            oldCultureInfo = Thread.CurrentThread.CurrentCulture;
            Core.LanguageSettings settings = application.LanguageSettings;
            try
            {
                int id = settings.get_LanguageID(Core.MsoAppLanguageID.msoLanguageIDUI);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(id);
            }
            finally
            {
                // The COM reference to the language settings is dropped in finally, even when the
                // reported ID has no matching culture.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(settings);
            }
        }

        ~ExcelCultureFix()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = oldCultureInfo;
            }
            catch
            {
                // In some weird cases the culture is not valid; nevermind
            }
            oldCultureInfo = null;
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit dispose stops the culture from being set
            // a second time.
            GC.SuppressFinalize(this);
        }
    }
}
