// Stand-in for the CMS server's packaging: writes a folder as an epkg package (WinZip-AES-256 zip whose
// local headers carry the epkg signature and whose central directory is encrypted into a trailer).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Server
{
	public static class EpkgPackager
	{
		static readonly byte[] Signature = { 0x65, 0x70, 0x6B, 0x02 };

		/// <summary>Packages every file below <paramref name="folder"/> (names relative, with '/').</summary>
		public static void PackFolder(string folder, string password, string outputFile)
		{
			var entries = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
			foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				entries[file.Substring(folder.TrimEnd('/', '\\').Length + 1).Replace('\\', '/')] = File.ReadAllBytes(file);
			}
			Pack(entries, password, outputFile);
		}

		/// <summary>Each entry is deflated when that makes it smaller, else stored.</summary>
		public static void Pack(IDictionary<string, byte[]> entries, string password, string outputFile)
		{
			var key = Encoding.UTF8.GetBytes(password);
			using (var output = new MemoryStream())
			using (var central = new MemoryStream())
			{
				var cd = new BinaryWriter(central);
				var w = new BinaryWriter(output);
				foreach (var entry in entries)
				{
					var name = Encoding.UTF8.GetBytes(entry.Key);
					var deflated = Deflate(entry.Value);
					bool stored = deflated.Length >= entry.Value.Length;
					var data = Encrypt(key, stored ? entry.Value : deflated);
					var extra = AesExtraField(stored ? (ushort)0 : (ushort)8);
					uint offset = (uint)output.Position;

					w.Write(Signature);
					WriteCommonHeader(w, (uint)data.Length, (uint)entry.Value.Length, name.Length, extra.Length);
					w.Write(name);
					w.Write(extra);
					w.Write(data);

					cd.Write(0x02014b50u);
					cd.Write((ushort)51);
					WriteCommonHeader(cd, (uint)data.Length, (uint)entry.Value.Length, name.Length, extra.Length);
					cd.Write((ushort)0); // comment length
					cd.Write((ushort)0); // disk number
					cd.Write((ushort)0); // internal attributes
					cd.Write(0u);        // external attributes
					cd.Write(offset);
					cd.Write(name);
					cd.Write(extra);
				}
				uint centralOffset = (uint)output.Position;
				uint centralSize = (uint)central.Length;
				cd.Write(0x06054b50u);
				cd.Write((ushort)0);
				cd.Write((ushort)0);
				cd.Write((ushort)entries.Count);
				cd.Write((ushort)entries.Count);
				cd.Write(centralSize);
				cd.Write(centralOffset);
				cd.Write((ushort)0);

				var trailer = Encrypt(key, central.ToArray());
				w.Write(Signature);
				w.Write(trailer);
				var size = BitConverter.GetBytes((ulong)(trailer.Length - 18));
				Array.Reverse(size);
				w.Write(size);
				w.Write(Signature);
				File.WriteAllBytes(outputFile, output.ToArray());
			}
		}

		/// <summary>Version, flags, method 99 (AES), time, date, crc (0 for AE-2), sizes and name/extra lengths.</summary>
		static void WriteCommonHeader(BinaryWriter w, uint compressedSize, uint size, int nameLength, int extraLength)
		{
			w.Write((ushort)51);
			w.Write((ushort)1);
			w.Write((ushort)99);
			w.Write((ushort)0);
			w.Write((ushort)0x21);
			w.Write(0u);
			w.Write(compressedSize);
			w.Write(size);
			w.Write((ushort)nameLength);
			w.Write((ushort)extraLength);
		}

		static byte[] AesExtraField(ushort method)
		{
			var extra = new MemoryStream();
			var w = new BinaryWriter(extra);
			w.Write((ushort)0x9901);
			w.Write((ushort)7);
			w.Write((ushort)2);
			w.Write(Encoding.ASCII.GetBytes("AE"));
			w.Write((byte)3);
			w.Write(method);
			return extra.ToArray();
		}

		static byte[] Deflate(byte[] data)
		{
			var buffer = new MemoryStream();
			using (var deflate = new DeflateStream(buffer, CompressionMode.Compress, true))
			{
				deflate.Write(data, 0, data.Length);
			}
			return buffer.ToArray();
		}

		/// <summary>salt(16) | password verifier(2) | AES-256-CTR cipher | HMAC-SHA1 of the cipher (10).</summary>
		static byte[] Encrypt(byte[] password, byte[] plain)
		{
			var salt = new byte[16];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}
			var keys = new Rfc2898DeriveBytes(password, salt, 1000).GetBytes(66);
			var aesKey = new byte[32];
			var macKey = new byte[32];
			Array.Copy(keys, 0, aesKey, 0, 32);
			Array.Copy(keys, 32, macKey, 0, 32);

			var cipher = (byte[])plain.Clone();
			using (var aes = Aes.Create())
			{
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				var encryptor = aes.CreateEncryptor(aesKey, null);
				var counter = new byte[16];
				var stream = new byte[16];
				for (int block = 0; block * 16 < cipher.Length; block++)
				{
					BitConverter.GetBytes((uint)(block + 1)).CopyTo(counter, 0);
					encryptor.TransformBlock(counter, 0, 16, stream, 0);
					for (int i = block * 16; i < Math.Min(cipher.Length, block * 16 + 16); i++)
					{
						cipher[i] ^= stream[i - block * 16];
					}
				}
			}
			var mac = new HMACSHA1(macKey).ComputeHash(cipher);

			var result = new MemoryStream();
			result.Write(salt, 0, 16);
			result.Write(keys, 64, 2);
			result.Write(cipher, 0, cipher.Length);
			result.Write(mac, 0, 10);
			return result.ToArray();
		}
	}
}
