/*
 * Outcome of a favorites synchronization, with flags for success, cancellation and authentication
 * failure plus an error message.
 */
using Drive.FrameworkExtensions;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;

namespace Drive.Services.Interfaces
{
    public class FavoriteSyncronizedResponse
    {
        public bool Succeeded { get; set; }
        public bool Cancelled { get; set; }
        public bool IsAuthenticationError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
