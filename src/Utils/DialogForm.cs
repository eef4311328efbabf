using System.Windows.Forms;

namespace MiraTia.Utils
{
	/// <summary>
	/// The base of the product's dialogs.
	/// </summary>
	public class DialogForm : Form
	{
		public DialogForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			HelpButton = false;
			MaximizeBox = false;
			MinimizeBox = false;
		}
	}
}
