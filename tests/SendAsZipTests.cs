/*
 * Drives the "Send as Zip" backstage command end to end against a stubbed spreadsheet host and
 * checks what reaches a folder used as a mail outbox. Send writes a document into a fresh
 * temporary folder and points the MAPI_OUTBOX environment variable at the outbox. It then connects
 * an add-in module and clicks the command while Dialogs.Answer runs the scripted dialog steps,
 * always starting with "Continue". Attachment parses the single .eml in the outbox, decodes its
 * base64 zip and opens it, and Extract reads an entry back as UTF-8 text. Other tests drive the
 * zip dialog directly with typed names, or run a send in a second application domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.MSO;
using Ionic.Zip;
using Microsoft.Win32;
using MiraTia.API;
using MiraTia.Office;
using Xunit;

public class SendAsZipTests
{
    /// <summary>
    /// Written into the document and expected back after unzipping, so a match shows the bytes
    /// survived zipping, base64 encoding and decoding.
    /// </summary>
    private const string Content = "quarterly figures";

    /// <summary>
    /// Each call makes a new, randomly named folder under the system temp path, so tests never
    /// share outboxes or documents.
    /// </summary>
    private static string Temp()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    /// <summary>Clicks "Send as Zip" on a saved Report.xlsx, mail going to outbox; gives the dialogs' texts.</summary>
    private static string[] Send(string outbox, params Action<Form>[] steps)
    {
        string doc = Path.Combine(Temp(), "Report.xlsx");
        File.WriteAllText(doc, Content);
        // A null outbox removes the variable, which is how MailErrorsShowTheirMessages gets the
        // MAPI_E_NOT_AVAIL message.
        Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
        try
        {
            return Dialogs.Answer(() =>
            {
                using (var module = new AddinModule())
                {
                    module.SetRibbonControlEnabled("FileSendAsAttachment", true);
                    module.Connect(new OfficeStubs.ExcelApplication(doc) { Visible = true }, 15);
                    module.GetContainer().Components.OfType<ADXBackstageFastCommandButton>().First(b => b.Caption == "Send as Zip").Click();
                }
            }, new[] { Dialogs.Click("Continue") }.Concat(steps).ToArray()).ToArray();
        }
        finally
        {
            // Cleared in finally so a later send, including the no-outbox case, never inherits a
            // previous test's outbox.
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", null);
        }
    }

    /// <summary>The one message in the outbox: its attachment, named as the subject, saved to a file.</summary>
    private static ZipFile Attachment(string outbox, string name)
    {
        // Single throws unless exactly one .eml exists, which is why every test passes a fresh
        // outbox.
        string eml = File.ReadAllText(Directory.GetFiles(outbox, "*.eml").Single());
        // Group 1 is the quoted attachment filename; group 2 is everything after the blank line up
        // to the first '-', the base64 body ending where the MIME boundary starts, since base64
        // never contains '-'.
        Match m = Regex.Match(eml, "filename=\"(.*)\"\r\n\r\n([^-]*)");
        Assert.Contains("Subject: " + name + "\r\n", eml);
        Assert.Equal(name, m.Groups[1].Value);
        // Saved under the expected name in its own temp folder so ZipFile can open it from disk.
        string zip = Path.Combine(Temp(), name);
        File.WriteAllBytes(zip, Convert.FromBase64String(m.Groups[2].Value));
        return ZipFile.Read(zip);
    }

    /// <summary>
    /// Passing a null password extracts an unencrypted entry, as SendsTheDocumentZippedInANewMail
    /// does.
    /// </summary>
    private static string Extract(ZipEntry entry, string password)
    {
        var copy = new MemoryStream();
        entry.ExtractWithPassword(copy, password);
        return System.Text.Encoding.UTF8.GetString(copy.ToArray());
    }

    [Fact]
    public void SendsTheDocumentZippedInANewMail()
    {
        string outbox = Temp();
        // Accepting the zip dialog unchanged turns Report.xlsx into a mail whose subject and
        // attachment are Report.zip.
        Send(outbox, Dialogs.Click("OK"));
        using (ZipFile zip = Attachment(outbox, "Report.zip"))
            Assert.Equal(Content, Extract(zip.Single(e => e.FileName == "Report.xlsx"), null));
    }

    [Fact]
    public void EncryptAsksForThePassword()
    {
        string outbox = Temp();
        // The first step ticks checkEncrypt before OK; the second fills the password and its
        // confirmation in the dialog that follows.
        Send(outbox, Dialogs.Set(Dialogs.Click("OK"), "checkEncrypt", true),
            Dialogs.Set(Dialogs.Click("OK"), "textPassword", "s3cret!", "textConfirm", "s3cret!"));
        using (ZipFile zip = Attachment(outbox, "Report.zip"))
        {
            // A wrong password must throw, proving the entry is encrypted, while the right one
            // gives the original text.
            Assert.Throws<BadPasswordException>(() => Extract(zip["Report.xlsx"], "wrong"));
            Assert.Equal(Content, Extract(zip["Report.xlsx"], "s3cret!"));
        }
    }

    /// <summary>
    /// Rows with a method must be accepted: "report.docx" becomes "report.zip" with plain zip, and
    /// "archive.zipx" stays as typed with zipx. Rows with a null method must be rejected, and the
    /// result column names the resource string expected in the error box.
    /// </summary>
    [Theory]
    [InlineData("report.docx", "report.zip", Compression.WZ_METHOD_ZIP)]
    [InlineData("archive.zipx", "archive.zipx", Compression.WZ_METHOD_ZIPX)]
    [InlineData("sub/report", "VFN_HAS_PATH", null)]
    [InlineData("", "VFN_EMPTY", null)]
    public void TypedNames(string typed, string result, Compression? method)
    {
        // Word registers .docx in HKEY_CLASSES_ROOT; Mono's is empty.
        bool added = Registry.ClassesRoot.OpenSubKey(".docx") == null;
        // The key is created only when absent, and the finally block deletes it only in that case.
        if (added)
            Registry.ClassesRoot.CreateSubKey(".docx").Dispose();
        try
        {
            QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");
            var settings = new Settings();
            string name = "Report", password;
            bool ok = false;
            Form dialog = null;
            // Moves focus onto the name box, types, then moves focus to OK before clicking, as a
            // user leaving the field would.
            Action<Form> type = f =>
            {
                dialog = f;
                var text = Dialogs.Find<TextBox>(f, "textUserName");
                f.ActiveControl = text;
                text.Text = typed;
                f.ActiveControl = Dialogs.Find<Button>(f, "buttonOK");
                Dialogs.Click("OK")(f);
            };
            // For rejected names, this dismisses the error box with OK. A 300 ms timer then
            // cancels the still-open zip dialog, so Show returns false, and it disposes itself on
            // its first tick so it fires once.
            Action<Form> closeAll = m =>
            {
                Dialogs.OK(m);
                var later = new Timer { Interval = 300, Enabled = true };
                later.Tick += (s, e) => { later.Dispose(); dialog.DialogResult = DialogResult.Cancel; };
            };
            // seen[0] is the zip dialog's text and seen[1] the error box's, which the rejected
            // rows check.
            string[] seen = Dialogs.Answer(() => ok = SendZipDialog.Show(IntPtr.Zero, Temp(), ref name, out password, settings),
                method != null ? new[] { type } : new[] { type, closeAll }).ToArray();
            Assert.Equal(method != null, ok);
            if (ok)
            {
                Assert.Equal(result, name);
                Assert.Equal(method, settings.CompressionMethod);
            }
            else
                Assert.Contains(Resource.ResourceManager.GetString(result), seen[1]);
        }
        finally
        {
            if (added)
                Registry.ClassesRoot.DeleteSubKey(".docx");
        }
    }

    [Fact]
    public void MailErrorsShowTheirMessages()
    {
        // Steps are Continue, OK on the zip dialog and OK on the error box; with no outbox, the
        // last dialog shows the not-available message.
        Assert.Contains(Resource.MAPI_E_NOT_AVAIL, Send(null, Dialogs.Click("OK"), Dialogs.OK).Last());

        // Mono keeps a native library once loaded: a new domain loads the assemblies from a copy without libmapi32.so.
        string folder = Temp();
        // Every file in the test folder except libmapi32.so is copied, so the second domain cannot
        // load the native library.
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !f.EndsWith("libmapi32.so")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        AppDomain domain = AppDomain.CreateDomain("no MAPI", null, new AppDomainSetup { ApplicationBase = folder });
        try
        {
            // Only data set with SetData comes back across domains, so the callback stores the
            // last dialog's text as a string.
            domain.DoCallBack(SendWithoutMapi);
            Assert.Contains(Resource.MAPI_E_CANT_LOAD_DLL, (string)domain.GetData("seen"));
        }
        finally
        {
            // Unloaded in finally so the copied assemblies stop being loaded even when the
            // assertion fails.
            AppDomain.Unload(domain);
        }
    }

    private static void SendWithoutMapi()
    {
        AppDomain.CurrentDomain.SetData("seen", Send(Temp(), Dialogs.Click("OK"), Dialogs.OK).Last());
    }
}
