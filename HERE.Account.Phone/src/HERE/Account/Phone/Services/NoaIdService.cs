/*
 * Reads a signed-in account that another component stores in an OEM shared folder and turns it
 * into a Model.Account. GetSignedInNoaAccount drives the chain: LoadAccountData reads the
 * encrypted Base64 text, and GenerateEncryptionKey gets the device IMEI through GetImei. It
 * exchanges the IMEI for a key with the native shared-folder object, and Decrypt turns the text
 * back into a separator-delimited record. Both the key and the parsed account are cached on the
 * instance, so later calls skip the native work. A failure leaves the caches empty and is retried
 * on the next call.
 */
namespace HERE.Account.Phone.Services
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using HERE.Account.Model;
    using HereAccountPhoneNative;
    using NokiaAnalyticsNative;

    internal class NoaIdService
    {
        private const string UserFilePath = @"C:\Data\Shareddata\Oem\Public\Nokia\NoA\sso_share";

        /// <summary>
        /// The record is split on this literal; PartUserId and PartUserCountry are zero-based
        /// indexes into the resulting parts.
        /// </summary>
        private const string UserDataSeparator = "__:<->:__";
        private const int PartUserId = 2;
        private const int PartUserCountry = 7;

        /// <summary>
        /// Cached key bytes; they stay null until the native call returns a non-empty key, so a
        /// failed lookup is repeated on the next call.
        /// </summary>
        private byte[] _uniqueId;
        private COemSharedFolder _sharedfolder;

        private Model.Account _noaAccount;

        public NoaIdService()
        {
            this._sharedfolder = new COemSharedFolder();
        }

        /// <summary>
        /// Returns null rather than throwing when there is no data, no key, too few fields or any
        /// exception; only a successful parse is cached.
        /// </summary>
        public async Task<Model.Account> GetSignedInNoaAccount(CancellationToken cancellationToken)
        {
            if (this._noaAccount != null)
            {
                return this._noaAccount;
            }

            try
            {
                // Load and decrypt the saved data.
                var loadedData = await this.LoadAccountData(cancellationToken);
                if (loadedData == null)
                {
                    return null;
                }

                var accountInformationArray = loadedData.Split(new[] { UserDataSeparator }, StringSplitOptions.None);

                // We only check for a supplied user ID, because this service doesn't generate anything by itself and the user ID can never be null.
                if (accountInformationArray.Length <= PartUserId)
                {
                    return null;
                }

                this._noaAccount = new Model.Account()
                {
                    UserId = accountInformationArray[PartUserId],
                    UserCountry = accountInformationArray.Length > PartUserCountry ? accountInformationArray[PartUserCountry] : null
                };

                return this._noaAccount;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<string> LoadAccountData(CancellationToken cancellationToken)
        {
            int recievedBuffferSize;
            int recievedDataSize;
            var encryptedData = this._sharedfolder.ReadNoaData(UserFilePath, -1, out recievedBuffferSize, out recievedDataSize);

            // A null key returns null here, so the data never reaches Decrypt's branch that passes
            // the input through unchanged.
            var key = await this.GenerateEncryptionKey(cancellationToken);

            return key == null ? null : Decrypt(encryptedData, key);
        }

        /// <summary>
        ///     Don't ask why NoA uses it's standalone service to create the key / why it can do it so much easier than a normal
        ///     app. It just can.
        /// </summary>
        private async Task<byte[]> GenerateEncryptionKey(CancellationToken cancellationToken)
        {
            try
            {
                if (this._uniqueId == null)
                {
                    var imei = await this.GetImei(cancellationToken);
                    if (string.IsNullOrEmpty(imei))
                    {
                        return null;
                    }

                    int recievedBufferSize;
                    int recievedDataSize;
                    // The IMEI string is exchanged for key text whose UTF-8 bytes become the AES
                    // key; Decrypt uses only the first 16 of them.
                    var uniqueId = this._sharedfolder.GetNoaKey(imei, imei.Length, out recievedBufferSize, out recievedDataSize);
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        this._uniqueId = Encoding.UTF8.GetBytes(uniqueId);
                    }
                }
            }
            catch (Exception)
            {
            }

            return this._uniqueId;
        }

        /// <summary>
        /// Decodes the Base64 text and AES-decrypts it with the first 16 key bytes. A null key
        /// returns the input unchanged, null or empty input returns an empty string, and bad Base64
        /// or bad padding returns null.
        /// </summary>
        internal static string Decrypt(string encryptedData, byte[] key)
        {
            if (key == null)
            {
                return encryptedData;
            }

            var decryptedData = string.Empty;
            var encryptionKey = new byte[16];
            // The key needs at least 16 bytes; this copy runs outside the try, so a shorter key
            // throws to the caller, where GetSignedInNoaAccount's catch turns it into null.
            for (var i = 0; i < 16; i++)
            {
                encryptionKey[i] = key[i];
            }

            try
            {
                if (!string.IsNullOrEmpty(encryptedData))
                {
                    using (var aesEncryption = new AesManaged())
                    {
                        aesEncryption.Key = encryptionKey;
                        aesEncryption.IV = aesEncryption.Key;
                        var decryptor = aesEncryption.CreateDecryptor(aesEncryption.Key, aesEncryption.IV);

                        using (var memoryStream = new System.IO.MemoryStream(Convert.FromBase64String(encryptedData)))
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        using (var streamReader = new System.IO.StreamReader(cryptoStream))
                        {
                            decryptedData = streamReader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return decryptedData;
        }

        /// <summary>
        /// Bridges the native event to a Task: the IMEIRetrieved handler completes the task with
        /// the IMEI and shuts the native object down, and cancellation marks the task cancelled.
        /// </summary>
        private Task<string> GetImei(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<string>();

            using (cancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                var cellCore = Cellcore.Factory();
                cellCore.IMEIRetrieved += (s, ea) =>
                {
                    tcs.TrySetResult(cellCore.GetIMEI());
                    cellCore.Shutdown();
                };

                // The handler is attached before this call, so an event raised during the fetch is
                // not missed.
                cellCore.FetchOnlyIMEI();

                return tcs.Task;
            }
        }
    }
}
