/*
 * Encrypts and decrypts strings with Rijndael, using the UTF-8 bytes of the key string as the key.
 * The output is Base64 with the IV stored in front of the ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace BellaVan{
	public class StringCipher{

		public static string Encrypt(string plainText, string KEY) {
			if (plainText == null || plainText.Length <= 0) {
				throw new ArgumentNullException ("plainText");
			}
			byte[] encrypted;
			using (Rijndael aesAlg = Rijndael.Create()) {
				// The key's UTF-8 length must be a valid Rijndael key size, and a 32-character
				// ASCII passphrase gives 32 bytes.
				aesAlg.Key = Encoding.UTF8.GetBytes (KEY);
				ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
				using (MemoryStream msEncrypt = new MemoryStream()) {
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
							// The random IV is written first, so Decrypt can read it back.
							msEncrypt.Write (aesAlg.IV, 0, aesAlg.IV.Length);
							swEncrypt.Write(plainText);               
						}
						// Read after the writer is disposed, which flushes the final padded block,
						// and ToArray still works on a closed MemoryStream.
						encrypted = msEncrypt.ToArray();
					}
				}
			}
			return Convert.ToBase64String (encrypted);
		}

		public static string Decrypt(string cipherText, string KEY) {
			if (cipherText == null || cipherText.Length <= 0) {
				throw new ArgumentNullException ("cipherText");
			}
			string plaintext = null;
			using (Rijndael aesAlg = Rijndael.Create()) {
				aesAlg.Key = Encoding.UTF8.GetBytes (KEY);
				byte[] cipherTextBytes = Convert.FromBase64String (cipherText);		
				using (MemoryStream msDecrypt = new MemoryStream(cipherTextBytes)) {
					// The first 16 bytes are the IV, matching the default 128-bit block size.
					byte[] iv = new byte[16];
					msDecrypt.Read (iv, 0, iv.Length);
					aesAlg.IV = iv;
					ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
						using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
							plaintext = srDecrypt.ReadToEnd ();
						}
					}
				}
			}
			return plaintext;
		}
	} 
}
