using System;
using System.Globalization;
using System.Threading;

namespace MiraTia.Utils
{
	/// <summary>
	/// Sets the thread's UI culture to Culture for its using-scope; Dispose puts the old one back.
	/// </summary>
	public sealed class UILanguage : IDisposable
	{
		private CultureInfo oldCulture;

		public static CultureInfo Culture { get; set; }

		public UILanguage()
		{
			oldCulture = Thread.CurrentThread.CurrentUICulture;
			if (Culture != null)
				Thread.CurrentThread.CurrentUICulture = Culture;
		}

		public void Dispose()
		{
			if (oldCulture != null)
				Thread.CurrentThread.CurrentUICulture = oldCulture;
			oldCulture = null;
		}
	}
}
