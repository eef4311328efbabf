// Stand-in for Add-in Express (namespace AddinExpress.MSO): only the members the add-in module
// uses, plus what a host needs to connect a module, click its controls and ask their state.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    [Flags]
    public enum ADXRibbons { ofrExcel = 1, ofrWord = 2, ofrPowerPoint = 4 }

    [Flags]
    public enum ADXOfficeHostApp { ohaExcel = 1, ohaWord = 2, ohaPowerPoint = 4 }

    public enum ADXRibbonControlPropertyType { ribpEnabled }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value)
        {
            PropertyType = propertyType;
            Value = value;
        }

        public ADXRibbonControlPropertyType PropertyType { get; private set; }
        public object Value { get; set; }
    }

    public delegate void ADXEvents_EventHandler(object sender);
    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);
    public delegate void ADXRibbonOnClick_EventHandler(object sender, IRibbonControl control);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    /// <summary>What the ribbon and backstage controls share.</summary>
    public abstract class ADXRibbonComponent : Component, IRibbonControl
    {
        protected ADXRibbonComponent(IContainer container)
        {
            if (container != null)
                container.Add(this);
            Enabled = true;
            Image = -1;
            Controls = new List<ADXRibbonComponent>();
        }

        public string Id { get; set; }
        public string IdMso { get; set; }
        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public string InsertAfterIdMso { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public List<ADXRibbonComponent> Controls { get; private set; }

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        /// <summary>Asked by the host: the stored Enabled, as the PropertyChanging handlers answer it.</summary>
        public bool GetEnabled()
        {
            var e = new ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType.ribpEnabled, Enabled);
            if (PropertyChanging != null)
                PropertyChanging(this, e);
            return (bool)e.Value;
        }

        /// <summary>Done by the host when the user clicks the control.</summary>
        public virtual void Click()
        {
        }
    }

    public class ADXBackstageView : ADXRibbonComponent
    {
        public ADXBackstageView(IContainer container) : base(container) { }
    }

    public class ADXRibbonOfficeMenu : ADXRibbonComponent
    {
        public ADXRibbonOfficeMenu(IContainer container) : base(container) { }
    }

    public class ADXRibbonMenu : ADXRibbonComponent
    {
        public ADXRibbonMenu(IContainer container) : base(container) { }
    }

    public class ADXBackstageFastCommandButton : ADXRibbonComponent
    {
        public ADXBackstageFastCommandButton(IContainer container) : base(container) { }

        public bool IsDefinitive { get; set; }

        public event ADXRibbonOnClick_EventHandler OnClick;

        public override void Click()
        {
            if (OnClick != null)
                OnClick(this, this);
        }
    }

    public class ADXRibbonButton : ADXRibbonComponent
    {
        public ADXRibbonButton(IContainer container) : base(container) { }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public override void Click()
        {
            if (OnClick != null)
                OnClick(this, this, false);
        }
    }

    public class ADXAddinModule : Component
    {
        private static readonly string[] appNames = { "Excel", "Word", "PowerPoint" };
        private readonly Dictionary<string, bool> hostCommands = new Dictionary<string, bool>();

        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }
        public int HostMajorVersion { get; private set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        /// <summary>The state of one of the host's built-in commands, as the host set it.</summary>
        public bool GetRibbonControlEnabled(string idMso)
        {
            bool enabled;
            return hostCommands.TryGetValue(idMso, out enabled) && enabled;
        }

        /// <summary>Done by the host when one of its built-in commands changes state.</summary>
        public void SetRibbonControlEnabled(string idMso, bool enabled)
        {
            hostCommands[idMso] = enabled;
        }

        /// <summary>Done by the host when it loads the module.</summary>
        public void Connect(object hostApplication, int hostMajorVersion)
        {
            HostApplication = hostApplication;
            HostMajorVersion = hostMajorVersion;
            CurrentInstance = this;
            if (OnRibbonBeforeCreate != null)
                OnRibbonBeforeCreate(this, hostApplication.GetType().Name);
            if (AddinInitialize != null)
                AddinInitialize(this);
        }

        /// <summary>Done by the host when it unloads the module.</summary>
        public void Disconnect()
        {
            if (AddinFinalize != null)
                AddinFinalize(this);
            UninstallControls();
            if (CurrentInstance == this)
                CurrentInstance = null;
            HostApplication = null;
        }

        /// <summary>The Office key of the add-in's applications: Software\Microsoft\Office\&lt;app&gt;\Addins\&lt;ProgId&gt;.</summary>
        public static string AddinKey(string application, string progId)
        {
            return @"Software\Microsoft\Office\" + application + @"\Addins\" + progId;
        }

        public static void ADXRegister(Type t)
        {
            using (var module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                RegistryKey root = module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
                for (int i = 0; i < appNames.Length; i++)
                {
                    if (((int)module.SupportedApps & (1 << i)) == 0)
                        continue;
                    using (RegistryKey key = root.CreateSubKey(AddinKey(appNames[i], ProgId(t))))
                    {
                        key.SetValue("FriendlyName", ProgId(t));
                        key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    }
                }
            }
        }

        public static void ADXUnregister(Type t)
        {
            foreach (string app in appNames)
            {
                Registry.LocalMachine.DeleteSubKeyTree(AddinKey(app, ProgId(t)), false);
                Registry.CurrentUser.DeleteSubKeyTree(AddinKey(app, ProgId(t)), false);
            }
        }

        private static string ProgId(Type t)
        {
            var attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return attribute != null ? attribute.Value : t.FullName;
        }
    }
}
