/*
 * Adds "save as zip" and "send as zip" commands to the File UI of Excel, Word and PowerPoint, as
 * submenu buttons in the Office menu and as backstage fast command buttons. The constructor sets
 * the UI culture before building the controls. AddinModule_AddinInitialize then creates the
 * OfficeAddin that does the actual work. Every click handler goes through SaveAsZip or SendAsZip,
 * which call that object. Each button's Enabled value depends on whether the host window is
 * visible and on the host's own "FileSendAsAttachment" command. The noCommandBarUpdate flag stops
 * button-state updates while a command is running.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using MiraTia.API;
using AddinExpress.MSO;

namespace MiraTia.Office
{
	[ProgId("QuavoTorOfficeAddin"),
	Guid("943F19B2-32F9-4373-8D4C-DBE62B95F2CF"),
	ComVisible(true)]
	public sealed partial class AddinModule : ADXAddinModule
	{
		/// <summary>
		/// Culture is set on Resource and UILanguage before InitializeComponent, so captions
		/// applied from resources use the installed UI language.
		/// </summary>
		public AddinModule()
		{
			Application.EnableVisualStyles();

			// SetCompatibleTextRenderingDefault throws once any window has been created in the
			// process, which another component in the same host may already have done. The
			// exception is ignored.
			try
			{
				Application.SetCompatibleTextRenderingDefault(false);
			}
			catch
			{
			}

			// Set before Language is read from QuavoTorRegistry.
			QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier");

			var culture = QuavoTorRegistry.Language.InstalledUILanguage;

			Resource.Culture = culture;
			Utils.UILanguage.Culture = culture;

			using (Utils.UILanguage currentLanguage = new Utils.UILanguage())
			{
				// Required for Windows Forms Designer support
				InitializeComponent();
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// This method is required by Add-in Express; do not modify the code
		/// in this method.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.backstageView = new AddinExpress.MSO.ADXBackstageView(this.components);
            this.backstageSendAsZipButton = new AddinExpress.MSO.ADXBackstageFastCommandButton(this.components);
            this.backstageSaveAsZipButton = new AddinExpress.MSO.ADXBackstageFastCommandButton(this.components);
            this.officeMenu = new AddinExpress.MSO.ADXRibbonOfficeMenu(this.components);
            this.ribbonFileSendMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonSendAsZipButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonFileSaveAsMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonSaveAsZipButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            // imageList32
            // 
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "vista_SAVE-AS-ZIP_32x32.png");
            this.imageList32.Images.SetKeyName(1, "vista_ZIP-ATTACHMENT_32x32.png");
            // 
            // backstageView
            // 
            this.backstageView.Controls.Add(this.backstageSendAsZipButton);
            this.backstageView.Controls.Add(this.backstageSaveAsZipButton);
            this.backstageView.Id = "CourierBackstageView";
            this.backstageView.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            // 
            // backstageSendAsZipButton
            // 
            resources.ApplyResources(this.backstageSendAsZipButton, "backstageSendAsZipButton");
            this.backstageSendAsZipButton.Id = "courierSendAsZipBackstageFastCommandButton";
            this.backstageSendAsZipButton.Image = 1;
            this.backstageSendAsZipButton.ImageList = this.imageList32;
            this.backstageSendAsZipButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.backstageSendAsZipButton.InsertAfterIdMso = "FileSaveAs";
            this.backstageSendAsZipButton.IsDefinitive = true;
            this.backstageSendAsZipButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            this.backstageSendAsZipButton.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.backstageSendAsZipButton_OnClick);
            this.backstageSendAsZipButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.courierButton_PropertyChanging);
            // 
            // backstageSaveAsZipButton
            // 
            resources.ApplyResources(this.backstageSaveAsZipButton, "backstageSaveAsZipButton");
            this.backstageSaveAsZipButton.Id = "courierSaveAsZipBackstageFastCommandButton";
            this.backstageSaveAsZipButton.Image = 0;
            this.backstageSaveAsZipButton.ImageList = this.imageList32;
            this.backstageSaveAsZipButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.backstageSaveAsZipButton.InsertAfterIdMso = "FileSaveAs";
            this.backstageSaveAsZipButton.IsDefinitive = true;
            this.backstageSaveAsZipButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            this.backstageSaveAsZipButton.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.backstageSaveAsZipButton_OnClick);
            this.backstageSaveAsZipButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.courierButton_PropertyChanging);
            // 
            // officeMenu
            // 
            this.officeMenu.Controls.Add(this.ribbonFileSendMenu);
            this.officeMenu.Controls.Add(this.ribbonFileSaveAsMenu);
            this.officeMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            // 
            // ribbonFileSendMenu
            // 
            this.ribbonFileSendMenu.Controls.Add(this.ribbonSendAsZipButton);
            this.ribbonFileSendMenu.Id = "adxRibbonMenu_ed5c80a5b2fa457f8957c35e70830edf";
            this.ribbonFileSendMenu.IdMso = "FileSendMenu";
            this.ribbonFileSendMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonFileSendMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            // 
            // ribbonSendAsZipButton
            // 
            resources.ApplyResources(this.ribbonSendAsZipButton, "ribbonSendAsZipButton");
            this.ribbonSendAsZipButton.Id = "courierSendAsZipRibbonButton";
            this.ribbonSendAsZipButton.Image = 1;
            this.ribbonSendAsZipButton.ImageList = this.imageList32;
            this.ribbonSendAsZipButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonSendAsZipButton.InsertAfterIdMso = "FileSendAsAttachment";
            this.ribbonSendAsZipButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            this.ribbonSendAsZipButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ribbonSendAsZipButton_OnClick);
            this.ribbonSendAsZipButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.courierButton_PropertyChanging);
            // 
            // ribbonFileSaveAsMenu
            // 
            this.ribbonFileSaveAsMenu.Controls.Add(this.ribbonSaveAsZipButton);
            this.ribbonFileSaveAsMenu.Id = "adxRibbonMenu_01cca41ab6f64a9fbeacc61d57e198f5";
            this.ribbonFileSaveAsMenu.IdMso = "FileSaveAsMenu";
            this.ribbonFileSaveAsMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonFileSaveAsMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            // 
            // ribbonSaveAsZipButton
            // 
            resources.ApplyResources(this.ribbonSaveAsZipButton, "ribbonSaveAsZipButton");
            this.ribbonSaveAsZipButton.Id = "courierSaveAsZipRibbonButton";
            this.ribbonSaveAsZipButton.Image = 0;
            this.ribbonSaveAsZipButton.ImageList = this.imageList32;
            this.ribbonSaveAsZipButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonSaveAsZipButton.InsertAfterIdMso = "FileSaveAsOtherFormats";
            this.ribbonSaveAsZipButton.Ribbons = ((AddinExpress.MSO.ADXRibbons)((AddinExpress.MSO.ADXRibbons.ofrExcel | AddinExpress.MSO.ADXRibbons.ofrWord | AddinExpress.MSO.ADXRibbons.ofrPowerPoint)));
            this.ribbonSaveAsZipButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ribbonSaveAsZipButton_OnClick);
            this.ribbonSaveAsZipButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.courierButton_PropertyChanging);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.RegisterForAllUsers = true;
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)(((AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord) 
            | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint)));
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);

		}

		#endregion

        /// <summary>
        /// Creates the container on demand so this method never returns null.
        /// </summary>
        public override IContainer GetContainer()
		{
			if (components == null)
				components = new Container();

			return components;
		}

		/// <summary>
		/// Registration and unregistration are handed to Add-in Express.
		/// </summary>
		[ComRegisterFunction()]
		public static void AddinRegister(Type t)
		{
			ADXAddinModule.ADXRegister(t);
		}

		[ComUnregisterFunction()]
		public static void AddinUnregister(Type t)
		{
			ADXAddinModule.ADXUnregister(t);
		}

        public override void UninstallControls()
		{
            base.UninstallControls();
		}

        public static AddinModule CurrentInstance
        {
            get
            {
                // The as-cast gives null when the running module is not an AddinModule, so callers
                // must check the result.
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

		#region Public Properties

        public Microsoft.Office.Interop.Word._Application WordApp
        {
            get
            {
                // The as-cast gives null unless the host is Word, and IsHomeOfficeButtonEnabled
                // uses that null to tell the hosts apart.
                return this.HostApplication as Microsoft.Office.Interop.Word._Application;
            }
        }

        public Microsoft.Office.Interop.Excel._Application ExcelApp {
            get
            {
                return this.HostApplication as Microsoft.Office.Interop.Excel._Application;
            }
        }

        public Microsoft.Office.Interop.PowerPoint._Application PowerPointApp {
            get
            {
                return this.HostApplication as Microsoft.Office.Interop.PowerPoint._Application;
            }
        }

		#endregion

		#region Private Methods
        /// <summary>
        /// Both buttons follow the enabled state of the host's built-in "FileSendAsAttachment"
        /// command and are off while the host is hidden. They are always changed together.
        /// </summary>
        private void UpdateOffice2007CommandBar()
        {
            if (noCommandBarUpdate)
                return;

            bool enable = false;

            if (IsHomeOfficeButtonEnabled())
            {
                enable = this.GetRibbonControlEnabled("FileSendAsAttachment");
            }

            // Only the save button's state is compared because both buttons are always set
            // together. When the host is hidden, enable stays false, so a host that becomes hidden
            // turns both buttons off on the next call.
            if (ribbonSaveAsZipButton.Enabled != enable)
            {
                ribbonSaveAsZipButton.Enabled = enable;
                ribbonSendAsZipButton.Enabled = enable;
            }
        }

        private void UpdateOffice2013CommandBar()
        {
            // noCommandBarUpdate is true only while a command runs, so no button state changes
            // until it returns.
            if (noCommandBarUpdate)
                return;

            bool enable = false;

            if (IsHomeOfficeButtonEnabled())
            {
                enable = this.GetRibbonControlEnabled("FileSendAsAttachment");
            }

            // Unlike the Office-menu version, this writes both values every time without checking
            // whether they changed.
            backstageSaveAsZipButton.Enabled = enable;
            backstageSendAsZipButton.Enabled = enable;
        }

        private void SaveAsZip()
        {
            // Cleared in finally so an exception from the command does not leave updates switched
            // off.
            noCommandBarUpdate = true;

            try
            {
                // addin is created in AddinModule_AddinInitialize and set to null in
                // AddinModule_AddinFinalize, so this call depends on running between those two
                // events.
                addin.SaveAsZip();
            }
            finally
            {
                noCommandBarUpdate = false;
            }
        }

        private void SendAsZip()
        {
            // Works like SaveAsZip: the flag is set before the command runs and cleared in
            // finally, so an exception cannot leave it set.
            noCommandBarUpdate = true;

            try
            {
                addin.SendAsZip();
            }
            finally
            {
                noCommandBarUpdate = false;
            }
        }

		#endregion

        #region Office 2013 Backstage Event Handlers

        private void backstageSaveAsZipButton_OnClick(object sender, IRibbonControl control)
        {
            SaveAsZip();
        }

        private void backstageSendAsZipButton_OnClick(object sender, IRibbonControl control)
        {
            SendAsZip();
        }

        #endregion

        #region Office 2007 2010 Event Handlers

        private void ribbonSaveAsZipButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SaveAsZip();
        }

        private void ribbonSendAsZipButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            SendAsZip();
        }

        #endregion

		#region Event Handlers

		private void AddinModule_AddinInitialize(object sender)
		{
			// The factory is given the host's major version along with the host object, so the
			// OfficeAddin it returns can depend on the Office version.
			addin = OfficeAddinFactory.Create(HostApplication, HostMajorVersion);

			// Chooses which button set gets its initial state: major version 14 or higher updates
			// the backstage buttons, and lower versions update the Office-menu buttons. For
			// example, version 12 takes the else branch and version 15 takes this one.
			if (HostMajorVersion >= 14)
				UpdateOffice2013CommandBar();
			else
				UpdateOffice2007CommandBar();
		}

		private void AddinModule_AddinFinalize(object sender)
		{
			// Drops the reference when the host unloads the add-in, so that SaveAsZip and
			// SendAsZip cannot use an object from an earlier session.
			addin = null;
		}

		private void cmdbarSaveAsZipButton_Click(Object Sender)
		{
			SaveAsZip();
		}

		private void cmdbarSendAsZipButton_Click(Object Sender)
		{
			SendAsZip();
		}

		#endregion

		#region Fields

        private ImageList imageList32;
		private IContainer components;
		/// <summary>
		/// Holds the host-specific worker from AddinInitialize until AddinFinalize, and is null
		/// outside that window.
		/// </summary>
		private OfficeAddin addin;
		private Microsoft.Office.Core.CommandBars commandBars;
        private ADXBackstageView backstageView;
        private ADXBackstageFastCommandButton backstageSendAsZipButton;
        private ADXBackstageFastCommandButton backstageSaveAsZipButton;
        private ADXRibbonOfficeMenu officeMenu;
        private ADXRibbonButton ribbonSaveAsZipButton;
        private ADXRibbonMenu ribbonFileSendMenu;
        private ADXRibbonButton ribbonSendAsZipButton;
        private ADXRibbonMenu ribbonFileSaveAsMenu;        
        /// <summary>
        /// True only while SaveAsZip or SendAsZip is running; both Update methods return early
        /// while it is set.
        /// </summary>
        private bool noCommandBarUpdate;
		#endregion

        /// <summary>
        /// Whenever the Enabled value of a button is requested, it is computed live from the host,
        /// so the stored Enabled value is overridden.
        /// </summary>
        private void courierButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            // Only requests for Enabled are replaced here, and all other properties keep their
            // stored values. The rule matches the Update methods: the button is enabled only when
            // the host is visible and "FileSendAsAttachment" is enabled.
            if (e.PropertyType == ADXRibbonControlPropertyType.ribpEnabled)
            {
                if (IsHomeOfficeButtonEnabled())
                {
                    e.Value = this.GetRibbonControlEnabled("FileSendAsAttachment");
                }
                else
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// At most one of the three host properties is non-null. A hidden host disables the
        /// commands.
        /// </summary>
        private bool IsHomeOfficeButtonEnabled()
        {
            // Checks Excel, then Word, then PowerPoint, and reads Visible from the first host that
            // is not null.
            if (this.ExcelApp != null)
            {
                return this.ExcelApp.Visible;
            }

            if (this.WordApp != null)
            {
                return this.WordApp.Visible;
            }

            if (this.PowerPointApp != null)
            {
                // PowerPoint reports Visible as a tri-state, so only msoTrue counts as visible.
                return this.PowerPointApp.Visible == Microsoft.Office.Core.MsoTriState.msoTrue;
            }

            // When none of the three host types matches, the function returns false, which keeps
            // the commands disabled.
            return false;
        }

        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
        {
            // For major version 15 both backstage buttons go after "TabSave" instead of
            // "FileSaveAs". The change is made here because it has to be in place before the
            // ribbon is created.
            if (HostMajorVersion == 15)
            {
                backstageSendAsZipButton.InsertAfterIdMso = "TabSave";
                backstageSaveAsZipButton.InsertAfterIdMso = "TabSave";
            }
        }
    }
}
