/*
 * Encrypts a stream with AES into a self-describing layout and reverses it. EncryptAsync writes a
 * four-byte length prefix, then the randomly generated IV, then the ciphertext into a new
 * MemoryStream. DecryptAsync reads the same prefix and IV back before decrypting the rest. The two
 * methods must therefore agree on this layout and on the key.
 */
namespace HERE.Account.Phone.Services
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;

    internal static class EncryptionService
    {
        /// <summary>
        /// The returned stream is left positioned at its end after the copy, so the caller must
        /// rewind it before reading; the caller owns it and must dispose it.
        /// </summary>
        internal static async Task<MemoryStream> EncryptAsync(Stream inputstream, byte[] aesKey, CancellationToken token)
        {
            var stream = new MemoryStream();

            try
            {
                using (var aes = new AesManaged())
                {
                    aes.Key = aesKey;
                    // BitConverter uses the machine's byte order, so for a 16-byte IV the prefix
                    // is four bytes holding 16; DecryptAsync reads it back with the same
                    // converter, so both ends must share that byte order.
                    stream.Write(BitConverter.GetBytes(aes.IV.Length), 0, sizeof(int));
                    stream.Write(aes.IV, 0, aes.IV.Length);

                    // Read mode pulls plaintext from inputstream through the encryptor, and the
                    // final padded block is emitted when the copy reaches the end of the input;
                    // disposing the CryptoStream also disposes inputstream.
                    using (var cryptoStream = new CryptoStream(inputstream, aes.CreateEncryptor(), CryptoStreamMode.Read))
                    {
                        await cryptoStream.CopyToAsync(stream, 256, token);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return stream;
        }

        /// <summary>
        /// Every exception is caught below, so this returns null instead of throwing when the
        /// header is short, the key is wrong, the padding fails or the token is cancelled.
        /// </summary>
        internal static async Task<byte[]> DecryptAsync(Stream stream, byte[] aesKey, CancellationToken token)
        {
            byte[] decryptedBytes = null;
            try
            {
                using (var aes = new AesManaged())
                {
                    aes.Key = aesKey;

                    // Read and parse IV length
                    var ivLengthBytes = new byte[sizeof(int)];
                    if (stream.Read(ivLengthBytes, 0, ivLengthBytes.Length) != ivLengthBytes.Length)
                    {
                        throw new InvalidDataException("Unexpected data in stream");
                    }

                    // The IV length comes from the stream itself; assigning an IV whose length is
                    // not the AES block size throws, and the catch turns that into a null result.
                    var iv = new byte[BitConverter.ToInt32(ivLengthBytes, 0)];

                    // Read IV and construct decryptor
                    if (stream.Read(iv, 0, iv.Length) != iv.Length)
                    {
                        throw new InvalidDataException("Unexpected data in stream");
                    }

                    aes.IV = iv;

                    using (var cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var decryptedStream = new MemoryStream())
                    {
                        await cryptoStream.CopyToAsync(decryptedStream, 256, token);
                        decryptedBytes = decryptedStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
            }

            return decryptedBytes;
        }
    }
}
