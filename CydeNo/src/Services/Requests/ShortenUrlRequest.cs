/*
 * Builds a POST request that asks a short-URL endpoint to shorten one long URL. The endpoint
 * address and both client values come from application resources, and everything travels in the
 * URI query string, while Query stays empty.
 */
using CydeNo.Services.Dto;

namespace CydeNo.Services.Requests
{
    internal class ShortenUrlRequest : JsonCommunicationRequest<ShortenUrlResult>
	{
		private readonly string longUrl;

        public ShortenUrlRequest(string url)
		{
			longUrl = url;
		}

		public override string Query
		{
			get
			{
				return string.Empty;
			}
		}

		protected override string Method
		{
			get
			{
				return "POST";
			}
		}

		protected override System.Uri GetRequestUri()
		{
			var serverRequest = Helper.GetServer(
				System.Windows.Application.Current.Resources,
				"GetShortUrl");

			// Escaping keeps the long URL's own characters from splitting the query; "a b&c"
			// becomes "a%20b%26c".
			serverRequest += string.Format(
				"?clientId={0}&clientSecret={1}&longUrl={2}",
				Helper.GetServer(
					System.Windows.Application.Current.Resources,
					"ShortUrlClientId"),
				Helper.GetServer(
					System.Windows.Application.Current.Resources,
					"ShortUrlClientToken"),
				System.Uri.EscapeDataString(longUrl));

			return new System.Uri(serverRequest);
		}
	}
}
