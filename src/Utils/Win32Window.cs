using System;
using System.Windows.Forms;

namespace MiraTia.Utils
{
	/// <summary>
	/// A window handle as an owner for the product's dialogs.
	/// </summary>
	public class Win32Window : IWin32Window
	{
		private readonly IntPtr handle;

		public Win32Window(IntPtr handle)
		{
			this.handle = handle;
		}

		public IntPtr Handle
		{
			get { return handle; }
		}
	}
}
