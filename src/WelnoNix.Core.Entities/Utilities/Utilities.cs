/*
 * Hashes the string arguments by serializing the array to JSON first, so ["ab","c"] and ["a","bc"]
 * hash differently. The 16-byte MD5 digest is then returned as a lowercase, hyphenated GUID
 * string.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace WelnoNix.Core.Entities.Utilities
{
    public static class Utilities
    {
        public static string CalculateMD5Hash(params string[] input)
        {
            var combinedJson = JsonConvert.SerializeObject(input);

            using MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(combinedJson);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }

            // The 32 hex digits parse as a GUID without hyphens. ToString adds the hyphens in
            // 8-4-4-4-12 groups.
            System.Guid guid = System.Guid.Parse(sb.ToString());

            return guid.ToString();
        }
    }
}
