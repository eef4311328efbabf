/*
 * Shows a modal evaluation reminder with Continue and Cancel and reports whether to go on. Nag
 * wraps the owner handle in a Win32Window, shows a NagDialog and gives true only for OK, so
 * Cancel, Escape or closing the window all give false.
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
		/// The evaluation reminder shown before each command. False when the user cancels.
		/// </summary>
		public static bool Nag(IntPtr owner)
		{
			// The dialog is disposed as soon as its answer is read.
			using (var dialog = new NagDialog())
				return dialog.ShowDialog(new Win32Window(owner)) == DialogResult.OK;
		}

		private sealed class NagDialog : DialogForm
		{
			public NagDialog()
			{
				Text = Resource.APP_TITLE;
				ClientSize = new Size(360, 110);
				var message = new Label { Text = "This is an evaluation copy of QuavoTor Courier.", Location = new Point(12, 20), Size = new Size(336, 40) };
				var continueButton = new Button { Text = "Continue", DialogResult = DialogResult.OK, Location = new Point(192, 72) };
				var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 72) };
				Controls.AddRange(new Control[] { message, continueButton, cancelButton });
				// Enter continues and Escape cancels, each through the button's DialogResult.
				AcceptButton = continueButton;
				CancelButton = cancelButton;
			}
		}
	}
}
