/*
 * Loads documents from a path or a byte array through the native file-reader and document calls,
 * and closes them. Each load allocates unmanaged cells and strings, lets the native side fill
 * them, reads the results, and frees the cells on the failure paths as well as on success. A
 * failure throws, with PasswordException for the password code. CloseDocument looks up the reader
 * by handle and releases it only after FPDFDocClose succeeds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace PDFViewerEngineRuntime
{
	/// <summary>
	/// Opens and closes documents. Each open document's file reader is kept by its handle and
	/// released when that document is closed.
	/// </summary>
	public sealed class PdfDocument
	{
		public PdfDocument() { }
		/// <summary>
		/// The file reader of the most recent load.
		/// </summary>
		static int fileRead;
		/// <summary>
		/// The key is the document handle and the value its reader; loading a handle again
		/// overwrites the earlier entry.
		/// </summary>
		private static readonly Dictionary<int, int> readers = new Dictionary<int, int>();

		public static PdfBase.PdfDocHandle LoadDocument(string path, string password)
		{
			IntPtr p_fileRead = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			IntPtr p_path = IntPtr.Zero;
			p_path = Convertor.StringToIntPtr(path);
			int ret = PdfLibWrapper.FSFileReadAlloc(p_path, p_fileRead);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_fileRead);
				Marshal.FreeHGlobal(p_path);
				throw new Exception();
			}
			fileRead = Marshal.ReadInt32(p_fileRead);
			IntPtr p_password = IntPtr.Zero;

			// An empty password sends IntPtr.Zero to FPDFDocLoad, and any other string is encoded
			// by Convertor.
			if (password != "")
			{
				p_password = Convertor.StringToIntPtr(password);
			}
			else
			{
				p_password = IntPtr.Zero;
			}
			IntPtr p_handle = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			ret = PdfLibWrapper.FPDFDocLoad(fileRead, p_password, p_handle);
			if (ret != 0)
			{
				// The reader is released here because no document entry owns it yet.
				PdfLibWrapper.FSFileReadRelease(fileRead);

				Marshal.FreeHGlobal(p_fileRead);
				Marshal.FreeHGlobal(p_path);
				if(p_password != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(p_password);
				}
				Marshal.FreeHGlobal(p_handle);
				// Only the password code becomes PasswordException; every other non-zero code
				// becomes a plain Exception.
				if (ret == (int)FS_E_Result.FS_E_PASSWORD)
				{
					throw new PasswordException();
				}
				else
				{
					throw new Exception();
				}
			}
			
			// The cell holds an address, and the handle is the int stored there: if the cell holds
			// A, the handle is the int read at A.
			int p = Marshal.ReadInt32(p_handle);
			int pointer = Marshal.ReadInt32((IntPtr)p);
			PdfBase.PdfDocHandle handle = new PdfBase.PdfDocHandle();
			handle.pointer = pointer;
			readers[pointer] = fileRead;

			Marshal.FreeHGlobal(p_fileRead);
			Marshal.FreeHGlobal(p_path);
			// Marshal.FreeHGlobal does nothing for IntPtr.Zero, so the empty-password case needs
			// no check.
			Marshal.FreeHGlobal(p_password);
			Marshal.FreeHGlobal(p_handle);

			return handle;
		}

		/// <summary>
		/// Runs synchronously: it copies the bytes to unmanaged memory, registers them under
		/// filename, opens a reader by that name, and then loads as LoadDocument does.
		/// </summary>
		public static PdfBase.PdfDocHandle LoadDocumentFromMemoryAsync(byte[] file, string filename, string password)
		{
			IntPtr p_fileRead = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			IntPtr p_filename = Convertor.StringToIntPtr(filename);

			// The block is exactly file.Length bytes long, so an empty array gives a zero-length
			// block.
			IntPtr p_file = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * file.Length);
			Marshal.Copy(file, 0, p_file, file.Length);
			int ret = PdfLibWrapper.FPDFSetByteArray(p_file, file.Length, p_filename);
			if(ret != 0)
			{
				Marshal.FreeHGlobal(p_fileRead);
				Marshal.FreeHGlobal(p_filename);
				Marshal.FreeHGlobal(p_file);
				throw new Exception();
			}

			ret = PdfLibWrapper.FSFileReadAlloc(p_filename, p_fileRead);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_fileRead);
				Marshal.FreeHGlobal(p_filename);
				Marshal.FreeHGlobal(p_file);
				throw new Exception();
			}
			fileRead = Marshal.ReadInt32(p_fileRead);
			IntPtr p_password = IntPtr.Zero;
			if (password != "")
			{
				p_password = Convertor.StringToIntPtr(password);
			}
			else
			{
				p_password = IntPtr.Zero;
			}
			IntPtr p_handle = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			ret = PdfLibWrapper.FPDFDocLoad(fileRead, p_password, p_handle);
			if (ret != 0)
			{
				PdfLibWrapper.FSFileReadRelease(fileRead);

				Marshal.FreeHGlobal(p_fileRead);
				Marshal.FreeHGlobal(p_filename);
				if(p_password != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(p_password);
				}
				Marshal.FreeHGlobal(p_handle);
				Marshal.FreeHGlobal(p_file);
				if (ret == (int)FS_E_Result.FS_E_PASSWORD)
				{
					throw new PasswordException();
				}
				else
				{
					throw new Exception();
				}
			}

			int p = Marshal.ReadInt32(p_handle);
			int pointer = Marshal.ReadInt32((IntPtr)p);
			PdfBase.PdfDocHandle handle = new PdfBase.PdfDocHandle();
			handle.pointer = pointer;
			readers[pointer] = fileRead;

			Marshal.FreeHGlobal(p_fileRead);
			Marshal.FreeHGlobal(p_filename);
			if (p_password != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(p_password);
			}
			Marshal.FreeHGlobal(p_handle);
			Marshal.FreeHGlobal(p_file);

			return handle;
			
		}

		public static bool CloseDocument(PdfBase.PdfDocHandle dHandle)
		{
			// A failed close throws before the readers entry is touched, so the reader stays
			// recorded.
			int ret = PdfLibWrapper.FPDFDocClose(dHandle.pointer);
			if (ret != 0)
			{
				throw new Exception();
			}
			int reader;
			// Unknown or already-closed handles are skipped, so a second close releases no reader
			// here.
			if (readers.TryGetValue(dHandle.pointer, out reader))
			{
				PdfLibWrapper.FSFileReadRelease(reader);
				readers.Remove(dHandle.pointer);
			}
			return true;
		}

		public static int GetPageCount(PdfBase.PdfDocHandle dHandle)
		{
			int pageCount;
			IntPtr p_pageCount = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			int ret = PdfLibWrapper.FPDFDocGetPageCount(dHandle.pointer, p_pageCount);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pageCount);
				throw new Exception();
			}
			pageCount = Marshal.ReadInt32(p_pageCount);
			Marshal.FreeHGlobal(p_pageCount);
			return pageCount;
		}

	}




}
