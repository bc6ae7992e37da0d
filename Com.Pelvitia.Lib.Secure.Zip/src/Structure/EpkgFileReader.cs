using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
	public sealed class EpkgFileReader : IDisposable
	{
		private string _epkgFile;

		private ulong _fileSize;

		private FileStream _stream;

		private bool _disposed;

		internal ulong FileSize
		{
			get
			{
				return this._fileSize;
			}
		}

		/// <summary>
		/// Private so that instances come only from CreateEpkgFileReader, which opens the stream
		/// and records the size before any read.
		/// </summary>
		private EpkgFileReader(string epkgFile)
		{
			this._epkgFile = epkgFile;
			this._disposed = false;
		}

		internal static async Task<EpkgFileReader> CreateEpkgFileReader(string epkgFile)
		{
			EpkgFileReader reader = new EpkgFileReader(epkgFile);
			await reader.InitAsync();
			return reader;
		}

		/// <summary>
		/// Opens the file on a worker thread and stores its length; BinaryRead needs both fields
		/// set.
		/// </summary>
		internal async Task InitAsync()
		{
			this._stream = await Task.Run<FileStream>(new Func<FileStream>(this.OpenStream));
			this._fileSize = (ulong)this._stream.Length;
		}

		/// <summary>
		/// Reads the last four bytes as a UInt32 and compares them with a fixed signature; for a
		/// file shorter than four bytes, FileSize - 4 wraps and BinaryRead throws IOException.
		/// </summary>
		internal async Task<bool> IsEpkg()
		{
			uint signature = await this.BinaryReadUInt32(this.FileSize - 4ul);
			return signature == 1701866242u;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Each call returns a new stream that this reader does not own or dispose.
		/// </summary>
		public FileStream OpenRead()
		{
			return File.OpenRead(this._epkgFile);
		}

		private FileStream OpenStream()
		{
			return File.OpenRead(this._epkgFile);
		}

		/// <summary>
		/// Releases only the shared stream; calls after the first do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing && this._stream != null)
				{
					this._stream.Dispose();
					this._stream = null;
				}
				this._disposed = true;
			}
		}

		internal async Task<byte[]> BinaryRead(ulong address, uint length)
		{
			byte[] data = new byte[length];
			if (this._epkgFile == null)
			{
				throw new ArgumentException();
			}
			// With a 10-byte file, address 6 with length 4 passes and reads bytes 6 to 9, while
			// address 7 with length 4 throws.
			if (this._fileSize - 1ul < address || address + length > this._fileSize)
			{
				throw new IOException("address or length are out of range");
			}
			await Task.Run(() =>
			{
				// Seek and Read both move the one shared stream position, so each read relies on
				// the seek just before it.
				this._stream.Seek((long)address, SeekOrigin.Begin);
				this._stream.Read(data, 0, (int)length);
			});
			return data;
		}

		internal async Task<ushort> BinaryReadUInt16(ulong address)
		{
			byte[] bytes = await this.BinaryRead(address, 2u);
			EpkgEndianConverter.ConvertForUInt16(bytes, 0);
			return BitConverter.ToUInt16(bytes, 0);
		}

		internal async Task<uint> BinaryReadUInt32(ulong address)
		{
			byte[] bytes = await this.BinaryRead(address, 4u);
			// The bytes pass through EpkgEndianConverter before BitConverter decodes them in the
			// machine's byte order.
			EpkgEndianConverter.ConvertForUInt32(bytes, 0);
			return BitConverter.ToUInt32(bytes, 0);
		}

		internal async Task<ulong> BinaryReadUInt64(ulong address)
		{
			byte[] bytes = await this.BinaryRead(address, 8u);
			EpkgEndianConverter.ConvertForUInt64(bytes, 0);
			return BitConverter.ToUInt64(bytes, 0);
		}

		internal async Task<string> BinaryReadString(ulong address, uint length)
		{
			byte[] bytes = await this.BinaryRead(address, length);
			// The length is a byte count, not a character count.
			return Encoding.UTF8.GetString(bytes, 0, (int)length);
		}
	}
}
