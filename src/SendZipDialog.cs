/*
 * Modal dialog for choosing an archive's name and options. The name is either a default built from
 * the given filename or a name the user types. The options are the Zip or Zipx method, encryption,
 * PDF conversion and watermarking. Show checks its arguments, runs the dialog with a native owner
 * window, and on OK returns the final file name and any password. The OK handler validates the
 * name, writes the choices back into the shared Settings object and asks for a password when
 * encryption is on. Any failure keeps the dialog open by resetting DialogResult, and
 * provider-support checks hide or veto the conversion options.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

using MiraTia.Utils;
using MiraTia.API;

namespace MiraTia.Office
{
    internal class SendZipDialog : DialogForm
    {
        private string folder;
        /// <summary>
        /// Holds the base name passed in. After a successful OK it holds the final archive name
        /// with its extension.
        /// </summary>
        private string filename;
        /// <summary>
        /// Set only by the password prompt when encryption is chosen, and null otherwise.
        /// </summary>
        private string password;
        /// <summary>
        /// Shared with the caller; OK writes the user's choices back into it, even though the
        /// caller still holds the reference.
        /// </summary>
        private Settings settings;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupFileName;
        private System.Windows.Forms.RadioButton radioDefaultName;
        private System.Windows.Forms.RadioButton radioUserName;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.GroupBox groupCompression;
        private System.Windows.Forms.RadioButton radioZipMethod;
        private System.Windows.Forms.RadioButton radioZipxMethod;
        private System.Windows.Forms.CheckBox checkEncrypt;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxConvertPDF;
        private System.Windows.Forms.GroupBox groupBoxConversions;
        private System.Windows.Forms.CheckBox checkBoxWatermark;

        private SendZipDialog(string folder, string filename, Settings settings)
        {
            this.folder = folder;
            this.filename = filename;
            this.settings = settings;
            using (new UILanguage())
            {
                InitializeComponent();
            }

            // When encryption is off by policy, the encrypt box is hidden and PDF conversion moves
            // into its place. Watermark takes the old PDF vertical position but keeps its own
            // horizontal one.
            if (settings.NoEncryption)
            {
                checkEncrypt.Visible = false;
                Point point = this.checkBoxConvertPDF.Location;
                this.checkBoxConvertPDF.Location = this.checkEncrypt.Location;
                point.X = this.checkBoxWatermark.Location.X;
                this.checkBoxWatermark.Location = point;
            }
            else if (settings.AlwaysEncrypt)
            {
                // The box stays visible but locked, and its checked state still comes from
                // AutoEncrypt below.
                checkEncrypt.Enabled = false;
            }

            // Hide PDF Conversion and Watermarking checkboxes if the Conversion plugin is not available
            if (!WXFLibApi.IsSupportProvider(WzSvcProviderIDs.WZSVC_PROVIDER_CONVERSION, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED))
            {
                // No PDF conversion or Watermarking if the Conversion plugin is not available or not supported
                this.checkBoxConvertPDF.Enabled = false;
                this.checkBoxConvertPDF.Visible = false;
                this.checkBoxWatermark.Enabled = false;
                this.checkBoxWatermark.Visible = false;
            }
            else if (!WXFLibApi.IsSupportProvider(WzSvcProviderIDs.WZSVC_PROVIDER_WATERMARK, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED))
            {
                // No Watermarking if the Watermark provider is not available or not supported
                this.checkBoxWatermark.Enabled = false;
                this.checkBoxWatermark.Visible = false;
            }

            if (settings.NoEncryption && !WXFLibApi.IsSupportProvider(WzSvcProviderIDs.WZSVC_PROVIDER_CONVERSION, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED))
            {
                // Hide the 'Conversions' group box if it would not display any checkboxes
                this.groupBoxConversions.Visible = false;
            }

            // This runs after InitializeComponent so the radio button already has its resource
            // text and size.
            LimitDefaultName();
            // If the stored method matches neither value, neither compression radio starts
            // checked.
            radioZipMethod.Checked = (settings.CompressionMethod == Compression.WZ_METHOD_ZIP);
            radioZipxMethod.Checked = (settings.CompressionMethod == Compression.WZ_METHOD_ZIPX);
            checkEncrypt.Checked = settings.AutoEncrypt;
            // Setting this to true raises the PDF checkbox handler, so the provider check and its
            // option prompt can run while the dialog is being built. That is why Checked is read
            // again below.
            this.checkBoxConvertPDF.Checked = settings.AutoConvertPDF;

            // Make sure watermarking checkbox is enabled and in the correct state
            if (this.checkBoxConvertPDF.Checked)
            {
                this.checkBoxWatermark.Enabled = true;
                this.checkBoxWatermark.Checked = settings.AutoWatermark;
            }
            else
            {
                this.checkBoxWatermark.Enabled = false;
            }

            // Keeps the text box's right edge fixed while its left edge moves just past the radio
            // button and both margins. For example, right 300, radio right 120 and margins of 3
            // and 3 give left 126 and width 174.
            int unitsWide = textUserName.Right;
            textUserName.Left = radioUserName.Right + radioUserName.Margin.Right + textUserName.Margin.Left;
            textUserName.Width = unitsWide - textUserName.Left;
        }

        /// <summary>
        /// Throws ArgumentNullException if folder, filename or settings is null. filename is
        /// replaced only on OK, while password is assigned on every path.
        /// </summary>
        public static bool Show(IntPtr windowHandle, string folder, ref string filename, out string password, Settings settings)
        {
            if (folder == null || filename == null || settings == null)
                throw new ArgumentNullException();
            using (SendZipDialog dialog = new SendZipDialog(folder, filename, settings))
            {
                // The raw handle is wrapped so the host's native window can act as the modal
                // owner.
                if (dialog.ShowDialog(new Win32Window(windowHandle)) == DialogResult.OK)
                {
                    filename = dialog.filename;
                    password = dialog.password;
                    return true;
                }
                else
                {
                    password = null;
                    return false;
                }
            }
        }

        private void LimitDefaultName()
        {
            // Appends the quoted filename to the resource label, then cuts characters from the
            // middle and inserts ... until the preferred width fits the client width. For a
            // 40-character text, the first pass keeps characters 0-18 and 21 onward, dropping 2,
            // and each later pass drops 2 more.
            String text = radioDefaultName.Text + '"' + filename + '"';
            radioDefaultName.Text = text;
            Size cs = radioDefaultName.ClientSize;
            int unitsWide = cs.Width;
            int i = 1;
            while (radioDefaultName.PreferredSize.Width > unitsWide)
            {
                radioDefaultName.Text = text.Substring(0, (text.Length / 2) - i) + "..." + text.Substring((text.Length / 2) + i);
                i++;
            }
        }

        private bool IsKnownExt(string ext)
        {
            // An extension counts as known when HKEY_CLASSES_ROOT has a subkey for it, such as
            // .docx.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(ext))
            {
                return key != null;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Validate the new filename
            string altExtension = settings.AltExtension;
            // A configured alternative extension overrides the .zip or .zipx choice from the radio
            // buttons.
            if (altExtension == null)
                altExtension = radioZipMethod.Checked ? ".zip" : ".zipx";
            string name;
            if (radioDefaultName.Checked)
            {
                // The default name skips validation and only gets the extension appended.
                name = filename + altExtension;
            }
            else
            {
                name = textUserName.Text;
                // This first check rejects any path in the typed text. The second check then tests
                // the full target path with the final extension.
                ValidateFileResult r = Misc.ValidateFilespec(name, ValidateFileFlag.VFN_NOPATH);
                if (r == ValidateFileResult.VFN_OK)
                {
                    string ext = Path.GetExtension(name);
                    if (ext.Length > 0)
                    {
                        // Only a zip-style or registered extension is stripped, so an unknown one
                        // stays in the name. With .zip, report.docx becomes report.zip, while
                        // report.v2 becomes report.v2.zip if .v2 is not registered.
                        if (ext == ".zip" || ext == ".zipx" || ext == altExtension || IsKnownExt(ext))
                        name = Path.GetFileNameWithoutExtension(name);
                    }
                    name = name + altExtension;
                    r = Misc.ValidateFilespec(Path.Combine(folder, name), ValidateFileFlag.VFN_NONE);
                }
                if (r != ValidateFileResult.VFN_OK)
                {
                    switch (r)
                    {
                        case ValidateFileResult.VFN_EMPTY:
                            MessageBox.Show(Resource.VFN_EMPTY, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        case ValidateFileResult.VFN_LONG:
                            MessageBox.Show(Resource.VFN_LONG, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        case ValidateFileResult.VFN_HAS_PATH:
                            MessageBox.Show(Resource.VFN_HAS_PATH, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        default:
                            MessageBox.Show(Resource.VFN_INVALID, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                    }
                    textUserName.Select();
                    textUserName.SelectAll();
                    // Resetting DialogResult cancels the close that buttonOK's OK result would
                    // cause, so the user can correct the name.
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }

            // Accept the new settings
            settings.AutoConvertPDF = this.checkBoxConvertPDF.Checked;
            // These options are saved before the password prompt, so they stay in settings even if
            // that prompt is cancelled and the dialog remains open.
            settings.AutoWatermark = this.checkBoxWatermark.Checked;
            settings.AutoEncrypt = checkEncrypt.Checked;
            if (checkEncrypt.Checked)
            {
                Encryption encryption = settings.EncryptionMethod;
                // The prompt may change the encryption method, which is stored only when the
                // prompt succeeds.
                if (!Misc.PasswordDlg(this.Handle, ref encryption, out password))
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
                settings.EncryptionMethod = encryption;
            }
            settings.CompressionMethod = (radioZipMethod.Checked ? Compression.WZ_METHOD_ZIP : Compression.WZ_METHOD_ZIPX);

            // The field is overwritten last, after every check has passed, so Show returns the
            // full name with its extension.
            filename = name;
        }

        private void radioUserName_CheckedChanged(object sender, EventArgs e)
        {
            // The text box joins the tab order only while its radio button is selected.
            textUserName.TabStop = radioUserName.Checked;
        }

        private void textUserName_Enter(object sender, EventArgs e)
        {
            // Entering the text box by click or tab selects the typed-name option.
            radioUserName.Checked = true;
        }

        private void textUserName_Leave(object sender, EventArgs e)
        {
            // A typed name ending in .zip or .zipx switches the compression radio to match. Focus
            // moves with it if it was on the other radio.
            string name = textUserName.Text.ToLower();
            if (name.EndsWith(".zip"))
            {
                if (ActiveControl == radioZipxMethod)
                    ActiveControl = radioZipMethod;
                radioZipMethod.Checked = true;
            }
            else if (name.EndsWith(".zipx"))
            {
                if (ActiveControl == radioZipMethod)
                    ActiveControl = radioZipxMethod;
                radioZipxMethod.Checked = true;
            }
        }

        private void radioZipMethod_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps a typed .zipx name in step with the Zip choice. Length-4 removes zipx but
            // keeps the dot, so a.zipx becomes a.zip.
            if (radioZipMethod.Checked && radioUserName.Checked)
            {
                String name = textUserName.Text;
                if (name.ToLower().EndsWith(".zipx"))
                {
                    textUserName.Text = name.Substring(0, name.Length-4) + "zip";
                }
            }
        }

        private void radioZipxMethod_CheckedChanged(object sender, EventArgs e)
        {
            if (radioZipxMethod.Checked && radioUserName.Checked)
            {
                String name = textUserName.Text;
                if (name.ToLower().EndsWith(".zip"))
                {
                    // Length-3 removes zip but keeps the dot, so a.zip becomes a.zipx.
                    textUserName.Text = name.Substring(0, name.Length - 3) + "zipx";
                }
            }
        }

        private void checkBoxConvertPDF_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxConvertPDF.Checked)
            {
                // The status check may uncheck the box, which re-enters this handler with Checked
                // false before the code below runs.
                CheckConversionStatus(this.checkBoxConvertPDF, WzSvcProviderIDs.WZSVC_PROVIDER_CONVERSION);
            }

            // Enable or disable the watermark checkbox when the PDF Converion checkbox is changed
            if (this.checkBoxConvertPDF.Checked)
            {
                this.checkBoxWatermark.Enabled = true;
            }
            else
            {
                this.checkBoxWatermark.Enabled = false;
                // Watermarking cannot stay on without PDF conversion, so it is cleared as well as
                // disabled.
                this.checkBoxWatermark.Checked = false;
            }
        }

        private void checkBoxWatermark_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxWatermark.Checked)
            {
                CheckConversionStatus(this.checkBoxWatermark, WzSvcProviderIDs.WZSVC_PROVIDER_WATERMARK);
            }
        }

        private void CheckConversionStatus(CheckBox checkbox, WzSvcProviderIDs spid)
        {
            // Make sure the checkbox is 'allowed' to be enabled
            if (!WXFLibApi.IsSupportProvider(spid, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED))
            {
                // An unsupported provider shows the policy message and reverts the box. A
                // supported one shows the provider's options, and a false result from that also
                // reverts the box.
                AdminPolicyMessage.ShowDisableConversionDialog(this, Resource.APP_TITLE, Resource.Courier);
                checkbox.Checked = false;
            }
            else if (!WXFLibApi.ShowConversionOptionWithoutSet(this.Handle, spid, WzSvcProviderCaps.WZSVC_PROVIDER_CAP_SUPPORTED))
            {
                checkbox.Checked = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Most text, sizes and positions come from the form's resources through ApplyResources.
        /// Only buttonOK's Click and the radio, text and checkbox change handlers are wired here,
        /// and checkEncrypt has no handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendZipDialog));
            this.groupFileName = new System.Windows.Forms.GroupBox();
            this.radioDefaultName = new System.Windows.Forms.RadioButton();
            this.radioUserName = new System.Windows.Forms.RadioButton();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.groupCompression = new System.Windows.Forms.GroupBox();
            this.radioZipMethod = new System.Windows.Forms.RadioButton();
            this.radioZipxMethod = new System.Windows.Forms.RadioButton();
            this.checkEncrypt = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxConvertPDF = new System.Windows.Forms.CheckBox();
            this.groupBoxConversions = new System.Windows.Forms.GroupBox();
            this.checkBoxWatermark = new System.Windows.Forms.CheckBox();
            this.groupFileName.SuspendLayout();
            this.groupCompression.SuspendLayout();
            this.groupBoxConversions.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupFileName
            // 
            this.groupFileName.Controls.Add(this.radioDefaultName);
            this.groupFileName.Controls.Add(this.radioUserName);
            this.groupFileName.Controls.Add(this.textUserName);
            resources.ApplyResources(this.groupFileName, "groupFileName");
            this.groupFileName.Name = "groupFileName";
            this.groupFileName.TabStop = false;
            // 
            // radioDefaultName
            // 
            this.radioDefaultName.Checked = true;
            resources.ApplyResources(this.radioDefaultName, "radioDefaultName");
            this.radioDefaultName.Name = "radioDefaultName";
            this.radioDefaultName.TabStop = true;
            this.radioDefaultName.UseVisualStyleBackColor = true;
            // 
            // radioUserName
            // 
            resources.ApplyResources(this.radioUserName, "radioUserName");
            this.radioUserName.Name = "radioUserName";
            this.radioUserName.UseVisualStyleBackColor = true;
            this.radioUserName.CheckedChanged += new System.EventHandler(this.radioUserName_CheckedChanged);
            // 
            // textUserName
            // 
            resources.ApplyResources(this.textUserName, "textUserName");
            this.textUserName.Name = "textUserName";
            this.textUserName.TabStop = false;
            this.textUserName.Enter += new System.EventHandler(this.textUserName_Enter);
            this.textUserName.Leave += new System.EventHandler(this.textUserName_Leave);
            // 
            // groupCompression
            // 
            this.groupCompression.Controls.Add(this.radioZipMethod);
            this.groupCompression.Controls.Add(this.radioZipxMethod);
            resources.ApplyResources(this.groupCompression, "groupCompression");
            this.groupCompression.Name = "groupCompression";
            this.groupCompression.TabStop = false;
            // 
            // radioZipMethod
            // 
            resources.ApplyResources(this.radioZipMethod, "radioZipMethod");
            this.radioZipMethod.Name = "radioZipMethod";
            this.radioZipMethod.UseVisualStyleBackColor = true;
            this.radioZipMethod.CheckedChanged += new System.EventHandler(this.radioZipMethod_CheckedChanged);
            // 
            // radioZipxMethod
            // 
            resources.ApplyResources(this.radioZipxMethod, "radioZipxMethod");
            this.radioZipxMethod.Name = "radioZipxMethod";
            this.radioZipxMethod.UseVisualStyleBackColor = true;
            this.radioZipxMethod.CheckedChanged += new System.EventHandler(this.radioZipxMethod_CheckedChanged);
            // 
            // checkEncrypt
            // 
            resources.ApplyResources(this.checkEncrypt, "checkEncrypt");
            this.checkEncrypt.Name = "checkEncrypt";
            this.checkEncrypt.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // checkBoxConvertPDF
            // 
            resources.ApplyResources(this.checkBoxConvertPDF, "checkBoxConvertPDF");
            this.checkBoxConvertPDF.Name = "checkBoxConvertPDF";
            this.checkBoxConvertPDF.UseVisualStyleBackColor = true;
            this.checkBoxConvertPDF.CheckedChanged += new System.EventHandler(this.checkBoxConvertPDF_CheckedChanged);
            // 
            // groupBoxConversions
            // 
            this.groupBoxConversions.Controls.Add(this.checkBoxWatermark);
            this.groupBoxConversions.Controls.Add(this.checkEncrypt);
            this.groupBoxConversions.Controls.Add(this.checkBoxConvertPDF);
            resources.ApplyResources(this.groupBoxConversions, "groupBoxConversions");
            this.groupBoxConversions.Name = "groupBoxConversions";
            this.groupBoxConversions.TabStop = false;
            // 
            // checkBoxWatermark
            // 
            resources.ApplyResources(this.checkBoxWatermark, "checkBoxWatermark");
            this.checkBoxWatermark.Name = "checkBoxWatermark";
            this.checkBoxWatermark.UseVisualStyleBackColor = true;
            this.checkBoxWatermark.CheckedChanged += new System.EventHandler(this.checkBoxWatermark_CheckedChanged);
            // 
            // SendZipDialog
            // 
            this.Controls.Add(this.groupFileName);
            this.Controls.Add(this.groupCompression);
            this.Controls.Add(this.groupBoxConversions);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.buttonOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendZipDialog";
            this.groupFileName.ResumeLayout(false);
            this.groupFileName.PerformLayout();
            this.groupCompression.ResumeLayout(false);
            this.groupCompression.PerformLayout();
            this.groupBoxConversions.ResumeLayout(false);
            this.groupBoxConversions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
