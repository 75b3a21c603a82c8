/*
 * Two MD5 helpers that give the same lowercase 32-character hex form. Md5Hex hashes raw bytes for
 * file checksums; CalculateMD5Hash hashes the UTF-8 bytes of a string for the challenge response.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace FBDotNet {
    public class Tools {
        public static string Md5Hex(byte[] data) {
            using(MD5 md5 = MD5.Create()){
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
            
        }
        public static string CalculateMD5Hash(string input) {
            // step 1, calculate MD5 hash from input 
            MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string 
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) {
                // "x2" already yields lowercase, so ToLower changes nothing.
                sb.Append(hash[i].ToString("x2").ToLower());
            }
            return sb.ToString();
        }


    }
}
