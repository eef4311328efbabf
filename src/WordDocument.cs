using System.IO;
using System.Runtime.InteropServices;

using Word = Microsoft.Office.Interop.Word;

namespace MiraTia.Office
{
    /// <summary>
    /// Wraps one open Word document. A new document's default name is taken from its text.
    /// </summary>
    class WordDocument : AbstractOfficeDocument
    {
        private WordAddin addin;
        private Word._Application app;
        private Word.Document doc;

        public WordDocument(WordAddin addin, Word._Application application, Word.Document document)
        {
            this.addin = addin;
            this.app = application;
            this.doc = document;
        }

        public override string GetDefaultFullName(out string folder, out string name, out string extension)
        {
            folder = app.Options.get_DefaultFilePath(Word.WdDefaultFilePath.wdDocumentsPath);
            // The name is the start of the text, e.g. "Q3 Report" for "  Q3 Report: draft"; a
            // text with no letter or digit gives the document's Name.
            name = GetDefaultName(doc.Content.Text, folder, doc.Name);
            extension = ".docx";
            return Path.Combine(folder, name + extension);
        }

        public override bool Save()
        {
            // Word asks for a name itself when the document is new.
            doc.Save();
            Refresh();
            return !IsNew;
        }

        public override bool SaveCopyAs(string filename)
        {
            // Exports the whole content; the open document keeps its own path.
            doc.Content.ExportFragment(filename, Word.WdSaveFormat.wdFormatDocumentDefault);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Marshal.ReleaseComObject(doc);
        }

        protected override string GetFullName()
        {
            return doc.FullName;
        }
    }
}
