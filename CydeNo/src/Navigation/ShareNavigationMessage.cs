/*
 * Carries what a share action needs: a title, a link, a message and an alternative message,
 * serialized under key names that differ from the property names. The parameterless constructor
 * fixes the type to Share, while the full one lets callers pick any message type, with the title
 * defaulting to an empty string.
 */
using System.Runtime.Serialization;
using CydeNo.Services;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Represents the Message sends when navigate to ShareListView.
    /// </summary>
    [DataContract(Name = "ShareNavigationMessage")]
	public class ShareNavigationMessage : NavigationMessage
	{
		public ShareNavigationMessage()
            : base(NavigationMessageType.Share)
		{
		}

        public ShareNavigationMessage(string url, string message, string altMessage, NavigationMessageType type, string title = "")
            : base(type)
        {
			Url = url;
			Title = title;
			Message = message;
            AlternativeMessage = altMessage;
        }

        [DataMember(Name = "sharetitle")]
		public string Title { get; set; }

        [DataMember(Name = "shareurl")]
		public string Url { get; set; }

		[DataMember(Name = "sharemessage")]
		public string Message { get; set; }

        [DataMember(Name = "sharealtmessage")]
        public string AlternativeMessage { get; set; }
	}
}
