/*
 * Tests the Save as Zip flow from the add-in's backstage button: the options dialog, its file name
 * validation, the password dialog and the archive written, read back with DotNetZip. Connect
 * builds a module bound to a stub Excel application with a given file, and ConversionTests also
 * uses it. Keep and Back let a step close a message box and then answer the dialog still open
 * beneath it. Each test gets a fresh temporary folder, which Dispose deletes; xUnit creates and
 * disposes a new instance for every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Ionic.Zip;
using Microsoft.Win32;
using MiraTia.API;
using Xunit;
using static MiraTia.API.ValidateFileFlag;
using static MiraTia.API.ValidateFileResult;

public class SaveAsZipTests : IDisposable
{
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose() { Directory.Delete(dir, true); }

    internal static ADXBackstageFastCommandButton Connect(string file)
    {
        return Dialogs.OnUI(() =>
        {
            var module = new MiraTia.Office.AddinModule();
            module.SetRibbonControlEnabled("FileSendAsAttachment", true);
            module.Connect(new OfficeStubs.ExcelApplication(file) { Visible = true }, 15);
            return module.GetContainer().Components.OfType<ADXBackstageFastCommandButton>().First(b => b.Caption == "Save as Zip");
        });
    }

    /// <summary>Remembers the dialog, then answers it.</summary>
    private static Action<Form> Keep(Form[] kept, Action<Form> step) { return f => { kept[0] = f; step(f); }; }

    /// <summary>Closes a message box, then answers the dialog that stayed open under it.</summary>
    private static Action<Form> Back(Form[] kept, Action<Form> step)
    {
        // The message box is closed with OK; once it has closed, a one-shot 300 ms timer runs the
        // step on the kept dialog. Answer will not offer that dialog again, since it was already
        // handled, so its next answer must come through here.
        return f =>
        {
            var later = new Timer { Interval = 300 };
            later.Tick += (s, e) => { later.Dispose(); step(kept[0]); };
            f.FormClosed += (s, e) => later.Start();
            Dialogs.OK(f);
        };
    }

    private static string Entries(string archive)
    {
        using (var zip = ZipFile.Read(archive))
            return string.Join(" ", zip.Entries.Select(e => e.FileName + ":" + e.CompressionMethod + ":" + e.Encryption));
    }

    /// <summary>DotNetZip cannot read back its own AES with BZip2 (7z can), so the flow test encrypts with Zip 2.0.</summary>
    private static string Extract(string archive, string password)
    {
        using (var zip = ZipFile.Read(archive))
        {
            var copy = new MemoryStream();
            zip.Entries.Single().ExtractWithPassword(copy, password);
            return System.Text.Encoding.ASCII.GetString(copy.ToArray());
        }
    }

    [Fact]
    public void SavesTheCopyIntoTheChosenArchive()
    {
        string doc = Path.Combine(dir, "Report.xlsx"), outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
        File.WriteAllText(doc, "cells");
        var save = Connect(doc);
        var kept = new Form[1];
        string proposed = null;
        // Continue, then the options dialog: its proposed name is recorded, and the folder is set
        // with an empty file name, so OK brings up the VFN_EMPTY message (seen[2]). Back closes
        // that message and retries with "Report".
        var seen = Dialogs.Answer(save.Click, Dialogs.Click("Continue"),
            Keep(kept, f => { proposed = Dialogs.Find<TextBox>(f, "textFileName").Text; Dialogs.Set(Dialogs.Click("OK"), "textFolder", outDir, "textFileName", "")(f); }),
            Back(kept, Dialogs.Set(Dialogs.Click("OK"), "textFileName", "Report")));
        Assert.Equal("Report.zip", proposed);
        Assert.Contains(MiraTia.Office.Resource.VFN_EMPTY, seen[2]);
        // A plain .zip uses Deflate and no encryption.
        Assert.Equal("Report.xlsx:Deflate:None", Entries(Path.Combine(outDir, "Report.zip")));

        // Choosing .zipx and encryption brings up the password dialog, where "Zip 2.0" gives
        // PkzipWeak and the .zipx uses BZip2.
        Dialogs.Answer(save.Click, Dialogs.Click("Continue"),
            Dialogs.Set(Dialogs.Click("OK"), "textFolder", outDir, "radioZipx", true, "checkEncrypt", true),
            Dialogs.Set(Dialogs.Click("OK"), "textPassword", "s3cret", "textConfirm", "s3cret", "comboEncryption", "Zip 2.0"));
        string zipx = Path.Combine(outDir, "Report.zipx");
        Assert.Equal("Report.xlsx:BZip2:PkzipWeak", Entries(zipx));
        Assert.Equal("cells", Extract(zipx, "s3cret"));
        Assert.Throws<BadPasswordException>(() => Extract(zipx, null));
        Assert.Throws<BadPasswordException>(() => Extract(zipx, "secret"));

        // The next dialog starts with the last choices; Cancel writes nothing.
        Directory.Delete(outDir, true);
        // Deleting outDir first shows that Cancel creates nothing; the dialog must reopen with the
        // last name, format and encryption choices.
        string shown = null;
        Dialogs.Answer(save.Click, Dialogs.Click("Continue"), f =>
        {
            shown = Dialogs.Find<TextBox>(f, "textFileName").Text + "," + Dialogs.Find<RadioButton>(f, "radioZipx").Checked
                + "," + Dialogs.Find<CheckBox>(f, "checkEncrypt").Checked;
            Dialogs.Click("Cancel")(f);
        });
        Assert.Equal("Report.zipx,True,True", shown);
        Assert.False(Directory.Exists(outDir));
    }

    [Fact]
    public void RefusesADocumentInsideZipTempBeforeAnyDialog()
    {
        // The document sits below the folder set as ZipTemp, so the refusal message must be the
        // only dialog shown.
        string doc = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName, "Report.xlsx");
        File.WriteAllText(doc, "cells");
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\QuavoTor\QuavoTor Courier"))
        {
            object old = key.GetValue("ZipTemp");
            key.SetValue("ZipTemp", dir);
            try
            {
                var save = Connect(doc);
                var seen = Dialogs.Answer(save.Click, Dialogs.OK);
                Assert.Contains(MiraTia.Office.Resource.SAVE_TO_TEMP_NOT_ALLOW, seen.Single());
            }
            finally
            {
                if (old == null) key.DeleteValue("ZipTemp", false); else key.SetValue("ZipTemp", old);
            }
        }
    }

    [Fact]
    public void ValidateFilespecTellsWhatIsWrong()
    {
        Func<string, ValidateFileFlag, ValidateFileResult> check = Misc.ValidateFilespec;
        // Whitespace-only names, a trailing blank segment and a bare root are empty; 127
        // characters pass and 128 are too long; a missing parent folder also gives VFN_LONG.
        Assert.Equal(VFN_EMPTY, check(" ", VFN_NONE));
        Assert.Equal(VFN_EMPTY, check(dir + "/ ", VFN_NONE));
        Assert.Equal(VFN_EMPTY, check("/", VFN_NONE));
        Assert.Equal(VFN_HAS_PATH, check(dir + "/a.zip", VFN_NOPATH));
        Assert.Equal(VFN_INVALID, check("a?.zip", VFN_NOPATH));
        Assert.Equal(VFN_INVALID, check(dir + "/a<b.zip", VFN_NONE));
        Assert.Equal(VFN_OK, check(new string('a', 127), VFN_NOPATH));
        Assert.Equal(VFN_LONG, check(new string('a', 128), VFN_NOPATH));
        Assert.Equal(VFN_LONG, check(dir + "/none/a.zip", VFN_NONE));
        Assert.Equal(VFN_OK, check(dir + "/a.zip", VFN_NONE));
    }

    [Fact]
    public void PasswordDialogRefusesEmptyAndUnmatchedPasswords()
    {
        var kept = new Form[1];
        Encryption encryption = Encryption.EncryptAES256;
        string password = "x";
        bool ok = false;
        // An empty password and then a mismatch each raise a message (seen[1], seen[2]); Back
        // returns to the password dialog, seen[0], after each.
        var seen = Dialogs.Answer(() => ok = Misc.PasswordDlg(IntPtr.Zero, ref encryption, out password),
            Keep(kept, Dialogs.Click("OK")),
            Back(kept, Dialogs.Set(Dialogs.Click("OK"), "textPassword", "a", "textConfirm", "b")),
            Back(kept, Dialogs.Set(Dialogs.Click("OK"), "textConfirm", "a", "comboEncryption", "AES-128")));
        Assert.Contains("enter a password", seen[1]);
        Assert.Contains("do not match", seen[2]);
        Assert.Equal("True a EncryptAES128", ok + " " + password + " " + encryption);

        // Cancel returns false with a null password and leaves the encryption at the AES-128
        // chosen before.
        Dialogs.Answer(() => ok = Misc.PasswordDlg(IntPtr.Zero, ref encryption, out password),
            Dialogs.Set(Dialogs.Click("Cancel"), "textPassword", "b", "textConfirm", "b"));
        Assert.True(!ok && password == null && encryption == Encryption.EncryptAES128);
    }
}
