/*
 * Runs queued downloaders in arrival order, with at most four running at once. AddToDownloadList
 * queues one and DownloadCompleted frees a slot, and both then call TriggerDownloads, which starts
 * waiting downloaders on the thread pool while slots remain. Each finished downloader must be
 * reported through DownloadCompleted, or its slot stays taken.
 */
using System;
using System.Collections.Generic;

namespace CydeNo.OneWorld
{
    internal class DownloadScheduler
    {
        private const int SimultaneousTasks = 4;
        private readonly object syncRoot = new object();

        private readonly List<HttpClient> pendingDownloads = new List<HttpClient>();
        private readonly List<HttpClient> ongoingDownloads = new List<HttpClient>();

        internal void DownloadCompleted(HttpClient downloader)
        {
            lock (syncRoot)
            {
                ongoingDownloads.Remove(downloader);
                TriggerDownloads();
            }
        }

        internal void AddToDownloadList(HttpClient downloader)
        {
            lock (syncRoot)
            {
                pendingDownloads.Add(downloader);
                TriggerDownloads();
            }
        }

        private void TriggerDownloads()
        {
            lock (syncRoot)
            {
                // With three running and five waiting, one more starts and four keep waiting.
                while ((SimultaneousTasks - ongoingDownloads.Count) > 0 && pendingDownloads.Count > 0)
                {
                    HttpClient downloader = pendingDownloads[0];
                    pendingDownloads.RemoveAt(0);
                    ongoingDownloads.Add(downloader);
                    Windows.System.Threading.ThreadPool.RunAsync(handle => downloader.TriggerDownload());
                }
            }
        }        
    }
}
