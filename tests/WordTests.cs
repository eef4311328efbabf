/*
 * Tests WordDocument against a stubbed word-processing application. An unsaved document proposes a
 * default path built from its text, and Save goes through a save dialog whose file name box is
 * filled in. A saved document writes a copy through SaveCopyAs while its own FullName stays on the
 * original file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiraTia.Office;
using OfficeStubs;
using Xunit;

public class WordTests
{
    [Fact]
    public void NewDocumentProposesItsTextAndSavesThroughTheDialog()
    {
        // A GUID-based name keeps runs apart; the finally block deletes the file even if an
        // assertion fails.
        string file = Path.Combine(Path.GetTempPath(), "word-save-" + Guid.NewGuid().ToString("N") + ".docx");
        var app = new WordApplication(null);
        // The leading spaces and the ": draft" suffix check that the proposed name is trimmed and
        // ends before the colon, giving "Q3 Report".
        app.Document.Text = "  Q3 Report: draft";
        try
        {
            using (var doc = new WordDocument(null, app, app.ActiveDocument))
            {
                string folder, name, extension;
                doc.GetDefaultFullName(out folder, out name, out extension);
                Assert.Equal(new[] { Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Q3 Report", ".docx" }, new[] { folder, name, extension });
                bool saved = false;
                Dialogs.Answer(() => saved = doc.Save(), form =>
                {
                    // The target path is typed into the first combo box with an editable DropDown
                    // style before Save is clicked.
                    Dialogs.Controls(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    Dialogs.Click("Save")(form);
                });
                Assert.True(saved);
                Assert.Equal(file, doc.FullName);
                // The saved file keeps the untrimmed text, so only the proposed name is shortened.
                Assert.Equal("  Q3 Report: draft", File.ReadAllText(file));
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void SavedDocumentCopiesWithoutMoving()
    {
        // GetTempFileName creates an empty file on disk; the copy goes beside it with a .docx
        // suffix.
        string file = Path.GetTempFileName(), copy = file + ".docx";
        File.WriteAllText(file, "saved content");
        var app = new WordApplication(file);
        try
        {
            using (var doc = new WordDocument(null, app, app.ActiveDocument))
            {
                doc.Initialize();
                doc.SaveCopyAs(copy);
                Assert.Equal("saved content", File.ReadAllText(copy));
                // Initializing again after the copy must still report the original path, showing
                // SaveCopyAs did not move the document.
                doc.Initialize();
                Assert.Equal(file, doc.FullName);
            }
        }
        finally
        {
            File.Delete(file);
            File.Delete(copy);
        }
    }
}
