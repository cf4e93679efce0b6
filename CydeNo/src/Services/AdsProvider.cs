using System;
using System.Threading.Tasks;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Requests.Ads;
using CydeNo.Services.Requests;

namespace CydeNo.Services
{
    /// <summary>
    /// Provides method to retrieve ad banners.
    /// </summary>
    public class AdsProvider
    {
        /// <summary>
        /// Only the most recent request is kept, so starting a new one or calling CancelLastRequest
        /// can only cancel this one.
        /// </summary>
        private TeaserRequest request;

        /// <summary>
        /// Returns the banners according the given ad context
        /// </summary>
        /// <param name="context">The context of the advertisement</param>
        /// <returns>Data transfer object containing the advertisements</returns>
        public async Task<TeaserResponse> GetAdsAsync(AdContext context)
        {
            TeaserResponse result;
            try
            {
                // Any request still running is cancelled before it is replaced, so a slow earlier
                // reply cannot finish after a newer one.
                if (this.request != null)
                {
                    this.request.Cancel();
                }
                this.request = new TeaserRequest(context);
                result = await this.request.ExecuteAsync();
            }
            catch (System.Net.WebException)
            {
                result = null;
            }
            catch (NoNetworkException)
            {
                result = null;
            }
            catch (NoRoamingException)
            {
                result = null;
            }
            catch (TaskCanceledException)
            {
                // A request cancelled by a newer call or by CancelLastRequest ends here, so its
                // caller gets null rather than an exception.
                result = null;
            }
            // Null means no banners (network error, no network, roaming or cancelled); other
            // exceptions still reach the caller.
            return result;
        }

        /// <summary>
        /// Cancel the last request
        /// </summary>
        public void CancelLastRequest()
        {
            if (this.request != null)
            {
                this.request.Cancel();
            }
        }
    }
}
