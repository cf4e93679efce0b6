/*
 * Fetches the bytes at Uri through a shared static DownloadScheduler. DownloadDataAsync hands the
 * client to the scheduler and returns a task, and TriggerDownload starts the actual request.
 * Outcomes are reported as the task's result rather than as faults: the body bytes on success, or
 * null when the request fails, when the body length doesn't match Content-Length, or when Abort or
 * the Timeout fires first. syncRoot guards the abort flag, the timer and the request across the
 * timer thread, the response callback and callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CydeNo.OneWorld {
    class HttpClient {


        /// <summary>
        /// In milliseconds, used as both the due time and the period of the timeout timer.
        /// </summary>
        public const uint DefaultTimeout = 5000;

        public HttpClient()
        {
            Timeout = DefaultTimeout;
        }


        public Uri Uri 
        { 
            get; 
            set; 
        }

        public uint Timeout
        {
            get;
            set;
        }

        public virtual Task<byte[]> DownloadDataAsync() 
        {
            // The returned task is the one that the response callback or Abort completes.
            HttpClient.DownloadScheduler.AddToDownloadList(this);           
            return this.taskCompletionSource.Task; 
        }

        public virtual void Abort() 
        {
            lock (this.syncRoot)
            {
                // Repeated aborts are no-ops.
                if (this.aborted)
                    return;

                // The flag is set before webRequest.Abort so the callback recognises the resulting
                // RequestCanceled error and doesn't set a second result.
                this.aborted = true;
                this.CancelTimeoutTimer();
                if (this.webRequest != null)
                    this.webRequest.Abort();

                this.taskCompletionSource.TrySetResult(null); 
            }
        }

        internal virtual void TriggerDownload()
        {
            lock (this.syncRoot)
            {
                // If Abort ran before the request started, the task already holds null and the
                // network call is skipped.
                if (this.aborted)
                    return;

                this.timeoutTimer = new Timer(this.OnTimeout);
                // Fires once Timeout milliseconds have passed; OnTimeout disposes the timer before
                // aborting.
                this.timeoutTimer.Change(Timeout, Timeout);
                this.webRequest = (HttpWebRequest)WebRequest.Create(this.Uri);
                // The request object travels as the async state so the callback can end it.
                this.webRequest.BeginGetResponse(ReadWebRequestCallback, this.webRequest);
            }
        }

        private void ReadWebRequestCallback(IAsyncResult ar)
        {
            // A response has arrived, so the timer is stopped and the scheduler is notified before
            // the body is read.
            this.CancelTimeoutTimer();
            HttpClient.DownloadScheduler.DownloadCompleted(this);

            // Reading runs under the same lock as Abort, so an abort can't interleave with
            // completing the task.
            lock(this.syncRoot)
            using (var bitmapMemoryStream = new MemoryStream())
            {
               
                var request = (HttpWebRequest)ar.AsyncState;
                HttpWebResponse response = null;

                long contentLength = 0;

                try
                {
                    response = (HttpWebResponse)request.EndGetResponse(ar);

                    contentLength = response.ContentLength;
                    using (var bitmapStream = response.GetResponseStream())
                    {
                        bitmapStream.CopyTo(bitmapMemoryStream);
                    }
                }
                catch (WebException e)
                {
                    // A cancellation caused by Abort returns silently because Abort already set a
                    // null result. Any other web error falls through with a length of 0.
                    if (e.Status == WebExceptionStatus.RequestCanceled && this.aborted)
                        return;

                    contentLength = 0;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }

                // Accepted only when a positive Content-Length equals the bytes read; an unknown
                // length (-1), an empty body or a short read gives null. A header of 1000 with
                // 1000 bytes read yields the array, while 999 bytes yields null.
                byte[] responseData = (contentLength == bitmapMemoryStream.Length && contentLength > 0)
                    ? bitmapMemoryStream.ToArray() : null;

                this.taskCompletionSource.TrySetResult(responseData);
            }
        }

        private void OnTimeout(object state)
        {
            this.CancelTimeoutTimer();
            this.Abort();
        }

        private void CancelTimeoutTimer()
        {
            lock (this.syncRoot)
            {
                if (this.timeoutTimer != null)
                {
                    this.timeoutTimer.Dispose();
                    this.timeoutTimer = null;
                }
            }
        }
        private readonly object syncRoot = new object();
        private readonly TaskCompletionSource<byte[]> taskCompletionSource = new TaskCompletionSource<byte[]>();
        private static readonly DownloadScheduler DownloadScheduler = new DownloadScheduler();
        private Timer timeoutTimer;
        private HttpWebRequest webRequest;
        private bool aborted;

    }
}
