// The host example: plays the part of Word, Excel or PowerPoint for the add-in registered for it.
//   mono OfficeHost.exe word|excel|powerpoint [FILE] [--version N]
//   mono OfficeHost.exe --register | --unregister
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using OfficeStubs;

public static class OfficeHost
{
    private static readonly string[] applications = { "Word", "Excel", "PowerPoint" };

    [STAThread]
    public static int Main(string[] args)
    {
        // The switches count only as the sole argument; "--register FILE" falls through, matches
        // no application and gets the usage text.
        if (args.Length == 1 && (args[0] == "--register" || args[0] == "--unregister"))
        {
            Register(args[0] == "--register");
            return 0;
        }
        // The args.Length test inside the predicate makes an empty command line yield null and so
        // exit 2. The matched entry, not the argument, is kept, so "EXCEL" becomes "Excel" for the
        // registry key and the stub choice below.
        string application = applications.FirstOrDefault(a => args.Length > 0 && a.Equals(args[0], StringComparison.OrdinalIgnoreCase));
        if (application == null)
        {
            Console.Error.WriteLine("usage: OfficeHost.exe word|excel|powerpoint [FILE] [--version N] | --register | --unregister");
            return 2;
        }
        string file = null;
        // Defaults to 15 unless --version is given. HostWindow uses it to choose which ribbon
        // components become buttons.
        int version = 15;
        // Every argument after the application is taken as the file unless it is --version, which
        // consumes the next argument; a later file replaces an earlier one.
        for (int i = 1; i < args.Length; i++)
            if (args[i] == "--version")
                version = int.Parse(args[++i]);
            else
                file = args[i];
        // The add-in must be found before any window exists; without one the host only shows a
        // message and exits 1.
        Type addin = FindAddin(application);
        if (addin == null)
        {
            MessageBox.Show("No add-in is registered for " + application + " (run OfficeHost.exe --register).", application);
            return 1;
        }
        Application.Run(new HostWindow(application, file, version, addin));
        return 0;
    }

