using System;

namespace MiraTia.API
{
	public static partial class Misc
	{
		public static bool PasswordDlg(IntPtr owner, ref Encryption encryption, out string password)
		{
			throw new NotImplementedException();
		}
	}
}
