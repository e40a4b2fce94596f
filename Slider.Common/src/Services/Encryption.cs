/*
 * Provides two character-wise XOR transforms behind a singleton. Encrypt XORs each password
 * character with the email's length, and Decrypt XORs each character with a 16-bit key. Because
 * XOR with the same value twice restores the input, each transform also undoes itself. Both build
 * their result by string concatenation, one character at a time.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Slider.Common.Services
{
    public class Encryption
    {
        public Encryption()
        {
        }

        public class Cryptograph
        {
            private static readonly object syncRoot = new object();
            private static volatile Cryptograph instance;

            private Cryptograph()
            {
            }

            public static Cryptograph Instance
            {
                get
                {
                    if (instance == null)
                        lock (syncRoot)
                        {
                            instance = new Cryptograph();
                        }

                    return instance;
                }
            }

            public string Encrypt(string password, string email)
            {
                // A null password or email returns an empty string instead of throwing.
                if (password == null || email == null)
                    return string.Empty;

                return Encryption(password, email);
            }

            public string Decrypt(string value, ushort key)
            {
                return value == null ? null : EncodeDecrypt(value, key);
            }

            private static string Encryption(string password, string email)
            {
                var length = email.Length;
                var result = "";
                for (var j = 0; j < password.Length; j++)
                {
                    // Example: with a five-character email, 'a' (97) XOR 5 gives 100, which is
                    // 'd'.
                    result += ((char)(Ord(password[j]) ^ length)).ToString();
                }

                return result;
            }

            private static int Ord(char ch)
            {
                return ch;
            }

            private static string EncodeDecrypt(string str, ushort secretKey)
            {
                var charsOfString = str.ToArray();
                var modifiedString = "";

                foreach (var character in charsOfString)
                {
                    modifiedString += TopSecret(character, secretKey).ToString();
                }

                return modifiedString;
            }

            private static char TopSecret(char character, ushort secretKey)
            {
                // Both operands fit in 16 bits, so the XOR result always fits back into a char
                // without loss.
                character = (char)(character ^ secretKey);
                return character;
            }
        }
    }
}
