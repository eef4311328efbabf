using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MiraTia.Utils;

namespace MiraTia.API
{
	/// <summary>
	/// Runs the selected providers on each file through LibreOffice while it shows a progress bar.
	/// </summary>
	public class ConversionProgressBar : DialogForm
	{
		private readonly string[] files;
		private readonly string watermark;
		private readonly Label label;
		private readonly ProgressBar progress;
		private Thread worker;
		private volatile bool done;
		private string error;

		private ConversionProgressBar(string[] files, string watermark, string title, Icon icon)
		{
			this.files = files;
			this.watermark = watermark;
			Text = title;
			Icon = icon;
			ControlBox = false;
			ClientSize = new Size(360, 80);
			label = new Label { Location = new Point(12, 15), Size = new Size(336, 20) };
			progress = new ProgressBar { Maximum = 2 * files.Length, Location = new Point(12, 42), Size = new Size(336, 20) };
			Controls.AddRange(new Control[] { label, progress });
		}

		/// <summary>
		/// Each file becomes a PDF beside it and its entry the PDF's path. The selection is
		/// cleared; false, after a message, when a conversion fails.
		/// </summary>
		public static bool ShowProgessBar(string[] files, IWin32Window owner, string title, Icon icon)
		{
			try
			{
				if (!WXFLibApi.Selected.Contains(WzSvcProviderIDs.WZSVC_PROVIDER_CONVERSION))
					return true;
				string watermark = WXFLibApi.Selected.Contains(WzSvcProviderIDs.WZSVC_PROVIDER_WATERMARK) ? WXFLibApi.WatermarkText : null;
				using (var dialog = new ConversionProgressBar(files, watermark, title, icon))
				{
					dialog.ShowDialog(owner);
					dialog.worker.Join();
					if (dialog.error == null)
						return true;
					MessageBox.Show(owner, dialog.error, title, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			finally
			{
				WXFLibApi.Selected.Clear();
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			worker = new Thread(Run) { IsBackground = true };
			worker.Start();
		}

		/// <summary>The dialog stays until the conversions are done.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			e.Cancel = !done;
			base.OnFormClosing(e);
		}

		private void Run()
		{
			for (int i = 0; i < files.Length && error == null; i++)
			{
				string name = Path.GetFileName(files[i]);
				int step = 2 * i;
				// The bar stands half way through a file while it is converted.
				BeginInvoke((Action)(() => { label.Text = "Converting " + name + " to PDF..."; progress.Value = step + 1; }));
				try
				{
					string pdf = Convert(files[i]);
					if (pdf == null)
						error = name + " could not be converted to PDF.";
					else
						files[i] = pdf;
				}
				catch (Exception e)
				{
					error = name + " could not be converted to PDF: " + e.Message;
				}
				BeginInvoke((Action)(() => progress.Value = step + 2));
			}
			done = true;
			BeginInvoke((Action)Close);
		}

		/// <summary>
		/// soffice --convert-to with the export filter for the document's kind, in a LibreOffice
		/// profile of its own so that runs side by side do not meet. The PDF's path, null when
		/// there is none.
		/// </summary>
		private string Convert(string file)
		{
			string format = "pdf";
			if (watermark != null)
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				string filter = ext.StartsWith(".xl") ? "calc_pdf_Export"
					: ext.StartsWith(".pp") || ext.StartsWith(".pot") ? "impress_pdf_Export" : "writer_pdf_Export";
				string value = watermark.Replace("\\", "\\\\").Replace("\"", "\\\"");
				format = "pdf:" + filter + ":{\"Watermark\":{\"type\":\"string\",\"value\":\"" + value + "\"}}";
			}
			string profile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string[] arguments = { "-env:UserInstallation=" + new Uri(profile).AbsoluteUri, "--headless",
				"--convert-to", format, "--outdir", Path.GetDirectoryName(file), file };
			var start = new ProcessStartInfo(WXFLibApi.Soffice, string.Join(" ", arguments.Select(Quote)))
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			try
			{
				using (Process process = Process.Start(start))
				{
					process.BeginErrorReadLine();
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}
			}
			finally
			{
				if (Directory.Exists(profile))
					Directory.Delete(profile, true);
			}
			string pdf = Path.ChangeExtension(file, ".pdf");
			return File.Exists(pdf) ? pdf : null;
		}

		/// <summary>
		/// Mono on Unix splits Arguments as a POSIX shell does, where single quotes keep all but a
		/// single quote.
		/// </summary>
		private static string Quote(string argument)
		{
			return "'" + argument.Replace("'", "'\\''") + "'";
		}
	}
}
