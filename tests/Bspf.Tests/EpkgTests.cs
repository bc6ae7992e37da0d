/*
 * Packs small encrypted archives with EpkgPackager and reads them back through EpkgDecoder. The
 * tests check entry content and length, the end-of-stream behaviour, a missing entry, a wrong
 * password, and that a plain zip is not taken for an epkg. Each test class instance works in its
 * own temporary directory, created in the constructor and removed recursively in Dispose, so
 * archives from one test never reach another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Com.Pelvitia.Lib.Secure.Zip;
using Com.Pelvitia.Lib.Secure.Zip.Keys;
using Stubs.Server;
using Xunit;

namespace Bspf.Tests
{
	public class EpkgTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "bspf-epkg-" + Guid.NewGuid().ToString("N"));

		public EpkgTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		static AppKey Key(string password) { return new AppKey(Encoding.UTF8.GetBytes(password)); }

		[Fact]
		public async Task ReadsStoredAndDeflatedEntriesToTheirEnd()
		{
			// A fixed seed of 1 makes the 70000 random bytes the same on every run; they hardly
			// compress, while the 5000 repeated lines compress very well, so the two entries
			// differ in how they are packed.
			var random = new byte[70000];
			new Random(1).NextBytes(random);
			var text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<p>page body</p>\n", 5000)));
			var file = Path.Combine(dir, "a.epkg");
			EpkgPackager.Pack(new Dictionary<string, byte[]> { { "img/raw.bin", random }, { "index.html", text } }, "secret", file);

			using (var decoder = await EpkgDecoder.OpenAsync(file, Key("secret")))
			{
				Assert.True(await decoder.IsEpkg());
				foreach (var expected in new[] { Tuple.Create("img/raw.bin", random), Tuple.Create("index.html", text) })
				{
					using (var stream = await decoder.OpenStreamForReadAsync(expected.Item1))
					{
						Assert.Equal(expected.Item2.Length, stream.Length);
						var read = new MemoryStream();
						stream.CopyTo(read, 4096);
						// Once CopyTo has drained the stream, a further read must return 0, so
						// reading stops at the entry's length instead of producing more bytes.
						Assert.Equal(0, stream.Read(new byte[16], 0, 16));
						Assert.Equal(expected.Item2, read.ToArray());
					}
				}
				// A name that is not in the archive throws FileNotFoundException rather than
				// returning null.
				await Assert.ThrowsAsync<FileNotFoundException>(() => decoder.OpenStreamForReadAsync("missing.txt"));
			}
		}

		[Fact]
		public async Task RefusesWrongPassword()
		{
			var file = Path.Combine(dir, "b.epkg");
			EpkgPackager.Pack(new Dictionary<string, byte[]> { { "a.txt", Encoding.UTF8.GetBytes("hello") } }, "secret", file);
			// Opening with the wrong key still succeeds; the failure only shows once an entry is
			// opened, as an IOException.
			using (var decoder = await EpkgDecoder.OpenAsync(file, Key("wrong")))
			{
				await Assert.ThrowsAsync<IOException>(() => decoder.OpenStreamForReadAsync("a.txt"));
			}
		}

		[Fact]
		public async Task TellsPlainZipApart()
		{
			var file = Path.Combine(dir, "c.zip");
			using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
			{
				using (var w = new StreamWriter(zip.CreateEntry("a.txt").Open())) { w.Write("hello"); }
			}
			// A zip written by System.IO.Compression opens without error, but IsEpkg reports false
			// for it.
			using (var decoder = await EpkgDecoder.OpenAsync(file, Key("secret")))
			{
				Assert.False(await decoder.IsEpkg());
			}
		}
	}
}
