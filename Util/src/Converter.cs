/*
 * Encodes bytes as Base64 text, where a null array makes Convert.ToBase64String throw
 * ArgumentNullException.
 */
using System;
namespace Util
{
    public class Converter
    {
        public static string GetBase64FromByteData(byte[] data)
        {
            var result = Convert.ToBase64String(data); //data인 바이트 배열을 String으로 바꿔줌(base64인코딩)
            return result;
        }
    }
}
