/*
 * Builds a PowerPoint add-in from the host application and its major Office version, with no
 * further checks.
 */
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace MiraTia.Office
{
    static class PowerPointAddinFactory
    {
        public static PowerPointAddin Create(PowerPoint._Application hostApplication, int hostMajorVersion)
        {
            return new PowerPointAddin(hostApplication, hostMajorVersion);
        }
    }
}
