using System;
using System.Text;
using System.Security.Cryptography;

namespace BrateVex.Models
{
    public class HashAlgoritham
    {
        public static String CheckSum(string message, string secret)
        {
            byte[] bytes;
            byte[] bytes2;
            ASCIIEncoding encoding = new ASCIIEncoding();
            bytes = encoding.GetBytes(secret);
            bytes2 = encoding.GetBytes(message);
            HMACSHA256 myhmacsha1 = new HMACSHA256(bytes);
            byte[] stream = myhmacsha1.ComputeHash(bytes2);

            return BitConverter.ToString(stream).Replace("-", "").ToLower().Trim();
        }
    }
}
