/*
 * Holds a single MCC value as an int? cached in memory and persisted as one line of text in a file
 * named mcc under a fixed folder. The getter reads the file only while the cache is empty, and the
 * setter updates the cache and writes through. Every file access blocks on the asynchronous
 * storage calls.
 */
using System;
using System.IO;
using Drive.Services.Interfaces;
using Windows.Storage;

namespace Drive.Services
{
    // Component used to store MCC on local file system
    internal class MccStorage : IMccStorage
    {
        private const string OEM_FOLDER_PATH = @"c:\data\shareddata\oem\public";
        private const string MCC_FILE_NAME = "mcc";
        private const int securityKey = 777;
        private int? mcc;

        public int? Mcc
        {
            get
            {                
                // An empty or unparsable file leaves the cache null, so each get repeats the file
                // read until a value is stored.
                if (!this.mcc.HasValue)
                {                 
                    ActOnMCCStream(ReadMCC);
                }

                return this.mcc;
            }
            set
            {
                this.mcc = value;
                // Setting null clears the cache but writes nothing, so the next get reloads
                // whatever the file still holds.
                ActOnMCCStream(WriteMCC);
            }
        }

        public void DeleteSavedMcc()
        { 
            var storageFolder = StorageFolder.GetFolderFromPathAsync(OEM_FOLDER_PATH).AsTask().Result;            
            // Any failure finding or deleting the file is ignored, so the cache is cleared even
            // when no file exists; a failure getting the folder is not caught.
            try
            {
                var storageFile = storageFolder.GetFileAsync(MCC_FILE_NAME).AsTask().Result;
                storageFile.DeleteAsync().AsTask().Wait();
            }
            catch(Exception)
            {
            }

            this.mcc = null;
        }

        private static void ActOnMCCStream(Action<Stream> act)
        {
            var storageFolder = StorageFolder.GetFolderFromPathAsync(OEM_FOLDER_PATH).AsTask().Result;                    
            // OpenIfExists creates an empty file when none exists, so a first read finds no line
            // rather than failing.
            var storageFile = storageFolder.CreateFileAsync(MCC_FILE_NAME, CreationCollisionOption.OpenIfExists).AsTask().Result;                    
            using (var inStream = storageFile.OpenAsync(FileAccessMode.ReadWrite).AsTask().Result)
            using (var stream = inStream.AsStream())
            {
                act(stream);
            }
        }

        private void WriteMCC(Stream stream)
        {
            if (this.mcc.HasValue)
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // The value is XORed with securityKey and written as decimal text; ReadMCC
                    // XORs with the same key, which restores the value.
                    writer.WriteLine(this.mcc.Value ^ securityKey);
                }
            }
        }

        private void ReadMCC(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                var dataString = reader.ReadLine();
                int mcc;
                if (int.TryParse(dataString, out mcc))
                {
                    this.mcc = mcc ^ securityKey;
                }
            }
        }
    }
}
