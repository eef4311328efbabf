using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiraTia.API
{
	public static partial class Misc
	{
		private const int MAPI_E_FAILURE = 2;
		private const int MAPI_E_LOGIN_FAILURE = 3;
		private const int MAPI_E_NOT_SUPPORTED = 26;
		private const int MAPI_DIALOG = 0x8;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int ulReserved;
			public string lpszSubject;
			public string lpszNoteText;
			public string lpszMessageType;
			public string lpszDateReceived;
			public string lpszConversationID;
			public int flFlags;
			public IntPtr lpOriginator;
			public int nRecipCount;
			public IntPtr lpRecips;
			public int nFileCount;
			public IntPtr lpFiles;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiFileDesc
		{
			public int ulReserved;
			public int flFlags;
			public int nPosition;
			public string lpszPathName;
			public string lpszFileName;
			public IntPtr lpFileType;
		}

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);

		/// <summary>
		/// Opens a new mail with the file attached, its name as the subject, through Simple MAPI.
		/// 0 when handed over, -2 when the MAPI library cannot be loaded, -1 when MAPI answers that
		/// mail is not available, else MAPI's own code (1 when the user cancelled).
		/// </summary>
		public static int CreateMail(string file)
		{
			MapiFileDesc attachment = new MapiFileDesc { nPosition = -1, lpszPathName = file, lpszFileName = Path.GetFileName(file) };
			IntPtr files = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
			Marshal.StructureToPtr(attachment, files, false);
			try
			{
				MapiMessage message = new MapiMessage { lpszSubject = Path.GetFileName(file), nFileCount = 1, lpFiles = files };
				int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG, 0);
				if (result == MAPI_E_FAILURE || result == MAPI_E_LOGIN_FAILURE || result == MAPI_E_NOT_SUPPORTED)
					return -1;
				return result;
			}
			catch (DllNotFoundException)
			{
				return -2;
			}
			catch (EntryPointNotFoundException)
			{
				return -2;
			}
			finally
			{
				Marshal.DestroyStructure(files, typeof(MapiFileDesc));
				Marshal.FreeHGlobal(files);
			}
		}
	}
}
