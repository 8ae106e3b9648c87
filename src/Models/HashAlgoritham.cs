/*
 * Returns the HMAC-SHA256 of a message under a key, with both strings read as ASCII, as lowercase
 * hex. CommanMethod calls it with an empty key to compare passwords.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BrateVex.Models
{
    public class HashAlgoritham
    {
        public static String CheckSum(string message, string secret)
        {
            byte[] keyBytes;
            byte[] messageBytes;
            ASCIIEncoding encoding = new ASCIIEncoding();
            keyBytes = encoding.GetBytes(secret);
            messageBytes = encoding.GetBytes(message);
            HMACSHA256 hmacsha256 = new HMACSHA256(keyBytes);
            byte[] hash = hmacsha256.ComputeHash(messageBytes);

            // BitConverter gives pairs joined by dashes; removing them and lowering the case
            // leaves 64 hex characters for the 32-byte hash.
            return BitConverter.ToString(hash).Replace("-", "").ToLower().Trim();
        }
    }
}
