/*
 * Prompts for a password typed twice and an encryption method, handing them back only on OK.
 * PasswordDlg opens PasswordDialog with the caller's method preselected; buttonOK_Click keeps the
 * dialog open until the password is non-empty and both boxes match; then the password and the
 * method mapped from the combo's index are written back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MiraTia.Office;
using MiraTia.Utils;

namespace MiraTia.API
{
	public static partial class Misc
	{
		/// <summary>
		/// Asks for the password, twice, and the encryption method. False when the user cancels.
		/// </summary>
		public static bool PasswordDlg(IntPtr owner, ref Encryption encryption, out string password)
		{
			// On cancel the password stays null and encryption keeps the caller's value.
			password = null;
			using (var dialog = new PasswordDialog(encryption))
			{
				if (dialog.ShowDialog(new Win32Window(owner)) != DialogResult.OK)
					return false;
				password = dialog.textPassword.Text;
				// The combo's items are in the order of Encryption, after EncryptNone.
				encryption = (Encryption)(dialog.comboEncryption.SelectedIndex + 1);
				return true;
			}
		}

		private sealed class PasswordDialog : DialogForm
		{
			internal TextBox textPassword;
			internal TextBox textConfirm;
			internal ComboBox comboEncryption;

			public PasswordDialog(Encryption encryption)
			{
				using (new UILanguage())
				{
					InitializeComponent();
				}
				// EncryptNone preselects the last item, AES-256; any other value v selects index v
				// - 1, the inverse of the mapping in PasswordDlg.
				comboEncryption.SelectedIndex = encryption == Encryption.EncryptNone ? 2 : (int)encryption - 1;
			}

			private void buttonOK_Click(object sender, EventArgs e)
			{
				// The empty check comes first, so two empty boxes report the missing password, not
				// a mismatch.
				string refusal = textPassword.Text.Length == 0 ? "Please enter a password."
					: textPassword.Text != textConfirm.Text ? "The passwords do not match. Please type the same password twice."
					: null;
				if (refusal == null)
				{
					// buttonOK carries no DialogResult: the dialog closes only here.
					DialogResult = DialogResult.OK;
					return;
				}
				MessageBox.Show(refusal, Resource.APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Focus returns to the first box with its text selected, ready to be retyped.
				textPassword.Select();
				textPassword.SelectAll();
			}

			private void InitializeComponent()
			{
				Text = "Encrypt";
				ClientSize = new Size(300, 170);
				var labelPassword = new Label { Text = "&Password:", Location = new Point(12, 15), AutoSize = true };
				textPassword = new TextBox { Name = "textPassword", Location = new Point(132, 12), Size = new Size(156, 20), UseSystemPasswordChar = true, TabIndex = 1 };
				var labelConfirm = new Label { Text = "&Confirm password:", Location = new Point(12, 47), AutoSize = true };
				textConfirm = new TextBox { Name = "textConfirm", Location = new Point(132, 44), Size = new Size(156, 20), UseSystemPasswordChar = true, TabIndex = 3 };
				var labelEncryption = new Label { Text = "&Encryption:", Location = new Point(12, 79), AutoSize = true };
				comboEncryption = new ComboBox { Name = "comboEncryption", Location = new Point(132, 76), Size = new Size(156, 21), DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 5 };
				comboEncryption.Items.AddRange(new object[] { "Zip 2.0", "AES-128", "AES-256" });
				var buttonOK = new Button { Name = "buttonOK", Text = "OK", Location = new Point(132, 132), Size = new Size(75, 23), TabIndex = 6 };
				buttonOK.Click += buttonOK_Click;
				var buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 132), Size = new Size(75, 23), TabIndex = 7 };
				Controls.AddRange(new Control[] { labelPassword, textPassword, labelConfirm, textConfirm, labelEncryption, comboEncryption, buttonOK, buttonCancel });
				AcceptButton = buttonOK;
				CancelButton = buttonCancel;
			}
		}
	}
}
