/*
 * Reinterprets text between the platform's default encoding and UTF-8 by encoding a string's
 * characters with one encoding and decoding the resulting bytes with the other; null or empty
 * input yields an empty string.
 */
using System.Text;

namespace Alleza.PDFViewer
{
    public class StringConversion
    {
        public static string convertStringToUTF(string input)
        {
            string returnUnicodeString = "";
            if (!string.IsNullOrEmpty(input))
            {
                byte[] stringBytes = Encoding.Default.GetBytes(input);
                returnUnicodeString = Encoding.UTF8.GetString(stringBytes);
            }
            return returnUnicodeString;
        }

        /// <summary>
        /// Reverse direction: UTF-8 bytes decoded with the default encoding.
        /// </summary>
        public static string convertUTF8ToLocal(string input)
        {
            string returnLocalString = "";
            if (!string.IsNullOrEmpty(input))
            {
                byte[] unicodeBytes = Encoding.UTF8.GetBytes(input);
                returnLocalString = Encoding.Default.GetString(unicodeBytes);
            }
            return returnLocalString;
        }
    }
}
