/*
 * Word's add-in: keeps the host application and, whenever asked for the active document, wraps
 * Word's current ActiveDocument in a new WordDocument.
 */
using Word = Microsoft.Office.Interop.Word;

namespace MiraTia.Office
{
    class WordAddin : AbstractOfficeAddin
    {
        private Word._Application app;

        public WordAddin(Word._Application hostApplication, int hostMajorVersion)
            : base(hostMajorVersion)
        {
            this.app = hostApplication;
        }

        protected override OfficeDocument GetActiveDocument()
        {
            return new WordDocument(this, app, app.ActiveDocument);
        }
    }
}
