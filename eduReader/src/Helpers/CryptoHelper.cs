/*
 * Encrypts and decrypts password strings with BouncyCastle AES, using a key string set in the
 * static constructor; the ciphertext travels as Base64 of the padded cipher output.
 */
using System;
using System.Text;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

using Org.BouncyCastle.Crypto.Paddings;


namespace eduReader.Helpers
{
	/// <summary>
	/// Encryption helper using AES with a key stored within the library
	/// </summary>
	static class CryptoHelper
	{
        private static readonly Encoding _encoding;
        private static PaddedBufferedBlockCipher _cipher;

		static readonly string PassKey;

		static CryptoHelper()
		{
            PassKey = "PLACEHOLDER_KEY_32_CHARACTERS_00";
			_encoding = Encoding.UTF8;
		}

		public static string EncryptPassword(string Password)
		{
			return Encrypt(Password, PassKey);
		}

		public static string DecryptPassword(string Password)
		{
			return Decrypt(Password, PassKey);
		}

        private static string Encrypt(string plain, string key)
        {
            return Convert.ToBase64String(BouncyCastleCrypto(true, _encoding.GetBytes(plain), key));
        }

        private static string Decrypt(string cipher, string key)
        {
            // Malformed Base64 throws FormatException, and input whose length or padding does not
            // check out makes DoFinal throw.
            var textBytes = BouncyCastleCrypto(false, Convert.FromBase64String(cipher), key);
            return _encoding.GetString(textBytes, 0, textBytes.Length);
        }

        private static byte[] BouncyCastleCrypto(bool forEncrypt, byte[] input, string key)
        {
            // A new cipher is built on each call, so no buffered state carries over from one call
            // to the next; PaddedBufferedBlockCipher pads with PKCS7 by default.
            _cipher = new PaddedBufferedBlockCipher(new AesEngine());
            // AES accepts only 16-, 24- or 32-byte keys, so the UTF-8 encoded key must have one of
            // those lengths or Init throws.
            byte[] keyByte = _encoding.GetBytes(key);

            _cipher.Init(forEncrypt, new KeyParameter(keyByte));
            return _cipher.DoFinal(input);
        }
    }
}
