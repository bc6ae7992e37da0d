/*
 * Builds a tiny two-page PDF in memory and opens it in PdfViewer, with callbacks that collect the
 * rendered frames and record password notices. The tests check the page count, page navigation at
 * both ends and the frame size. They also check that an encrypted document is refused with one
 * password notice and that non-PDF bytes are refused without any.
 */
using System.Collections.Generic;
using System.Text;
using PDFViewer;
using Xunit;

namespace Bspf.Tests
{
	public class PdfViewerTests
	{
		/// <summary>
		/// Page 3 takes its 400 x 500 MediaBox from the Pages node, while page 4 sets its own 300 x
		/// 200 box. The extra text goes into the trailer, which lets a test add an /Encrypt entry.
		/// </summary>
		static byte[] Pdf(string extra = "")
		{
			return Encoding.ASCII.GetBytes("%PDF-1.4\n"
				+ "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n"
				+ "2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 400 500] >> endobj\n"
				+ "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n"
				+ "4 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] >> endobj\n"
				+ "trailer << /Root 1 0 R " + extra + ">>\n%%EOF\n");
		}

		static PdfViewer Open(byte[] pdf, List<byte[]> frames, List<string> events)
		{
			var viewer = new PdfViewer(200, 250);
			viewer.Initialize(16);
			viewer.SetUpdateScreenFromStreamToApp(frames.Add);
			viewer.SetNotifyFilePasswordProtectedDelegate(() => events.Add("password"));
			viewer.SetDocumentFile(pdf, "doc.pdf");
			return viewer;
		}

		[Fact]
		public void OpensPagesAndRendersFramesOfPageSize()
		{
			var frames = new List<byte[]>();
			var viewer = Open(Pdf(), frames, new List<string>());

			Assert.True(viewer.OpenDocument());
			Assert.Equal(2, viewer.GetTotalPage());
			Assert.Equal(1, viewer.CurrentPage);
			Assert.NotEmpty(frames);
			// Every frame holds four bytes per pixel of the viewer's size; at 200 x 250 that would
			// be 200000 bytes. The first byte of the last frame must be 0xFF.
			Assert.Equal(viewer.GetWidth() * viewer.GetHeight() * 4, frames[frames.Count - 1].Length);
			Assert.Equal(0xFF, frames[frames.Count - 1][0]);

			Assert.True(viewer.NextPage());
			Assert.Equal(2, viewer.CurrentPage);
			// NextPage returns false on the last page and PrevPage returns true going back.
			Assert.False(viewer.NextPage());
			Assert.True(viewer.PrevPage());
			Assert.False(viewer.MovePage(2));
			viewer.Cleanup();
		}

		[Fact]
		public void PasswordProtectedAndUnreadableDocumentsAreRefused()
		{
			var events = new List<string>();
			var locked = Open(Pdf("/Encrypt 9 0 R "), new List<byte[]>(), events);
			// An /Encrypt entry in the trailer makes OpenDocument fail and fires the password
			// callback exactly once.
			Assert.False(locked.OpenDocument());
			Assert.Equal(new[] { "password" }, events);

			events.Clear();
			var broken = Open(Encoding.ASCII.GetBytes("not a pdf"), new List<byte[]>(), events);
			// Bytes that are not a PDF also fail to open, but no password notice is raised.
			Assert.False(broken.OpenDocument());
			Assert.Empty(events);
		}
	}
}
