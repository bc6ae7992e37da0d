/*
 * Thrown by PdfDocument's load methods when the native load returns the password result code.
 */
using System;

namespace PDFViewerEngineRuntime
{
	public class PasswordException : Exception
	{
		public PasswordException() { }
	}
}
