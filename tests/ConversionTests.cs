/*
 * Drives the add-in's conversion to PDF, with and without a watermark, and the policy values that
 * disable it, checking the results through the PDF's page text, the registry and the dialogs
 * shown. Transform connects an AddinModule to a stub Excel application, reaches its private addin
 * field and calls the private DoSelectedTransform by reflection, all inside Dialogs.Answer so that
 * each modal dialog gets a scripted answer. SendZipDialog opens the save-as-zip dialog directly,
 * with given settings, and reads back its check boxes. The tests share user and machine registry
 * keys under "QuavoTor Courier" and delete the values they set in finally blocks, so a failing
 * assertion leaves no setting behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using MiraTia.API;
using MiraTia.Office;
using Xunit;
using static MiraTia.API.WzSvcProviderIDs;

public class ConversionTests
{
    /// <summary>
    /// Binding flags for the non-public instance field and method that the tests reach by
    /// reflection.
    /// </summary>
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>DoSelectedTransform on the module's add-in; the progress dialog is let be.</summary>
    private static bool Transform(ref string file, bool watermark, Action<Form> then = null)
    {
        object[] args = { file, null };
        bool ok = false;
        // The first step is a no-op, leaving the progress dialog to close by itself; then, if
        // given, answers a second dialog. Answer throws if fewer dialogs appear than there are
        // steps, and cancels and fails on any dialog beyond them.
        Dialogs.Answer(() =>
        {
            using (var module = new AddinModule())
            {
                module.Connect(new OfficeStubs.ExcelApplication(null), 15);
                var addin = (AbstractOfficeAddin)typeof(AddinModule).GetField("addin", Private).GetValue(module);
                addin.Settings.AutoConvertPDF = true;
                addin.Settings.AutoWatermark = watermark;
                // Set before the call so that the conversion and the watermark both follow the
                // test's arguments rather than whatever the registry holds.
                ok = (bool)typeof(AbstractOfficeAddin).GetMethod("DoSelectedTransform", Private).Invoke(addin, args);
            }
        }, then == null ? new Action<Form>[] { f => { } } : new[] { f => { }, then });
        file = (string)args[0];
        return ok;
    }

    /// <summary>
    /// Runs pdftotext, which must be on PATH, writing to standard output ("-"). Pages end in form
    /// feeds, so trimming the last one first makes "A\fB\f" split into ["A", "B"] rather than three
    /// items.
    /// </summary>
    private static string[] Pages(string pdf)
    {
        using (var p = Process.Start(new ProcessStartInfo("pdftotext", pdf + " -") { UseShellExecute = false, RedirectStandardOutput = true }))
            return p.StandardOutput.ReadToEnd().TrimEnd('\f').Split('\f');
    }

    [Fact]
    public void TheCopyBecomesAPdfWithTheWatermarkOnEachPage()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        // The watermark mixes an apostrophe, double quotes and a backslash, so it has to survive
        // the options dialog, the registry and the PDF unchanged for the Contains check at the end
        // to pass.
        string docx = Path.Combine(dir, "Report.docx"), file = docx, mark = "It's \"TOP\" \\ SECRET";
        try
        {
            // Builds a minimal .docx by hand: content types, a root relationship to d.xml, and a
            // body of two "Quarterly" paragraphs, each ending in a page break; the final assertion
            // expects exactly two pages of text.
            using (var zip = new ZipFile())
            {
                const string ox = "http://schemas.openxmlformats.org/", ct = "application/vnd.openxmlformats-";
                zip.AddEntry("[Content_Types].xml", "<Types xmlns='" + ox + "package/2006/content-types'><Default Extension='rels' ContentType='" + ct + "package.relationships+xml'/><Default Extension='xml' ContentType='" + ct + "officedocument.wordprocessingml.document.main+xml'/></Types>");
                zip.AddEntry("_rels/.rels", "<Relationships xmlns='" + ox + "package/2006/relationships'><Relationship Id='r1' Type='" + ox + "officeDocument/2006/relationships/officeDocument' Target='d.xml'/></Relationships>");
                string page = "<w:p><w:r><w:t>Quarterly</w:t><w:br w:type='page'/></w:r></w:p>";
                zip.AddEntry("d.xml", "<w:document xmlns:w='" + ox + "wordprocessingml/2006/main'><w:body>" + page + page + "</w:body></w:document>");
                zip.Save(docx);
            }
            // Without the watermark, the copy must become Report.pdf beside the source and carry
            // no "CONFIDENTIAL", the text the watermark options dialog shows by default (see
            // CancellingTheWatermarksOptionsUnchecksItsBox).
            Assert.True(Transform(ref file, false));
            Assert.Equal(Path.Combine(dir, "Report.pdf"), file);
            Assert.DoesNotContain("CONFIDENTIAL", string.Join("", Pages(file)));
            Assert.Empty(WXFLibApi.Selected);

            // Opens the watermark provider's options dialog without applying a selection, types
            // the mark into textWatermark and clicks OK; the stored WatermarkText value is removed
            // again in the finally block.
            Dialogs.Answer(() => WXFLibApi.ShowConversionOptionWithoutSet(IntPtr.Zero, WZSVC_PROVIDER_WATERMARK, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED),
                Dialogs.Set(Dialogs.Click("OK"), "textWatermark", mark));
            // Transform replaced file with the PDF path, so it is pointed back at the source .docx
            // before the second conversion.
            file = docx;
            Assert.True(Transform(ref file, true));
            Assert.Collection(Pages(file), text => Assert.Contains(mark, text), text => Assert.Contains(mark, text));
        }
        finally
        {
            // The second argument of DeleteValue is false, so the cleanup does not throw if the
            // value was never written.
            Directory.Delete(dir, true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\QuavoTor\QuavoTor Courier"))
                key.DeleteValue("WatermarkText", false);
        }
    }

    [Fact]
    public void AFailedConversionOrThePolicyStopsIt()
    {
        string missing = Path.Combine(Path.GetTempPath(), "missing.docx"), file = missing, message = null;
        // The second dialog, after the progress dialog, is the error message: its text is recorded
        // and it is closed with OK.
        Assert.False(Transform(ref file, true, form => { message = Dialogs.TextOf(form); Dialogs.OK(form); }));
        Assert.Equal(missing, file);
        Assert.Contains("missing.docx", message);
        Assert.Empty(WXFLibApi.Selected);

        using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(@"Software\Policies\QuavoTor\QuavoTor Courier"))
        {
            try
            {
                // True only while the provider reports itself enabled under the current policy
                // values.
                Func<WzSvcProviderIDs, bool> there = id => WXFLibApi.IsSupportProvider(id, WzSvcProviderCaps.WZSVC_CAPS_ENABLE);
                // DisableWatermark alone leaves PDF conversion available and disables only the
                // document watermark.
                policy.SetValue("DisableWatermark", 1, RegistryValueKind.DWord);
                Assert.True(there(WZSVC_SEL_PROVIDER_PDFCONVERT));
                Assert.False(there(WZSVC_SEL_PROVIDER_DOCWATERMARK));
                // DisableConversion, with DisableWatermark gone, turns off the watermark provider
                // as well as conversion.
                policy.SetValue("DisableConversion", 1, RegistryValueKind.DWord);
                policy.DeleteValue("DisableWatermark");
                Assert.False(there(WZSVC_PROVIDER_CONVERSION));
                Assert.False(there(WZSVC_PROVIDER_WATERMARK));

                // Under DisableConversion, the first dialog is a message naming the administrator,
                // and the PDF box comes up unchecked.
                var shown = SendZipDialog(false);
                Assert.Contains("administrator", shown.Item1);
                Assert.False(shown.Item2);
            }
            finally
            {
                policy.DeleteValue("DisableConversion", false);
                policy.DeleteValue("DisableWatermark", false);
            }
        }
    }

    [Fact]
    public void SaveZipDialogStartsWithTheStoredBoxesAndHidesThemByPolicy()
    {
        string doc = Path.GetTempFileName();
        // Opens Save as Zip through the backstage button, clicks Continue, then reads the two
        // boxes as "Visible,Checked,Visible,Checked" and cancels.
        Func<string> boxes = () =>
        {
            string shown = null;
            Dialogs.Answer(SaveAsZipTests.Connect(doc).Click, Dialogs.Click("Continue"), f =>
            {
                shown = Dialogs.Find<CheckBox>(f, "checkBoxConvertPDF").Visible + "," + Dialogs.Find<CheckBox>(f, "checkBoxConvertPDF").Checked
                    + "," + Dialogs.Find<CheckBox>(f, "checkBoxWatermark").Visible + "," + Dialogs.Find<CheckBox>(f, "checkBoxWatermark").Checked;
                Dialogs.Click("Cancel")(f);
            });
            return shown;
        };
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\QuavoTor\QuavoTor Courier"))
        using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(@"Software\Policies\QuavoTor\QuavoTor Courier"))
        {
            try
            {
                // Both stored choices set to 1 give "True,True,True,True"; adding the machine
                // DisableConversion policy hides both boxes and leaves them unchecked.
                key.SetValue("AutoConvertPDF", 1, RegistryValueKind.DWord);
                key.SetValue("AutoWatermark", 1, RegistryValueKind.DWord);
                Assert.Equal("True,True,True,True", boxes());
                policy.SetValue("DisableConversion", 1, RegistryValueKind.DWord);
                Assert.Equal("False,False,False,False", boxes());
            }
            finally
            {
                key.DeleteValue("AutoConvertPDF", false);
                key.DeleteValue("AutoWatermark", false);
                policy.DeleteValue("DisableConversion", false);
                File.Delete(doc);
            }
        }
    }

    [Fact]
    public void CancellingTheWatermarksOptionsUnchecksItsBox()
    {
        // Cancelling the watermark options dialog, which shows "CONFIDENTIAL", keeps the PDF box
        // checked and unchecks only the watermark box.
        var shown = SendZipDialog(true);
        Assert.Contains("CONFIDENTIAL", shown.Item1);
        Assert.True(shown.Item2);
        Assert.False(shown.Item3);
    }

    /// <summary>SendZipDialog with AutoConvertPDF (and AutoWatermark): its first dialog's text, its boxes.</summary>
    private static Tuple<string, bool, bool> SendZipDialog(bool watermark)
    {
        // Set before Show, so the dialog reads and writes the "QuavoTor Courier" registry
        // location.
        QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");
        string name = "Report", password;
        bool pdf = true, mark = true;
        // The first dialog is the watermark options dialog, cancelled, when watermark is true;
        // otherwise it is the message closed with OK. The second must be the save-as-zip dialog,
        // whose boxes are read before Cancel. Both pdf and mark start true, and Answer throws if
        // that second dialog never appears.
        var seen = Dialogs.Answer(() => MiraTia.Office.SendZipDialog.Show(IntPtr.Zero, Path.GetTempPath(), ref name, out password,
            new Settings { AutoConvertPDF = true, AutoWatermark = watermark }),
            watermark ? Dialogs.Click("Cancel") : Dialogs.OK, form =>
            {
                pdf = Dialogs.Find<CheckBox>(form, "checkBoxConvertPDF").Checked;
                mark = Dialogs.Find<CheckBox>(form, "checkBoxWatermark").Checked;
                Dialogs.Click("Cancel")(form);
            });
        return Tuple.Create(seen[0], pdf, mark);
    }
}
