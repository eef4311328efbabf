using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiraTia.API
{
	public enum WzSvcProviderIDs
	{
		WZSVC_SEL_PROVIDER_PDFCONVERT,
		WZSVC_SEL_PROVIDER_DOCWATERMARK,
		WZSVC_PROVIDER_CONVERSION,
		WZSVC_PROVIDER_WATERMARK
	}

	public enum WzSvcProviderCaps
	{
		WZSVC_CAPS_ENABLE,
		WZSVC_PROVIDER_CAP_SUPPORTED
	}

	public enum WzSetSelectedOptions
	{
		WZSVC_SELECT_SET
	}

	public static class WXFLibApi
	{
		public static bool IsSupportProvider(WzSvcProviderIDs id, WzSvcProviderCaps caps)
		{
			throw new NotImplementedException();
		}

		public static void SelectProviders(WzSetSelectedOptions option, WzSvcProviderIDs id)
		{
			throw new NotImplementedException();
		}

		public static bool ShowConversionOptionWithoutSet(IntPtr owner, WzSvcProviderIDs id, WzSvcProviderCaps caps)
		{
			throw new NotImplementedException();
		}
	}

	public class ConversionProgressBar : Utils.DialogForm
	{
		public static bool ShowProgessBar(string[] files, IWin32Window owner, string title, Icon icon)
		{
			throw new NotImplementedException();
		}
	}

	public static class AdminPolicyMessage
	{
		public static void ShowDisableConversionDialog(IWin32Window owner, string title, Icon icon)
		{
			throw new NotImplementedException();
		}
	}
}
