/*
 * Percent-encodes a string for URLs, escaping every UTF-8 byte that falls outside the unreserved
 * set.
 */
using System;
using System.Text;


namespace AWSSignatureV4_S3_Sample.Util
{
    public static class HttpHelpers
    {
        public static string UrlEncode(string data, bool isPath = false)
        {
            var encoded = new StringBuilder(data.Length * 2);
            string unreservedChars =  String.Concat(
                "abcdefghijklmnopqrstuvwxyz",
                "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                "0123456789",
                "-_.~",
                (isPath ? "/:" : String.Empty));

            byte[] bytes = Encoding.UTF8.GetBytes(data);
            
            // Each UTF-8 byte is read as a char, so multi-byte characters are escaped byte by
            // byte: é becomes %C3%A9 and a space becomes %20, while with isPath set, / and : stay
            // literal.
            foreach (char symbol in bytes)
            {
                if (unreservedChars.IndexOf(symbol) != -1)
                { 
                    encoded.Append(symbol);
                }
                else
                {
                    encoded.Append("%").Append(string.Format("{0:X2}", (int)symbol));
                }
            }
            
            return encoded.ToString();
        }
    }
}
