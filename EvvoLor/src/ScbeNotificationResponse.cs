using EvvoLor.DataModel;
using Microsoft.Phone.Notification;

namespace EvvoLor
{
    /// <summary>
    /// Response to RequestNotifications: the stored subscriber and the push channel it uses.
    /// </summary>
    public class ScbeNotificationResponse : ScbeResponse
    {
        public ScbeNotificationResponse()
        {
        }

        public ScbeNotificationResponse(ScbeResponse other)
            : base(other)
        {
        }

        public NotificationSubscriber Data { get; set; }

        public HttpNotificationChannel Channel { get; set; }
    }
}
