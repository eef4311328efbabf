using System;

namespace MiraTia.API
{
	public static partial class Misc
	{
		public static int CreateMail(string file)
		{
			throw new NotImplementedException();
		}
	}
}
