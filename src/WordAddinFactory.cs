/*
 * Builds the Word add-in, passing the host application and its major version straight to
 * WordAddin.
 */
using Word = Microsoft.Office.Interop.Word;

namespace MiraTia.Office
{
    static class WordAddinFactory
    {
        public static WordAddin Create(Word._Application hostApplication, int hostMajorVersion)
        {
            return new WordAddin(hostApplication, hostMajorVersion);
        }
    }
}
