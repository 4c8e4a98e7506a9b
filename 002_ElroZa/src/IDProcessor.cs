/*
 * Hashes an identifier into a hex string: a fixed prefix is joined to the input, encoded as
 * UTF-16, hashed with SHA-1, and each of the 20 hash bytes is written as lowercase hex.
 */
using System.Text;
using System.Security.Cryptography;

namespace ElroZa
{
    public class IDProcessor
    {
        public static string ComputeID(string id)
        {
            StringBuilder sb = new StringBuilder("ID_SALT_PLACEHOLDER", 41);
            byte[] ba;

            sb.Append(id);

            UnicodeEncoding ue = new UnicodeEncoding();
            byte[] hashvalue = ue.GetBytes(sb.ToString());

            SHA1Managed shk = new SHA1Managed();
            ba = shk.ComputeHash(hashvalue);
            hashvalue = null;

            sb.Remove(0, sb.Length);
            for (int i = 0; i < ba.Length; i++)
            {
                sb.Append(ba[i].ToString("x"));
            }

            return (sb.ToString());
        }
    }
}
