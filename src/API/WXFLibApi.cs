using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

	/// <summary>
	/// The conversion service: PDF conversion and the watermark, handed on to LibreOffice.
	/// </summary>
	public static class WXFLibApi
	{
		/// <summary>The providers selected for the next conversion.</summary>
		internal static readonly HashSet<WzSvcProviderIDs> Selected = new HashSet<WzSvcProviderIDs>();

		/// <summary>
		/// A provider is there when soffice is found and the administrator's policy (DWORD
		/// DisableConversion or DisableWatermark set to 1) does not turn it off. The watermark
		/// needs the conversion.
		/// </summary>
		public static bool IsSupportProvider(WzSvcProviderIDs id, WzSvcProviderCaps caps)
		{
			if (Soffice == null || Equals(QuavoTorRegistry.GetPolicy("DisableConversion"), 1))
				return false;
			return !IsWatermark(id) || !Equals(QuavoTorRegistry.GetPolicy("DisableWatermark"), 1);
		}

		public static void SelectProviders(WzSetSelectedOptions option, WzSvcProviderIDs id)
		{
			Selected.Add(IsWatermark(id) ? WzSvcProviderIDs.WZSVC_PROVIDER_WATERMARK : WzSvcProviderIDs.WZSVC_PROVIDER_CONVERSION);
		}

		internal static bool IsWatermark(WzSvcProviderIDs id)
		{
			return id == WzSvcProviderIDs.WZSVC_SEL_PROVIDER_DOCWATERMARK || id == WzSvcProviderIDs.WZSVC_PROVIDER_WATERMARK;
		}

		/// <summary>The path of LibreOffice's soffice on the PATH, null when there is none.</summary>
		internal static string Soffice
		{
			get
			{
				return (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
					.Select(dir => Path.Combine(dir, "soffice")).FirstOrDefault(File.Exists);
			}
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
