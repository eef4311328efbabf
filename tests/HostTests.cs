using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using MiraTia.Office;
using Xunit;

public class HostTests
{
    /// <summary>
    /// Each row gives the host, its Office version, the add-in class the module must pick, and the
    /// idMso that every backstage button is inserted after.
    /// </summary>
    [Theory]
    [InlineData("Word", 15, "WordAddin", "TabSave")]
    [InlineData("Excel", 14, "ExcelAddin", "FileSaveAs")]
    [InlineData("PowerPoint", 12, "PowerPointAddin", "FileSaveAs")]
    public void LoadsIntoEachHostAndRunsItsCommand(string app, int version, string addin, string after)
    {
        var host = Dialogs.OnUI(() => new HostWindow(app, null, version, typeof(AddinModule)));
        try
        {
            var module = host.Module;
            Assert.Equal(addin, typeof(AddinModule).GetField("addin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module).GetType().Name);
            Assert.All(module.GetContainer().Components.OfType<ADXBackstageFastCommandButton>(), b => Assert.Equal(after, b.InsertAfterIdMso));
            var save = Dialogs.OnUI(() => { host.Show(); return Dialogs.Controls(host).OfType<Button>().First(b => b.Text == "Save as Zip"); });
            // The first dialog opened by Save as Zip is cancelled, and its text must mention
            // "evaluation".
            Assert.Contains("evaluation", Dialogs.Answer(save.PerformClick, Dialogs.Click("Cancel"))[0]);
        }
        finally
        {
            Dialogs.OnUI(host.Close);
        }
        // Closing the host window must also clear the module's current instance, or later tests
        // would find a stale module.
        Assert.Null(ADXAddinModule.CurrentInstance);
    }

    [Fact]
    public void RegistersUnregistersAndRefusesUnregistered()
    {
        // Remembers whether the add-in was registered, so the finally block restores that state.
        bool was = OfficeHost.FindAddin("Word") != null;
        try
        {
            Dialogs.OnUI(() => OfficeHost.Register(true));
            foreach (string app in new[] { "Word", "Excel", "PowerPoint" })
            {
                using (var key = Registry.LocalMachine.OpenSubKey(ADXAddinModule.AddinKey(app, "QuavoTorOfficeAddin")))
                    Assert.Equal(3, key.GetValue("LoadBehavior"));
                Assert.Equal(typeof(AddinModule), OfficeHost.FindAddin(app));
            }
            Dialogs.OnUI(() => OfficeHost.Register(false));
            Assert.Null(Registry.LocalMachine.OpenSubKey(ADXAddinModule.AddinKey("Excel", "QuavoTorOfficeAddin")));
            Assert.Null(OfficeHost.FindAddin("PowerPoint"));
        }
        finally
        {
            Dialogs.OnUI(() => OfficeHost.Register(was));
        }
    }

    [Fact]
    public void ButtonsEnabledOnlyWhileVisibleAndSendAsAttachmentEnabled()
    {
        Dialogs.OnUI(() =>
        {
            foreach (int version in new[] { 15, 12 })
                using (var host = new HostWindow("Excel", null, version, typeof(AddinModule)))
                {
                    // The distinct Enabled states across all buttons, so { false } means every
                    // button is disabled and { true } that all are enabled.
                    Func<bool[]> enabled = () => Dialogs.Controls(host).OfType<Button>().Select(b => b.Enabled).Distinct().ToArray();
                    Assert.Equal(new[] { false }, enabled());
                    host.Show();
                    Assert.Equal(new[] { true }, enabled());
                    // Disabling FileSendAsAttachment disables the buttons once RefreshButtons
                    // runs; it is enabled again before Hide, so only Hide can account for the last
                    // false.
                    host.Module.SetRibbonControlEnabled("FileSendAsAttachment", false);
                    host.RefreshButtons();
                    Assert.Equal(new[] { false }, enabled());
                    host.Module.SetRibbonControlEnabled("FileSendAsAttachment", true);
                    host.Hide();
                    Assert.Equal(new[] { false }, enabled());
                    host.Close();
                }
        });
    }

    [Fact]
    public void PowerPointDefaultFormatFromRegistry()
    {
        const string key = @"Software\Microsoft\Office\15.0\PowerPoint\Options";
        try
        {
            using (var options = Registry.CurrentUser.CreateSubKey(key))
                options.SetValue("DefaultFormat", 0, RegistryValueKind.DWord);
            MiraTia.API.QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");
            var app = new OfficeStubs.PowerPointApplication(null);
            using (var doc = new PowerPointDocument(new PowerPointAddin(app, 15), app, app.ActivePresentation))
            {
                string folder, name, extension;
                Assert.EndsWith("Presentation1.ppt", doc.GetDefaultFullName(out folder, out name, out extension));
            }
        }
        finally
        {
            using (var options = Registry.CurrentUser.OpenSubKey(key, true))
                options.DeleteValue("DefaultFormat");
        }
    }
}
