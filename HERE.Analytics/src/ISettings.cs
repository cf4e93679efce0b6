using System.Threading.Tasks;
using PCLStorage;
using PCLStorage.Exceptions;
using Newtonsoft.Json;

using HERE.Analytics.Util;

namespace HERE.Analytics
{
	/// <summary>
	/// UserId and HereSessionId are read-only here. InitializeAsync is expected to run before they
	/// are read.
	/// </summary>
	internal interface ISettings
	{
		string UserId { get; }

		string HereSessionId { get; }

		/// <summary>
		/// Gets or sets a value indicating whether user wants to opt out of being tracked or not.
		/// </summary>
		/// <value><c>true</c> if opt out; otherwise, <c>false</c>.</value>
		bool OptOut { get; set; }

		/// <summary>
		/// Initializes async.
		/// </summary>
		/// <returns>The async.</returns>
		Task InitializeAsync();
	}
}
