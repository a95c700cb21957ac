/*
 * Encrypts a string with AES into Base64 text and decrypts such text back, using a key and IV
 * built from the same fixed ASCII literals in both methods, so the two stay inverse only while
 * those literals match. Both methods return an empty string for null or empty input and for any
 * exception, which is logged through MSIInstallerLog, so a caller cannot tell a failure from empty
 * input.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RPCMSI
{
    class RPCRegitryAPIs
    {
        /// <summary>
        /// AesCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the ciphertext is
        /// the UTF-8 text rounded up to the next 16-byte block; a 5-character ASCII key gives 16
        /// encrypted bytes and 24 Base64 characters.
        /// </summary>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string hostkey = string.Empty;
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    // AES accepts only 16-, 24- or 32-byte keys and a 16-byte IV; any other length
                    // makes CreateEncryptor throw, which ends in the catch below.
                    byte[] EncryptionKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES_XXX");
                    byte[] EncryptionIV = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");

                    byte[] encrypted;

                    // Create an AesCryptoServiceProvider object  
                    // with the specified key and IV. 
                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform encryptor = aesAlg.CreateEncryptor(EncryptionKey, EncryptionIV);

                        // Create the streams used for encryption.
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    //Write all data to the stream.
                                    swEncrypt.Write(plainText);
                                }
                                // Read only after the writer is disposed: disposing it closes the
                                // CryptoStream, which writes the final padded block, and
                                // MemoryStream.ToArray still works on the closed stream.
                                encrypted = msEncrypt.ToArray();
                            }
                        }
                    }

                    // Return the encrypted bytes as Base64. 
                    hostkey = Convert.ToBase64String(encrypted);
                }
                catch (Exception ex)
                {
                    MSIInstallerLog.WriteLogFile("Exception @ AesHostKeyEncrypt ["+ex.ToString()+"]");
                }
            }
            return hostkey;
        }

        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string hostkey = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    byte[] encrypted = Convert.FromBase64String(encryptedHostkey);

                    // Must match the literals in AesHostKeyEncrypt byte for byte, or decryption
                    // fails and an empty string is returned.
                    byte[] DecryptionKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES_XXX");
                    byte[] DecryptionIV = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");

                    // Declare the array used to hold 
                    // the decrypted bytes.
                    byte[] decryptedB;

                    // Create an AesCryptoServiceProvider object  
                    // with the specified key and IV. 
                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    {

                        // Create a decryptor to perform the stream transform.
                        ICryptoTransform decryptor = aesAlg.CreateDecryptor(DecryptionKey, DecryptionIV);

                        // Create the streams used for decryption.
                        using (MemoryStream msDecrypt = new MemoryStream(encrypted))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the ciphertext, which PKCS7 padding
                                // always makes longer than the plaintext, so bytes past the
                                // decrypted text stay zero.
                                decryptedB = new Byte[encrypted.Length];
                                csDecrypt.Read(decryptedB, 0, decryptedB.Length);
                            }

                        }
                    }

                    // Decodes as UTF-8 to match StreamWriter's default encoding, then drops the
                    // zero bytes; for a 5-byte plaintext in a 16-byte buffer, 11 NUL characters
                    // are trimmed.
                    hostkey = Encoding.UTF8.GetString(decryptedB, 0, decryptedB.Length).TrimEnd('\0');
                }
                catch (Exception ex)
                {
                    MSIInstallerLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return hostkey;
        }
    }
}
