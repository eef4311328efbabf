using System.Drawing;
using System.Windows.Forms;

namespace MiraTia.API
{
	public static class AdminPolicyMessage
	{
		/// <summary>
		/// Tells the user that the administrator has turned conversion off (a message box shows
		/// its own icon, so icon is not used).
		/// </summary>
		public static void ShowDisableConversionDialog(IWin32Window owner, string title, Icon icon)
		{
			MessageBox.Show(owner, "Your administrator has turned off this conversion.", title,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
