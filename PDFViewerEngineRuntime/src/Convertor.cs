/*
 * Turns a string into zero-terminated bytes in code page 932, copied into unmanaged memory for the
 * native calls; the caller frees the block with Marshal.FreeHGlobal.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PDFViewerEngineRuntime
{
	public class Convertor
	{
		public Convertor() { }
		public static IntPtr StringToIntPtr(string words)
		{
			byte[] strArray = Encoding.GetEncoding(932).GetBytes(words);
			// One extra byte holds the terminating zero, e.g. a 5-byte encoding gives a 6-byte
			// buffer.
			byte[] destArray = new byte[strArray.Length + 1];
			destArray[strArray.Length] = 0;
			strArray.CopyTo(destArray, 0);
			strArray = destArray;
			IntPtr ptr = Marshal.AllocHGlobal(strArray.Length);
			Marshal.Copy(strArray, 0, ptr, strArray.Length);
			return ptr;
		}
	}
}
