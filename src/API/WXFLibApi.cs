using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using MiraTia.Utils;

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

		/// <summary>The watermark's text, kept under the product key; "CONFIDENTIAL" until set.</summary>
		internal static string WatermarkText
		{
			get { return QuavoTorRegistry.GetValue("WatermarkText") as string ?? "CONFIDENTIAL"; }
		}

		/// <summary>
		/// Shows the provider's options and gives false when they are cancelled: the watermark's
		/// text, kept on OK. PDF conversion has none to show.
		/// </summary>
		public static bool ShowConversionOptionWithoutSet(IntPtr owner, WzSvcProviderIDs id, WzSvcProviderCaps caps)
		{
			if (!IsWatermark(id))
				return true;
			using (var dialog = new WatermarkDialog(WatermarkText))
			{
				if (dialog.ShowDialog(new Win32Window(owner)) != DialogResult.OK)
					return false;
				QuavoTorRegistry.SetValue("WatermarkText", dialog.TextBox.Text);
				return true;
			}
		}

		private sealed class WatermarkDialog : DialogForm
		{
			public readonly TextBox TextBox;

			public WatermarkDialog(string text)
			{
				Text = "Watermark";
				ClientSize = new Size(360, 110);
				var label = new Label { Text = "Text of the watermark on each page:", Location = new Point(12, 15), Size = new Size(336, 20) };
				TextBox = new TextBox { Name = "textWatermark", Text = text, Location = new Point(12, 38), Size = new Size(336, 20) };
				var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 72) };
				var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 72) };
				Controls.AddRange(new Control[] { label, TextBox, okButton, cancelButton });
				AcceptButton = okButton;
				CancelButton = cancelButton;
			}
		}
	}
}