    /// <summary>The add-in module named in the application's Addins key, or null when none is registered.</summary>
    public static Type FindAddin(string application)
    {
        // The current user's key is searched before the machine's, so a per-user registration
        // wins, and within a key the first subkey whose name matches a module is returned.
        foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            using (RegistryKey addins = root.OpenSubKey(@"Software\Microsoft\Office\" + application + @"\Addins"))
                if (addins != null)
                    foreach (string progId in addins.GetSubKeyNames())
                    {
                        // The cast result is never null here, because AddinTypes yields only types
                        // defined with ProgIdAttribute. Names compare without case, so a subkey
                        // "my.addin" matches ProgId "My.Addin".
                        Type type = AddinTypes().FirstOrDefault(t => string.Equals(progId,
                            ((ProgIdAttribute)t.GetCustomAttribute(typeof(ProgIdAttribute))).Value, StringComparison.OrdinalIgnoreCase));
                        if (type != null)
                            return type;
                    }
        return null;
    }

    /// <summary>As regasm does: calls the add-in modules' [ComRegisterFunction] or [ComUnregisterFunction] methods.</summary>
    public static void Register(bool register)
    {
        // Each static method of any visibility that carries the chosen attribute is invoked with
        // the module's own Type as its single argument.
        Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
        foreach (Type type in AddinTypes())
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (method.IsDefined(attribute, false))
                    method.Invoke(null, new object[] { type });
    }

    /// <summary>The add-in modules (with a ProgId) in the *.dll beside the host.</summary>
    private static IEnumerable<Type> AddinTypes()
    {
        // Only the host's own directory is scanned, not its subfolders.
        foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
        {
            Type[] types;
            // A file that fails to load or to list its types is skipped whole, so a native DLL
            // beside the host does not stop the search.
            try { types = Assembly.LoadFrom(dll).GetTypes(); }
            catch (Exception) { continue; }
            foreach (Type type in types)
                if (type.IsSubclassOf(typeof(ADXAddinModule)) && type.IsDefined(typeof(ProgIdAttribute), false))
                    yield return type;
        }
    }
}

/// <summary>The application's window: the document's text and the add-in's buttons.</summary>
public class HostWindow : Form
{
    private readonly string application;
    /// <summary>
    /// Holds only buttons made for ribbon controls, because RefreshButtons casts every child's Tag
    /// to ADXRibbonComponent.
    /// </summary>
    private readonly FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 76 };

    public HostWindow(string application, string file, int version, Type addin)
    {
        this.application = application;
        // Anything but Word or Excel becomes PowerPoint; Main passes only the three names in
        // applications.
        if (application == "Word")
            App = new WordApplication(file);
        else if (application == "Excel")
            App = new ExcelApplication(file);
        else
            App = new PowerPointApplication(file);
        // Read by reflection because App is typed object; the cast expects each stub's Document
        // property to be a StubDocument.
        Document = (StubDocument)App.GetType().GetProperty("Document").GetValue(App);
        Size = new Size(640, 420);
        // With a file the text is read-only; otherwise each edit is written back to Document.Text.
        var text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ReadOnly = file != null, Text = Document.Text };
        text.TextChanged += (s, e) => Document.Text = text.Text;
        // Added before the top-docked bar so that docking places the bar first and the text box
        // fills what remains.
        Controls.Add(text);
        Controls.Add(bar);

        Module = (ADXAddinModule)Activator.CreateInstance(addin);
        Module.SetRibbonControlEnabled("FileSendAsAttachment", true);
        Module.Connect(App, version);
        // Version 14 or later shows backstage fast command buttons, earlier versions ribbon
        // buttons; e.g. --version 12 keeps only ADXRibbonButton. Buttons are ordered by image
        // index.
        foreach (ADXRibbonComponent control in Module.GetContainer().Components.OfType<ADXRibbonComponent>()
            .Where(c => version >= 14 ? c is ADXBackstageFastCommandButton : c is ADXRibbonButton).OrderBy(c => c.Image))
        {
            // Tag keeps the control so RefreshButtons can ask it for its enabled state.
            var button = new Button { Text = control.Caption, ImageList = control.ImageList, ImageIndex = control.Image,
                TextImageRelation = TextImageRelation.ImageAboveText, Size = new Size(110, 66), Tag = control };
            // Like Office, the host outlives an add-in's exception: it tells it and goes on.
            button.Click += (s, e) =>
            {
                try { control.Click(); }
                catch (Exception error) { MessageBox.Show(error.ToString(), application); }
                // Runs whether or not the click threw, since a command may rename the document or
                // change what is enabled.
                RefreshButtons();
            };
            bar.Controls.Add(button);
        }
        VisibleChanged += (s, e) =>
        {
            // PowerPoint's Visible takes an MsoTriState; the other stubs get a bool through
            // reflection.
            if (App is PowerPointApplication)
                ((PowerPointApplication)App).Visible = Visible ? Microsoft.Office.Core.MsoTriState.msoTrue : Microsoft.Office.Core.MsoTriState.msoFalse;
            else
                App.GetType().GetProperty("Visible").SetValue(App, Visible);
            RefreshButtons();
        };
        Activated += (s, e) => RefreshButtons();
        // Pairs with Connect, so the add-in is told when its host window goes away.
        FormClosed += (s, e) => Module.Disconnect();
        RefreshButtons();
    }

    public object App { get; private set; }
    public StubDocument Document { get; private set; }
    public ADXAddinModule Module { get; private set; }

    /// <summary>Asks each control whether it is enabled; the title follows the document's name.</summary>
    public void RefreshButtons()
    {
        // For example "Report.docx - Word"; refreshed on each click, activation and visibility
        // change.
        Text = Document.Name + " - " + application;
        foreach (Button button in bar.Controls)
            button.Enabled = ((ADXRibbonComponent)button.Tag).GetEnabled();
    }
}
