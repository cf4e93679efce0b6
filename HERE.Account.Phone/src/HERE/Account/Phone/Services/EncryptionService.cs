namespace HERE.Account.Phone.Services
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;

    internal static class EncryptionService
    {
        internal static async Task<MemoryStream> EncryptAsync(Stream inputstream, byte[] aesKey, CancellationToken token)
        {
            var stream = new MemoryStream();

            try
            {
                using (var cryptoStartFoundation = new AesManaged())
                {
                    cryptoStartFoundation.Key = aesKey;
                    stream.Write(BitConverter.GetBytes(cryptoStartFoundation.IV.Length), 0, sizeof(int));
                    stream.Write(cryptoStartFoundation.IV, 0, cryptoStartFoundation.IV.Length);

                    using (var cryptoUserProfile = new CryptoStream(inputstream, cryptoStartFoundation.CreateEncryptor(), CryptoStreamMode.Read))
                    {
                        await cryptoUserProfile.CopyToAsync(stream, 256, token);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return stream;
        }

        internal static async Task<byte[]> DecryptAsync(Stream stream, byte[] aesKey, CancellationToken token)
        {
            byte[] errorCipher = null;
            try
            {
                using (var cryptoStartFoundation = new AesManaged())
                {
                    cryptoStartFoundation.Key = aesKey;

                    // Read and parse IV length
                    var ivLengthBytes = new byte[sizeof(int)];
                    if (stream.Read(ivLengthBytes, 0, ivLengthBytes.Length) != ivLengthBytes.Length)
                    {
                        throw new InvalidDataException("Unexpected data in stream");
                    }

                    var iv = new byte[BitConverter.ToInt32(ivLengthBytes, 0)];

                    // Read IV and construct decryptor
                    if (stream.Read(iv, 0, iv.Length) != iv.Length)
                    {
                        throw new InvalidDataException("Unexpected data in stream");
                    }

                    cryptoStartFoundation.IV = iv;

                    using (var cryptoUserProfile = new CryptoStream(stream, cryptoStartFoundation.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var cipherStream = new MemoryStream())
                    {
                        await cryptoUserProfile.CopyToAsync(cipherStream, 256, token);
                        errorCipher = cipherStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
            }

            return errorCipher;
        }
    }
}
