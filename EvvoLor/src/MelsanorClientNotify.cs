/*
 * Obtains a Windows Phone push notification channel and records its URI as a
 * NotificationSubscriber, first in the client's local store and then remotely, reporting the
 * outcome to the caller's callback. AcquirePushNotificationChannelAsync reuses an existing channel
 * that still has a URI. Otherwise it opens a new one and waits for the ChannelUriUpdated event.
 * Both paths end in ProcessNotificationSubscriber, which tries a remote Update, falls back to a
 * remote Register, and wraps the response with CopyResponse. The channel, its name and its URI are
 * static, so every instance shares them.
 */
using System;
using EvvoLor.DataModel;
using EvvoLor.Utility;
using EvvoLor.Debug;
using EvvoLor.Dispatch;
using Microsoft.Phone.Notification;
using System.Windows;


namespace EvvoLor
{
    public class ScbeClientNotify
    {
        public ScbeClientNotify(ScbeClient client, string emailAddress, string language, string phone, Action<ScbeNotificationResponse> callback)
        {
            this.Client = client;
            this.EmailAddress = emailAddress;
            this.Language = language;
            this.Phone = phone;
            this.Callback = callback;
        }

        internal ScbeClient Client { get; set; }
        internal Action<ScbeNotificationResponse> Callback { get; set; }
        internal string EmailAddress { get; set; }
        internal string Language { get; set; }
        internal string Phone { get; set; }
        /// <summary>
        /// Not assigned anywhere in this class; whatever value it holds is the name used to find or
        /// create the channel and the second half of the subscriber id.
        /// </summary>
        internal static string ChannelName { get; set; }
        internal static string ChannelUri { get; set; }
        internal static HttpNotificationChannel PushChannel { get; set; }
        
        internal void AcquirePushNotificationChannelAsync()
        {
            // Try to find the push channel.
            PushChannel = HttpNotificationChannel.Find(ChannelName);
            if(PushChannel != null)
            {
                // A found channel with no URI or a Disconnected status is unhooked and disposed,
                // so the code below treats it as missing and opens a fresh one.
                if(PushChannel.ChannelUri == null || PushChannel.ConnectionStatus == ChannelConnectionStatus.Disconnected)
                {
                    PushChannel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                    PushChannel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
                    PushChannel.Dispose();
                    PushChannel = null;
                }
            }

            // If the channel was not found, then create a new connection to the push service.
            if (PushChannel == null)
            {
                // A new channel has no URI yet; it arrives through ChannelUriUpdated, whose
                // handler then runs ProcessNotificationSubscriber.
                PushChannel = new HttpNotificationChannel(ChannelName);
                PushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                PushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);

                // Register for all the events before attempting to open the channel.
                PushChannel.Open();

                // Register for tile which have corresponding Uri.
                // The channel can receive raw notifications even if you call this method with a null Uri.
                if(Client.TileUriWhitelist != null && Client.TileUriWhitelist.Count > 0)
                {
                    // A non-empty whitelist limits tile binding to those URIs; a null or empty one
                    // falls through to the parameterless overload.
                    PushChannel.BindToShellTile(Client.TileUriWhitelist);
                }
                else
                {
                    PushChannel.BindToShellTile();
                }

                // Bind this new channel for toast events.
                PushChannel.BindToShellToast();
            }

            else
            {
                // A channel already exists.
                if(string.IsNullOrWhiteSpace(PushChannel.ChannelUri.ToString()))
                {
                    // An existing channel with a blank URI string keeps waiting for
                    // ChannelUriUpdated; ChannelUri cannot be null here, since such channels were
                    // disposed above.
                    PushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                    PushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
                }
                else
                {
                    // The channel is present and has a connection.
                    ChannelUri = PushChannel.ChannelUri.ToString();
                    ProcessNotificationSubscriber(PushChannel.ChannelUri.ToString());
                }
            }
        }

