/*
 * Keeps an in-process string-to-string secret store, mirrored to an encrypted file in a shared OEM
 * folder. The constructor starts a background load that merges the file into the static dictionary
 * and then sets a per-instance event. Add, Remove, Retrieve and Flush block on that event, so no
 * caller touches the vault before the load ends, and UpdateVaultAsync resets it so callers wait
 * again for a reload. Changes stay in memory until Flush snapshots the dictionary and hands it to
 * the set executor, which serializes, encrypts and writes it. File reads and writes are serialized
 * by one semaphore with a five-second wait, and the AES key is built on first use from the device
 * id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Info;
using HERE.Account.Common.Services;
using HERE.Common;
using HereAccountPhoneNative;

namespace HERE.Account.Phone.Services
{
    /// <summary>
    /// Implementation of the <see cref="IVaultService"/> for the Phone.
    /// </summary>
    /// <remarks>
    /// This implementation of the vault is used by the Account auth service. 
    /// In the Account service architecture, this implementation is required for services to be able to 
    /// communicate with web services. 
    /// </remarks>
    internal class VaultService : IVaultService
    {
        #region Constants and statics

        /// <remarks>
        /// It is desireable that all of our applications access the same peristant vault, and thus have a shared
        /// file name for the underlying file.
        /// IMPORTANT: do not change this file name without consulting the Technology Manager.
        /// </remarks>
        private const string VaultFileFileName = "HERE_Maps_Shared.bin";
        /// <summary>
        /// Bounds each wait for the semaphore; on timeout a read returns null and a write is
        /// skipped.
        /// </summary>
        private const int FileVaultTimeoutMs = 5000;
        /// <summary>
        /// Count of one, so at most one file read or write in this process touches the vault file
        /// at a time.
        /// </summary>
        private static readonly Semaphore VaultFileSemaphore = new Semaphore(1, 1);

        /// <remarks>
        /// The underlying dictionary storage for this vault service. These are statics in-process to avoid multithreaded issues.
        /// </remarks>
        private static readonly Dictionary<string, string> Vault = new Dictionary<string, string>();

        // Executor for setting the vault file data
        private static readonly LatestWinsTaskExecutor SetVaultLatestWinsExecutor = new LatestWinsTaskExecutor();

        // Executor for retrieving the vault file data
        private static readonly LatestWinsTaskExecutor GetVaultLatestWinsExecutor = new LatestWinsTaskExecutor();

        /// <summary>
        /// <see cref="ManualResetEvent"/> to avoid accessing <see cref="IVaultService"/> members before
        /// the <see cref="Vault"/> was initialized.
        /// </summary>
        private readonly ManualResetEvent _vaultInitializedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Built on the first AesKey access and then reused for every encrypt and decrypt.
        /// </summary>
        private static byte[] _aesKey = null;
        private static byte[] AesKey
        {
            get
            {
                if (_aesKey == null)
                {
                    CreateAesKey();
                }

                return _aesKey;
            }
        }

        /// <summary>
        /// Fills a 32-byte key from the leading bytes of the device unique id and takes the bytes
        /// the id does not cover from randomKeyData.
        /// </summary>
        private static void CreateAesKey()
        {
            byte[] randomKeyData = new byte[32];
            int loadedBytes = 0;
            _aesKey = new byte[32];

            try
            {
                byte[] devId = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];

                if (devId != null)
                {
                    // Caps the copy at the key length: a 20-byte id fills indexes 0 to 19, and a
                    // 40-byte id is cut to its first 32 bytes.
                    loadedBytes = Math.Min(devId.Length, _aesKey.Length);

                    for (int i = 0; i < loadedBytes; i++)
                    {
                        _aesKey[i] = devId[i];
                    }
                }
            }
            catch (Exception) { } // Swallow

            // Starts at loadedBytes so copied id bytes are kept; if the id is missing or its
            // lookup throws, loadedBytes is 0 and the whole key comes from randomKeyData.
            for (int i = loadedBytes; i < _aesKey.Length; i++)
            {
                _aesKey[i] = randomKeyData[i];
            }
        }

        #endregion

        /// <summary>
        /// Not awaited, so construction returns at once while the public members wait on the event
        /// until this load finishes.
        /// </summary>
        public VaultService()
        {
            // Fire and forget...
            Task.Run(() => UpdateVaultInBackgroundAsync());
        }

        /// <summary>
        /// Add a resource and its secret to the account vault.
        /// </summary>
        /// <param name="resource">The secure resource key used to access <paramref name="secret"/>.</param>
        /// <param name="secret">The secret data associated with the <paramref name="resource"/> to store in the vault.</param>
        public void Add(string resource, string secret)
        {
            _vaultInitializedEvent.WaitOne(); // Do not allow any inbound calls before the Vault was initialized
            
            // A null resource throws only after the wait; a null secret is accepted and later
            // written as an empty string.
            CheckResourceKey(resource);
            
            lock (Vault)
            {
                // The indexer overwrites an existing secret instead of throwing; the change exists
                // only in memory until Flush.
                Vault[resource] = secret;
            }
        }

        /// <summary>
        /// Remove a resource and its secret from the account vault.
        /// </summary>
        /// <param name="resource">The key used to access the secret in the vault.</param>
        public void Remove(string resource)
        {
            _vaultInitializedEvent.WaitOne(); // Do not allow any inbound calls before the Vault was initialized
            
            CheckResourceKey(resource);
            
            lock (Vault)
            {
                //Intentionally not trying to remove if the key doesn't exist.
                if (Vault.ContainsKey(resource))
                    Vault.Remove(resource);
            }
        }

        /// <summary>
        /// Retrieve the secret for the given secure <paramref name="resource"/>.
        /// </summary>
        /// <param name="resource">The key used to access the secret in the vault.</param>
        /// <returns>The secret in the vault, null if not found.</returns>
        public string Retrieve(string resource)
        {
            _vaultInitializedEvent.WaitOne(); // Do not allow any inbound calls before the Vault was initialized
            
            CheckResourceKey(resource);
            
            string retVal = null;

            lock (Vault)
            {
                // TryGetValue leaves retVal null for a missing key, which is what Retrieve then
                // returns.
                Vault.TryGetValue(resource, out retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Updates the Vault from the backing store
        /// </summary>
        /// <returns>an awaitable task</returns>
        public Task UpdateVaultAsync()
        {
            // Resetting first makes every later Add, Remove, Retrieve and Flush wait until this
            // reload sets the event again.
            _vaultInitializedEvent.Reset();
            // The reload merges file entries over the dictionary, so entries held only in memory
            // survive and file values win for shared keys.
            return UpdateVaultInBackgroundAsync();
        }

        /// <summary>
        /// Immediately flushes to persistent storage
        /// </summary>
        public void Flush()
        {
            // Waiting here keeps a flush from writing a file before the stored entries have been
            // merged in.
            _vaultInitializedEvent.WaitOne();
            
            Dictionary<string, string> vaultCopy;

            lock (Vault)
            {
                // Copies under the lock so serialization works on a snapshot while callers keep
                // changing the live dictionary.
                vaultCopy = Vault.ToDictionary(p => p.Key, p => p.Value);
            }

            // Not awaited: Flush returns before the file is written, and write failures never
            // reach the caller.
            SetVaultDataAsync(vaultCopy);
        }

        /// <summary>
        /// Runs the load on a pool thread; ConfigureAwait(false) keeps its continuations off the
        /// caller's context.
        /// </summary>
        private async Task UpdateVaultInBackgroundAsync()
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Retrieve vault data from the persistent storage; we'll merge that into the local dictionary.
                    var vaultData = await GetVaultDataAsync().ConfigureAwait(false);

                    // GetVaultDataAsync returns null when the semaphore wait times out, and the
                    // dictionary is then left unchanged.
                    if (vaultData != null)
                    {
                        lock (Vault)
                        {
                            // Merges rather than replaces: memory {a:1, b:2} plus file {a:9} gives
                            // {a:9, b:2}.
                            foreach (var key in vaultData.Keys)
                            {
                                Vault[key] = vaultData[key];
                            }
                        }
                    }
                }
                finally
                {
                    // Even if an exception is thrown during the block, we need to release the event so 
                    // further calls to the service will not block.
                    _vaultInitializedEvent.Set(); 
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Rejects only null; the same message is used for every caller.
        /// </summary>
        private static void CheckResourceKey(string resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", @"VaultService.Add() resource key cannot be null");
            }
        }

        /// <summary>
        /// Retrieves the value of the vault from persistent storage.
        /// </summary>
        /// <returns>vault file data</returns>
        private static Task<Dictionary<string, string>> GetVaultDataAsync()
        {
            // The token comes from GetVaultLatestWinsExecutor; the body checks it before the read
            // and again after the semaphore is released.
            return GetVaultLatestWinsExecutor.ExecuteAsync<Dictionary<string, string>>(cancellationToken =>
            {
                // We can perform a few cooperative cancellations, namely at the beginning and upon release of the 
                // semaphore.

                return Task.Run<Dictionary<string, string>>(async () =>
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    Dictionary<string, string> retVal = new Dictionary<string, string>();

                    try
                    {
                        // Retrieve the bytes from the file
                        byte[] vaultFileBytes = null;

                        // Timeout returns null, while a file that ReadData returns as null yields
                        // an empty dictionary, so the caller can tell the two apart.
                        if (VaultFileSemaphore.WaitOne(TimeSpan.FromMilliseconds(FileVaultTimeoutMs)))
                        {
                            try
                            {
                                // Read the vault data file
                                COemSharedFolder fileVaultAccess = new COemSharedFolder();
                                vaultFileBytes = fileVaultAccess.ReadData(VaultFileFileName);
                            }
                            finally
                            {
                                // Released in finally, so a throwing ReadData cannot leave the
                                // semaphore held and stall later reads and writes until their
                                // timeouts.
                                VaultFileSemaphore.Release();
                            }
                        }
                        else
                        {
                            // Timed out waiting for the semaphore lock
                            return null;
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        // If the vault has data, then read it
                        if (vaultFileBytes != null)
                        {
                            // Deserialize from the file (a record count followed by resource and secret pairs)
                            using (MemoryStream dataFileStream = new MemoryStream(vaultFileBytes))
                            {
                                // Decrypts the whole file with AesKey before parsing; any failure
                                // here lands in the catch-all below and an empty dictionary is
                                // returned.
                                byte[] decryptedBytes = await EncryptionService.DecryptAsync(dataFileStream, AesKey, cancellationToken);

                                using (MemoryStream vaultContent = new MemoryStream(decryptedBytes))
                                using (BinaryReader vaultReader = new BinaryReader(vaultContent))
                                {
                                    // The plaintext is a 32-bit count, then that many
                                    // length-prefixed key and value strings; {a:1} is count 1,
                                    // then "a", then "1".
                                    int vaultCount = vaultReader.ReadInt32();

                                    for (int i = 0; i < vaultCount; i++)
                                    {
                                        string key = vaultReader.ReadString();
                                        string value = vaultReader.ReadString();

                                        // Add throws on a repeated key, so parsing stops and the
                                        // catch-all returns the entries read before it.
                                        retVal.Add(key, value);
                                    }
                                }
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Disposal and cancellation reach the executor; every other exception is
                        // swallowed and retVal is returned as it stands.
                        throw;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception) { } // Swallow all other issues

                    return retVal;
                }, cancellationToken);

            }, null);
        }

        /// <summary>
        /// Sets the value of the vault to persistent storage. On platforms that only have one security mechanism this code may 
        /// not be portable.
        /// </summary>
        /// <param name="data"> vault file data to store</param>
        private static void SetVaultDataAsync(Dictionary<string, string> data)
        {
            // A null snapshot writes nothing and leaves the file as it is.
            if (data == null)
            {
                return;
            }

            // The task from ExecuteAsync is not awaited, so this method returns before anything is
            // encrypted or written.
            SetVaultLatestWinsExecutor.ExecuteAsync(cancellationToken =>
            {
                return Task.Run(async () =>
                {
                    try
                    {
                        // We can perform a few cooperative cancellations, namely at the beginning and between the lock.
                        cancellationToken.ThrowIfCancellationRequested();

                        // Serialize the record count and each record to a memory stream
                        using (MemoryStream dataFileStream = new MemoryStream())
                        {
                            using (BinaryWriter vaultWriter = new BinaryWriter(dataFileStream))
                            {
                                // The count goes first so GetVaultDataAsync knows how many pairs
                                // to read back.
                                vaultWriter.Write(data.Count);

                                foreach (string key in data.Keys)
                                {
                                    string value = data[key];

                                    vaultWriter.Write(key);
                                    // A null secret is stored as an empty string, so after a
                                    // reload it comes back empty, not null.
                                    vaultWriter.Write(value ?? string.Empty);
                                }

                                // The writer is flushed into the stream, and the position is reset
                                // to 0 so encryption reads from the start rather than from the
                                // end.
                                vaultWriter.Flush();

                                dataFileStream.Position = 0;
                                MemoryStream encryptedStream =
                                    await EncryptionService.EncryptAsync(dataFileStream, AesKey, cancellationToken);

                                using (encryptedStream)
                                {
                                    // Encryption happens before the semaphore is taken, so the
                                    // lock covers only the file write.
                                    byte[] encryptedBytes = encryptedStream.ToArray();

                                    // On timeout the snapshot is dropped without a retry and the
                                    // file keeps its earlier content.
                                    if (VaultFileSemaphore.WaitOne(TimeSpan.FromMilliseconds(FileVaultTimeoutMs)))
                                    {
                                        try
                                        {
                                            // Create the vault data file and write it
                                            COemSharedFolder fileVaultAccess = new COemSharedFolder();
                                            fileVaultAccess.WriteData(VaultFileFileName, encryptedBytes);
                                        }
                                        finally
                                        {
                                            VaultFileSemaphore.Release();
                                        }
                                    }
                                    else
                                    {
                                        // Timed out waiting for the semaphore lock
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // As in the read path, disposal and cancellation propagate while every
                        // other failure is dropped without notice.
                        throw;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception) { } // Swallow all other issues
                }, cancellationToken);

            }, null);
        }
    }
}
