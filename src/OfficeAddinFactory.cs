/*
 * Picks the add-in implementation by testing the host object against the Word, Excel and
 * PowerPoint interop interfaces, in that order. It passes the cast host and its major version to
 * the matching factory, and any other host raises NotSupportedException.
 */
using System;

using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace MiraTia.Office
{
    static class OfficeAddinFactory
    {
        public static OfficeAddin Create(object hostApplication, int hostMajorVersion)
        {
            if (hostApplication is Word._Application)
                return WordAddinFactory.Create((Word._Application)hostApplication, hostMajorVersion);
            if (hostApplication is Excel._Application)
                return ExcelAddinFactory.Create((Excel._Application)hostApplication, hostMajorVersion);
            if (hostApplication is PowerPoint._Application)
                return PowerPointAddinFactory.Create((PowerPoint._Application)hostApplication, hostMajorVersion);
            throw new NotSupportedException("Plugin only support Word, Excel and PowerPoint");
        }
    }
}
