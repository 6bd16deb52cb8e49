using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SoldeDor.Internals
{
    class Utils
    {
        /// <summary>
        /// Returns an empty string when any argument is null or empty. The UTF-8 bytes of key and
        /// iv must be a valid Rijndael key and block size (for example 16 ASCII characters each),
        /// or the assignments throw. Output is Base64(UTF-8(hex(cipher bytes))). For example, 16
        /// cipher bytes become 32 hex characters, which become 44 Base64 characters.
        /// </summary>
        public static string EncryptString(string plainText, string key, string iv)
        {
            string strResult = "";
            if ((!string.IsNullOrEmpty(plainText)) && (!string.IsNullOrEmpty(key)) && (!string.IsNullOrEmpty(iv)))
            {
                using (RijndaelManaged rjd = new RijndaelManaged())
                {
                    rjd.Key = Encoding.UTF8.GetBytes(key);
                    rjd.IV = Encoding.UTF8.GetBytes(iv);
                    rjd.Mode = CipherMode.CBC;
                    // Zero padding cannot be told apart from data ending in zero bytes. It works
                    // here only because the plaintext is Base64 text first, which never holds NUL,
                    // and DecryptString strips every NUL.
                    rjd.Padding = PaddingMode.Zeros;
                    ICryptoTransform ict_enc = rjd.CreateEncryptor(rjd.Key, rjd.IV);
                    byte[] ba_aux;
                    using (MemoryStream ms_enc = new MemoryStream())
                    {
                        using (CryptoStream cs_enc = new CryptoStream(ms_enc, ict_enc, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs_enc))
                            {
                                // Base64-encoding before encrypting is what lets DecryptString
                                // strip NULs without touching the user's text. Both methods must
                                // keep this layering.
                                string srCad = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
                                sw.Write(srCad);
                            }
                            // Read the buffer only after the writer is disposed. Disposing it
                            // flushes the CryptoStream, which writes the final padded block.
                            ba_aux = ms_enc.ToArray();
                        }
                    }
                    strResult = Convert.ToBase64String(Encoding.UTF8.GetBytes(ByteArrayToHexString(ba_aux)));
                }
            }
            return strResult;
        }

        /// <summary>
        /// Reverses EncryptString's layering and needs the same key and iv strings. Returns an
        /// empty string when any argument is null or empty. Malformed Base64 or hex throws.
        /// </summary>
        public static string DecryptString(string texto, string key, string iv)
        {
            string strResult = "";
            if ((!string.IsNullOrEmpty(texto)) && (!string.IsNullOrEmpty(key)) && (!string.IsNullOrEmpty(iv)))
            {
                using (RijndaelManaged rjd = new RijndaelManaged())
                {
                    rjd.Key = Encoding.UTF8.GetBytes(key);
                    rjd.IV = Encoding.UTF8.GetBytes(iv);
                    rjd.Mode = CipherMode.CBC;
                    // No padding is removed here. The trailing zero bytes from encryption come out
                    // as NUL characters and are stripped below.
                    rjd.Padding = PaddingMode.None;
                    byte[] ba_cifrado = HexStringToByteArray(Encoding.UTF8.GetString(Convert.FromBase64String(texto)));
                    ICryptoTransform ict_dec = rjd.CreateDecryptor(rjd.Key, rjd.IV);
                    using (MemoryStream ms_dec = new MemoryStream(ba_cifrado))
                    {
                        using (CryptoStream cs_dec = new CryptoStream(ms_dec, ict_dec, CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs_dec))
                            {
                                string strAux = sr.ReadToEnd();
                                strAux = strAux.Replace("\0", ""); //borra ceros añadidos al final
                                strResult = Encoding.UTF8.GetString(Convert.FromBase64String(strAux));//decodifico base64 encode
                            }
                        }
                    }
                }
            }
            return strResult;
        }


        /// <summary>
        /// Produces a 16-character string from letters and digits.
        /// </summary>
        public static string GenerateRandomString()
        {
            return GenerateRandomString(16);
        }
        /// <summary>
        /// Each character is a random 32-bit value modulo 62, so it is one of A-Z, 0-9 or a-z. A
        /// size of zero or less gives an empty string.
        /// </summary>
        public static string GenerateRandomString(int StringSize)
        {
            System.Security.SecureString ss = new System.Security.SecureString();
            char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz".ToCharArray();

            System.Threading.Thread.Sleep(1);

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < StringSize; i++)
                {
                    rng.GetBytes(buffer);
                    int numchar = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length);
                    ss.AppendChar(chars[numchar]);
                }
            }

            ss.MakeReadOnly();
            return SecureStringToString(ss);
        }

        /// <summary>
        /// Produces uppercase hex with two characters per byte and no separators. For example,
        /// {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// Expects an even number of hex digits. With an odd length, Substring on the last single
        /// digit throws. Null also throws.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }



        /// <summary>
        /// Copies the secure string into an unmanaged BSTR and then into a managed string. The BSTR
        /// is always freed in the finally block, and a failed copy gives an empty string.
        /// </summary>
        private static string SecureStringToString(System.Security.SecureString valor)
        {
            string str_retorno = "";
            IntPtr texto = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(valor);
            try
            {
                str_retorno = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(texto);
            }
            catch
            {
                str_retorno = "";
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeBSTR(texto);
            }

            return str_retorno;
        }
    }
}
