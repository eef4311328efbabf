/*
 * Collects an archive's folder, file name, ZIP or ZIPX method, encryption and PDF and watermark
 * options, and writes them back through Show's ref and out parameters only on a successful OK. The
 * constructor seeds the controls from its arguments, the stored AltExtension and Misc's encryption
 * switches. The radio handler keeps the name's extension in step with the method. buttonOK_Click
 * checks the bare name and then the full path, asks for a password when Encrypt is checked, and
 * rebuilds the flags from the check boxes before closing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MiraTia.Office;
using MiraTia.Utils;

namespace MiraTia.API
{
	/// <summary>
	/// The two Hide bits are inputs that survive OK unchanged; the other three bits are rebuilt
	/// from the check boxes.
	/// </summary>
	[Flags]
	public enum ConversionFlag
	{
		HidePDFCheckbox = 1,
		HideWatermarkCheckbox = 2,
		ConvertPDF = 4,
		CreateWatermark = 8,
		NotifyOnEncrypt = 16
	}

	/// <summary>
	/// Asks where and how to save the archive: folder, name, ZIP or ZIPX, encryption and conversion.
	/// Nothing is handed back unless OK gets past the name check and the password prompt.
	/// </summary>
	public class SaveZipDialog : DialogForm
	{
		/// <summary>
		/// Null when the settings hold no AltExtension, so Extension falls back to the method's
		/// own.
		/// </summary>
		private readonly string altExtension;
		/// <summary>
		/// Set only by a successful OK, and always ends with the archive's extension.
		/// </summary>
		private string fileName;
		private string password;
		private Encryption encryption;
		private ConversionFlag flags;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelFolder;
		private System.Windows.Forms.TextBox textFolder;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label labelFileName;
		private System.Windows.Forms.TextBox textFileName;
		private System.Windows.Forms.GroupBox groupCompression;
		private System.Windows.Forms.RadioButton radioZip;
		private System.Windows.Forms.RadioButton radioZipx;
		private System.Windows.Forms.GroupBox groupOptions;
		private System.Windows.Forms.CheckBox checkEncrypt;
		private System.Windows.Forms.CheckBox checkBoxConvertPDF;
		private System.Windows.Forms.CheckBox checkBoxWatermark;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private SaveZipDialog(string folder, string fileName, Compression compression, Encryption encryption, ConversionFlag flags)
		{
			this.encryption = encryption;
			this.flags = flags;
			using (new UILanguage())
			{
				InitializeComponent();
			}

			// An empty AltExtension counts as unset.
			string alt = Settings.LoadFromRegistry().AltExtension;
			altExtension = string.IsNullOrEmpty(alt) ? null : alt;

			textFolder.Text = folder;
			// Checking a radio fires radioMethod_CheckedChanged; the unchecked one is ignored by
			// the handler.
			radioZip.Checked = compression == Compression.WZ_METHOD_ZIP;
			radioZipx.Checked = !radioZip.Checked;
			// Set after the radios, whose handler rewrites the extension.
			textFileName.Text = fileName + Extension;

			// Hidden under NoEncryption, the box stays unchecked, so no password is asked.
			// AlwaysEncrypt checks it and locks it.
			if (Misc.NoEncryption)
				checkEncrypt.Visible = false;
			else if (Misc.AlwaysEncrypt)
			{
				checkEncrypt.Checked = true;
				checkEncrypt.Enabled = false;
			}
			else
				checkEncrypt.Checked = (flags & ConversionFlag.NotifyOnEncrypt) != 0;

			// Visible reads false until the dialog shows, so the flags decide.
			bool showPDF = (flags & ConversionFlag.HidePDFCheckbox) == 0;
			bool showWatermark = (flags & ConversionFlag.HideWatermarkCheckbox) == 0;
			checkBoxConvertPDF.Visible = showPDF;
			checkBoxWatermark.Visible = showWatermark;
			// A hidden PDF box stays unchecked even when ConvertPDF is set, so OK drops that bit.
			// For example, flags 5 (HidePDFCheckbox with ConvertPDF) come back as 1.
			checkBoxConvertPDF.Checked = showPDF && (flags & ConversionFlag.ConvertPDF) != 0;
			checkBoxWatermark.Enabled = checkBoxConvertPDF.Checked;
			// The watermark is checked only when conversion is checked, its box is shown and
			// CreateWatermark was passed.
			checkBoxWatermark.Checked = checkBoxConvertPDF.Checked && showWatermark && (flags & ConversionFlag.CreateWatermark) != 0;
		}

		/// <summary>
		/// On cancel every ref argument keeps its value and password is null.
		/// </summary>
		public static bool Show(IntPtr owner, ref string folder, ref string fileName, out string password,
			ref Compression compression, ref Encryption encryption, ref ConversionFlag flags)
		{
			password = null;
			using (SaveZipDialog dialog = new SaveZipDialog(folder, fileName, compression, encryption, flags))
			{
				if (dialog.ShowDialog(new Win32Window(owner)) != DialogResult.OK)
					return false;
				folder = dialog.textFolder.Text;
				fileName = dialog.fileName;
				password = dialog.password;
				compression = dialog.radioZip.Checked ? Compression.WZ_METHOD_ZIP : Compression.WZ_METHOD_ZIPX;
				encryption = dialog.encryption;
				flags = dialog.flags;
				return true;
			}
		}

		/// <summary>
		/// The settings' AltExtension when set, else .zip or .zipx for the chosen method.
		/// </summary>
		private string Extension
		{
			// A stored AltExtension wins over both methods, so switching radios then leaves the
			// name's extension alone.
			get { return altExtension ?? (radioZip.Checked ? ".zip" : ".zipx"); }
		}

		/// <summary>
		/// The name with the archive's extension in place of .zip, .zipx or AltExtension, or added to it.
		/// </summary>
		private string WithExtension(string name)
		{
			// Without AltExtension and with ZIPX chosen, "report.zip" becomes "report.zipx", while
			// "report.txt" becomes "report.txt.zipx".
			string ext = Path.GetExtension(name);
			if (ext.Equals(".zip", StringComparison.OrdinalIgnoreCase) || ext.Equals(".zipx", StringComparison.OrdinalIgnoreCase)
				|| (altExtension != null && ext.Equals(altExtension, StringComparison.OrdinalIgnoreCase)))
				name = name.Substring(0, name.Length - ext.Length);
			return name + Extension;
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog browser = new FolderBrowserDialog { SelectedPath = textFolder.Text })
			{
				if (browser.ShowDialog(this) == DialogResult.OK)
					textFolder.Text = browser.SelectedPath;
			}
		}

		private void radioMethod_CheckedChanged(object sender, EventArgs e)
		{
			// Both radios raise the event when the choice changes; only the newly checked one
			// rewrites the name.
			if (((RadioButton)sender).Checked)
				textFileName.Text = WithExtension(textFileName.Text);
		}

		private void checkBoxConvertPDF_CheckedChanged(object sender, EventArgs e)
		{
			// The watermark goes on the PDF, so it is offered only with the conversion.
			checkBoxWatermark.Enabled = checkBoxConvertPDF.Checked;
			if (!checkBoxConvertPDF.Checked)
				checkBoxWatermark.Checked = false;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			string name = textFileName.Text;
			// The bare name is checked first, so a typed folder gives VFN_HAS_PATH. Only then is
			// the extension added and the full path checked, where a missing folder reports
			// VFN_LONG.
			ValidateFileResult r = Misc.ValidateFilespec(name, ValidateFileFlag.VFN_NOPATH);
			if (r == ValidateFileResult.VFN_OK)
			{
				name = WithExtension(name);
				r = Misc.ValidateFilespec(Path.Combine(textFolder.Text, name), ValidateFileFlag.VFN_NONE);
			}
			if (r != ValidateFileResult.VFN_OK)
			{
				// Any other result, such as VFN_INVALID, gets the invalid-name message.
				string message = r == ValidateFileResult.VFN_EMPTY ? Resource.VFN_EMPTY
					: r == ValidateFileResult.VFN_LONG ? Resource.VFN_LONG
					: r == ValidateFileResult.VFN_HAS_PATH ? Resource.VFN_HAS_PATH
					: Resource.VFN_INVALID;
				MessageBox.Show(message, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				textFileName.Select();
				textFileName.SelectAll();
				return;
			}

			if (checkEncrypt.Checked)
			{
				// Works on a copy so that cancelling the password prompt leaves encryption
				// unchanged and the dialog open.
				Encryption chosen = encryption;
				if (!Misc.PasswordDlg(Handle, ref chosen, out password))
					return;
				encryption = chosen;
			}
			else
				password = null;

			// The box shows the final name, with its extension, as it is handed back.
			textFileName.Text = name;
			fileName = name;
			// Keeps only the Hide bits; e.g. 31 becomes 3, then each checked box adds its own bit.
			flags &= ConversionFlag.HidePDFCheckbox | ConversionFlag.HideWatermarkCheckbox;
			if (checkEncrypt.Checked)
				flags |= ConversionFlag.NotifyOnEncrypt;
			if (checkBoxConvertPDF.Checked)
				flags |= ConversionFlag.ConvertPDF;
			if (checkBoxWatermark.Checked)
				flags |= ConversionFlag.CreateWatermark;
			// buttonOK carries no DialogResult: the dialog closes only here, after every check.
			DialogResult = DialogResult.OK;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelFolder = new System.Windows.Forms.Label();
			this.textFolder = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.labelFileName = new System.Windows.Forms.Label();
			this.textFileName = new System.Windows.Forms.TextBox();
			this.groupCompression = new System.Windows.Forms.GroupBox();
			this.radioZip = new System.Windows.Forms.RadioButton();
			this.radioZipx = new System.Windows.Forms.RadioButton();
			this.groupOptions = new System.Windows.Forms.GroupBox();
			this.checkEncrypt = new System.Windows.Forms.CheckBox();
			this.checkBoxConvertPDF = new System.Windows.Forms.CheckBox();
			this.checkBoxWatermark = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupCompression.SuspendLayout();
			this.groupOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelFolder
			// 
			this.labelFolder.AutoSize = true;
			this.labelFolder.Location = new System.Drawing.Point(12, 12);
			this.labelFolder.Name = "labelFolder";
			this.labelFolder.Text = "Save &in:";
			// 
			// textFolder
			// 
			this.textFolder.Location = new System.Drawing.Point(12, 30);
			this.textFolder.Name = "textFolder";
			this.textFolder.Size = new System.Drawing.Size(279, 20);
			this.textFolder.TabIndex = 1;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(297, 28);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 2;
			this.buttonBrowse.Text = "&Browse...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// labelFileName
			// 
			this.labelFileName.AutoSize = true;
			this.labelFileName.Location = new System.Drawing.Point(12, 60);
			this.labelFileName.Name = "labelFileName";
			this.labelFileName.Text = "File &name:";
			// 
			// textFileName
			// 
			this.textFileName.Location = new System.Drawing.Point(12, 78);
			this.textFileName.Name = "textFileName";
			this.textFileName.Size = new System.Drawing.Size(360, 20);
			this.textFileName.TabIndex = 4;
			// 
			// groupCompression
			// 
			this.groupCompression.Controls.Add(this.radioZip);
			this.groupCompression.Controls.Add(this.radioZipx);
			this.groupCompression.Location = new System.Drawing.Point(12, 110);
			this.groupCompression.Name = "groupCompression";
			this.groupCompression.Size = new System.Drawing.Size(174, 92);
			this.groupCompression.TabIndex = 5;
			this.groupCompression.TabStop = false;
			this.groupCompression.Text = "Compression";
			// 
			// radioZip
			// 
			this.radioZip.AutoSize = true;
			this.radioZip.Location = new System.Drawing.Point(12, 22);
			this.radioZip.Name = "radioZip";
			this.radioZip.TabIndex = 0;
			this.radioZip.TabStop = true;
			this.radioZip.Text = "&ZIP (most compatible)";
			this.radioZip.UseVisualStyleBackColor = true;
			this.radioZip.CheckedChanged += new System.EventHandler(this.radioMethod_CheckedChanged);
			// 
			// radioZipx
			// 
			this.radioZipx.AutoSize = true;
			this.radioZipx.Location = new System.Drawing.Point(12, 46);
			this.radioZipx.Name = "radioZipx";
			this.radioZipx.TabIndex = 1;
			this.radioZipx.Text = "ZIP&X (smaller)";
			this.radioZipx.UseVisualStyleBackColor = true;
			this.radioZipx.CheckedChanged += new System.EventHandler(this.radioMethod_CheckedChanged);
			// 
			// groupOptions
			// 
			this.groupOptions.Controls.Add(this.checkEncrypt);
			this.groupOptions.Controls.Add(this.checkBoxConvertPDF);
			this.groupOptions.Controls.Add(this.checkBoxWatermark);
			this.groupOptions.Location = new System.Drawing.Point(198, 110);
			this.groupOptions.Name = "groupOptions";
			this.groupOptions.Size = new System.Drawing.Size(174, 92);
			this.groupOptions.TabIndex = 6;
			this.groupOptions.TabStop = false;
			this.groupOptions.Text = "Options";
			// 
			// checkEncrypt
			// 
			this.checkEncrypt.AutoSize = true;
			this.checkEncrypt.Location = new System.Drawing.Point(12, 20);
			this.checkEncrypt.Name = "checkEncrypt";
			this.checkEncrypt.TabIndex = 0;
			this.checkEncrypt.Text = "&Encrypt";
			this.checkEncrypt.UseVisualStyleBackColor = true;
			// 
			// checkBoxConvertPDF
			// 
			this.checkBoxConvertPDF.AutoSize = true;
			this.checkBoxConvertPDF.Location = new System.Drawing.Point(12, 43);
			this.checkBoxConvertPDF.Name = "checkBoxConvertPDF";
			this.checkBoxConvertPDF.TabIndex = 1;
			this.checkBoxConvertPDF.Text = "Convert to &PDF";
			this.checkBoxConvertPDF.UseVisualStyleBackColor = true;
			this.checkBoxConvertPDF.CheckedChanged += new System.EventHandler(this.checkBoxConvertPDF_CheckedChanged);
			// 
			// checkBoxWatermark
			// 
			this.checkBoxWatermark.AutoSize = true;
			this.checkBoxWatermark.Location = new System.Drawing.Point(28, 66);
			this.checkBoxWatermark.Name = "checkBoxWatermark";
			this.checkBoxWatermark.TabIndex = 2;
			this.checkBoxWatermark.Text = "Add &watermark";
			this.checkBoxWatermark.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(216, 214);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(297, 214);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// SaveZipDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 249);
			this.Controls.Add(this.labelFolder);
			this.Controls.Add(this.textFolder);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.labelFileName);
			this.Controls.Add(this.textFileName);
			this.Controls.Add(this.groupCompression);
			this.Controls.Add(this.groupOptions);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Name = "SaveZipDialog";
			this.Text = "Save as Zip";
			this.groupCompression.ResumeLayout(false);
			this.groupCompression.PerformLayout();
			this.groupOptions.ResumeLayout(false);
			this.groupOptions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
