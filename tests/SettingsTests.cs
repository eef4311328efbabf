/*
 * Checks that the language and options come from a per-user registry key. Also checks that a
 * temporary directory vanishes with its contents after disposal, in both modes, and that
 * UILanguage puts the thread's UI culture back. The registry test writes values, then constructs
 * and disposes an add-in module on the UI thread before checking both cultures and loading
 * Settings. Its finally block deletes the values and builds a module again so later tests run
 * without them.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using MiraTia.API;
using MiraTia.Office;
using MiraTia.Utils;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Per-user key under HKEY_CURRENT_USER that the first test writes its values to.
    /// </summary>
    private const string Key = @"Software\QuavoTor\QuavoTor Courier";

    [Fact]
    public void LanguageAndSettingsComeFromTheProductKey()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
        {
            key.SetValue("Language", "de-DE");
            // A DWORD of 1 is expected to load as AutoWatermark true.
            key.SetValue("AutoWatermark", 1, RegistryValueKind.DWord);
            key.SetValue("CompressionMethod", (int)Compression.WZ_METHOD_ZIPX, RegistryValueKind.DWord);
            key.SetValue("AltExtension", ".qtz");
            try
            {
                Dialogs.OnUI(() => new AddinModule().Dispose());
                Assert.Equal("de-DE", Resource.Culture.Name);
                Assert.Equal("de-DE", UILanguage.Culture.Name);

                Settings settings = Settings.LoadFromRegistry();
                Assert.True(settings.AutoWatermark);
                Assert.Equal(Compression.WZ_METHOD_ZIPX, settings.CompressionMethod);
                Assert.Equal(".qtz", settings.AltExtension);
                // Values not written fall back to their defaults: no auto-encrypt, AES-256 and no
                // ZipTemp.
                Assert.False(settings.AutoEncrypt);
                Assert.Equal(Encryption.EncryptAES256, settings.EncryptionMethod);
                Assert.Null(settings.ZipTemp);
            }
            finally
            {
                // Passing false makes DeleteValue skip values that are already gone instead of
                // throwing.
                foreach (string name in new[] { "Language", "AutoWatermark", "CompressionMethod", "AltExtension" })
                    key.DeleteValue(name, false);
                // Constructing a module again after the values are removed lets the language be
                // read without them.
                Dialogs.OnUI(() => new AddinModule().Dispose());
            }
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TempDirectoryIsGoneAfterDispose(bool secure)
    {
        string folder;
        QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");
        using (var tmp = new TempDirectory(secure))
        {
            folder = tmp.Folder;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // A nested, non-empty folder checks that removal reaches the contents, not just an
            // empty directory.
            File.WriteAllText(Path.Combine(folder, "sub", "copy.docx"), "secret");
        }
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void UILanguagePutsTheCultureBack()
    {
        // Both the thread culture and the static setting are captured, so the test can compare one
        // and restore the other.
        CultureInfo before = Thread.CurrentThread.CurrentUICulture;
        CultureInfo saved = UILanguage.Culture;
        UILanguage.Culture = new CultureInfo("fr-FR");
        try
        {
            // While the instance lives, the thread uses the configured culture; after Dispose it
            // must equal the culture captured before.
            using (new UILanguage())
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal(before, Thread.CurrentThread.CurrentUICulture);
        }
        finally
        {
            UILanguage.Culture = saved;
        }
    }
}
