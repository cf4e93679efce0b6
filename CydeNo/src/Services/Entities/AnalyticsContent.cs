/*
 * Carries a user id, request id and referer, all set together by the constructor and still
 * writable afterwards.
 */
namespace CydeNo.Services.Entities
{
    public class AnalyticsContent
    {
        public AnalyticsContent(string userId, string requestId, string referer)
        {
            this.UserId = userId;
            this.RequestId = requestId;
            this.Referer = referer;
        }

        public string UserId { get; set; }

        public string RequestId { get; set; }

        public string Referer { get; set; }
    }
}
