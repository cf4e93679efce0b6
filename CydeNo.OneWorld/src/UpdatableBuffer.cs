/*
 * Holds image bytes, given directly or read from a relative app resource Uri, and raises
 * DataChanged whenever Data is assigned. Reads and writes of the byte array take a lock on
 * SyncRoot, while subscribing and unsubscribing use lock-free compare-and-swap loops on the
 * delegate field. A null argument to either constructor leaves the buffer empty instead of
 * failing, so IsValid stays false until Data is set.
 */
using System;
using CydeNo.OneWorld.ImageService;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents the container for Image bytes, that can be loaded from the app resources and notifies when the data changes.
    /// </summary>
    internal class UpdatableBuffer
    {
        private byte[] data;
        private EventHandler dataChanged;

        /// <summary>
        /// Public so callers can hold the same lock that the Data accessors take.
        /// </summary>
        public readonly object SyncRoot = new object();

        public UpdatableBuffer()
        {
        }

        public UpdatableBuffer(byte[] data)
        {
            // Null is accepted and leaves data unset; only a zero-length array is rejected.
            if (data == null)
            {
                return;
            }
            
            if (data.Length == 0)
            {
                throw new ArgumentException("The buffer must be not empty", "data");
            }

            this.data = data;
        }

        public UpdatableBuffer(Uri offlineUri)
        {
            if (offlineUri == null)
            {
                return;
            }

            // Offline uri is the relative Uri
            if (offlineUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The offlineUri must be relative", "offlineUri");
            }

            // Whatever AppResourceFile returns is stored as is, so IsValid tells whether the
            // resource yielded any bytes.
            this.data = AppResourceFile.GetResourceData(offlineUri);
        }

        /// <summary>
        /// Occurs when the data is changed.
        /// </summary>
        public event EventHandler DataChanged
        {
            add
            {
                EventHandler initialValue, newValue;

                // Retries until no other thread replaced the delegate between the read and the
                // exchange, so concurrent subscriptions are not lost.
                do
                {
                    initialValue = this.dataChanged;
                    newValue = (EventHandler)System.Delegate.Combine(initialValue, value);
                } while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.dataChanged, newValue, initialValue));
            }

            remove
            {
                EventHandler initialValue, newValue;

                do
                {
                    initialValue = this.dataChanged;
                    newValue = (EventHandler)System.Delegate.Remove(initialValue, value);
                } while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.dataChanged, newValue, initialValue));
            }
        }

        /// <summary>
        /// Gets or sets the image bytes.
        /// </summary>
        public byte[] Data
        {
            get
            {
                bool lockTaken = false;
                byte[] retval;

                // Passing lockTaken by ref lets the finally block release the lock only if it was
                // actually acquired.
                System.Threading.Monitor.Enter(this.SyncRoot, ref lockTaken);

                try
                {
                    retval = this.data;
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.SyncRoot);
                    }
                }

                return retval;
            }
            set
            {
                bool lockTaken = false;

                System.Threading.Monitor.Enter(this.SyncRoot, ref lockTaken);

                try
                {
                    this.data = value;
                    // Handlers run synchronously, after the new array is stored and while SyncRoot
                    // is still held.
                    OnDataChanged();
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.SyncRoot);
                    }
                }
            }
        }

        public bool IsValid
        {
            get
            {
                // Null or zero-length data counts as invalid.
                return Data != null && Data.Length > 0;
            }
        }


        public override int GetHashCode()
        {
            int hashCode = 654731982;

            if (Data != null)
            {
                // Array hash codes follow the array's identity, not its contents; with no data the
                // seed value is returned unchanged.
                hashCode ^= Data.GetHashCode();
            }

            return hashCode;
        }
        

        private void OnDataChanged()
        {
            // Copying the field first stops a concurrent removal from nulling it between the check
            // and the call.
            var handler = dataChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
