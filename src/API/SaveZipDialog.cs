using System;

namespace MiraTia.API
{
	[Flags]
	public enum ConversionFlag
	{
		HidePDFCheckbox = 1,
		HideWatermarkCheckbox = 2,
		ConvertPDF = 4,
		CreateWatermark = 8,
		NotifyOnEncrypt = 16
	}

	public class SaveZipDialog : Utils.DialogForm
	{
		public static bool Show(IntPtr owner, ref string folder, ref string fileName, out string password,
			ref Compression compression, ref Encryption encryption, ref ConversionFlag flags)
		{
			throw new NotImplementedException();
		}
	}
}