        private void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            // Failures while saving or sending the subscriber reach the callback as an
            // InvalidOperationException prefixed with the method name, instead of escaping the
            // channel event.
            try
            {
                ChannelUri = e.ChannelUri.ToString();
                ProcessNotificationSubscriber(e.ChannelUri.ToString());
            }
            catch(Exception ex)
            {
                ScbeResponseDispatcher.DispatchResponse(new ScbeNotificationResponse() { ErrorException = new InvalidOperationException("Exception in ProcessNotificationSubscriber(): " + ex.Message) }, Callback);
            }
            // Both handlers are removed after the first URI update or error, so each acquisition
            // reacts to a single event and ignores later ones.
            if(PushChannel != null)
            {
                PushChannel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                PushChannel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
            }
        }

        private void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
                ScbeResponseDispatcher.DispatchResponse(new ScbeNotificationResponse() { ErrorException = new InvalidOperationException(
                    string.Format("A push notification error occurred. ErrorType: {0} Message: {1} ErrorCode: {2} ErrorAdditionalData: {3}", e.ErrorType, e.Message, e.ErrorCode, e.ErrorAdditionalData)) }, Callback);
            if(PushChannel != null)
            {
                PushChannel.ChannelUriUpdated -= new EventHandler<NotificationChannelUriEventArgs>(PushChannel_ChannelUriUpdated);
                PushChannel.ErrorOccurred -= new EventHandler<NotificationChannelErrorEventArgs>(PushChannel_ErrorOccurred);
            }
        }
        internal void ProcessNotificationSubscriber(string channelUri)
        {
            // Example: UserId "u1" and ChannelName "chan" give id "u1,chan"; the local cache is
            // written before the remote call.
            NotificationSubscriber NS = GetNewNS(Client, channelUri);
            SaveNSInCache(NS);
            
            // userId and channelName are cleared before the remote Update, so those members are
            // omitted when it is serialized; the Register fallback puts them back.
            NS.userId = null;
            NS.channelName = null;
            Client.Update(NS, updateRemoteResponse =>
            {
                if (updateRemoteResponse.Status != ScbeResponseStatus.Completed)
                {
                    // When the remote Update does not complete, the id is cleared and both fields
                    // restored, so Register receives the object without the composite id but with
                    // user and channel.
                    NS.id = null;
                    NS.userId = Client.UserId;
                    NS.channelName = ChannelName;

                    Client.Register(NS, registerRemoteResponse =>
                    {
                        if (Callback != null)
                        {
                            ScbeResponseDispatcher.DispatchResponse(CopyResponse(registerRemoteResponse), Callback);
                        }
                    }, OperationScope.RemoteScope);
                }
                else
                {
                    if (Callback != null)
                    {
                        ScbeResponseDispatcher.DispatchResponse(CopyResponse(updateRemoteResponse), Callback);
                    }
                }
            }, OperationScope.RemoteScope);
        }

        private ScbeNotificationResponse CopyResponse(ScbeResponse<NotificationSubscriber> NSResponse)
        {
            // Attaches the shared static PushChannel, so the caller receives whichever channel is
            // current when the response arrives.
            return new ScbeNotificationResponse(NSResponse) { Data = NSResponse.Data, Channel = PushChannel };
        }

        private NotificationSubscriber GetNewNS(ScbeClient client, string channelUri)
        {
            return new NotificationSubscriber(ChannelName, channelUri, client.UserId) { id = client.UserId + "," + ChannelName, email = EmailAddress, locale = Language, phone = Phone };
        }

        private void SaveNSInCache(NotificationSubscriber NS)
        {
            // Update is started right after RetrieveById, not from its callback, so NS carries the
            // cached localId only if that callback has already run.
            Client.RetrieveById<NotificationSubscriber>(NS.id, retrieveLocalResponse =>
            {
                if (retrieveLocalResponse.Status == ScbeResponseStatus.Completed)
                {
                    NS.localId = retrieveLocalResponse.Data.localId;
                }
            }, OperationScope.LocalScope);
            Client.Update(NS, updateLocalResponse =>
            {
                // A local Update that does not complete falls back to a local Register, whose
                // result is ignored.
                if (updateLocalResponse.Status != ScbeResponseStatus.Completed)
                {
                    Client.Register(NS, registerLocalResponse =>
                    {
                    }, OperationScope.LocalScope);
                }
            }, OperationScope.LocalScope);
        }
    }
}
