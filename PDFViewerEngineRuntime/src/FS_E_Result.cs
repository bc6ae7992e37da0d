/*
 * Names the int result codes the native calls return. Zero is success, and PdfDocument turns the
 * password code into PasswordException.
 */
namespace PDFViewerEngineRuntime
{
	enum FS_E_Result
	{
		/* Success code */
		/* 0 */ FS_E_SUCCESS			= 0,

		/* 1 */ FS_E_TO_BE_CONTINUED,

		/* Error code */
		/* 2 */ FS_E_PARAMETER,

		/* 3 */ FS_E_STATUS,

		/* 4 */ FS_E_INVALID_LICENSE,

		/* 5 */ FS_E_FILE_ACCESS,

		/* 6 */ FS_E_FORMAT,

		/* 7 */ FS_E_MEMORY,

		/* 8 */ FS_E_PASSWORD,

		/* 9 */ FS_E_GENERIC
    };
}
