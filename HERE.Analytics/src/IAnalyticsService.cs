using HERE.Analytics.Model;
namespace HERE.Analytics
{
	/// <summary>
	/// Analytics service interface. Used if you want your user's not to be tracked.
	/// </summary>
	public interface IAnalyticsService
	{
		/// <summary>
		/// Gets or sets a value indicating whether user wants to opt out of being tracked or not.
		/// </summary>
		/// <value><c>true</c> if opt out; otherwise, <c>false</c>.</value>
		bool OptOut { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this analytics instance is disabled.
		/// </summary>
		/// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
		bool IsProbeDisabled { get; set; }

		/// <summary>
		/// Records the event and queues it.
		/// </summary>
		/// <param name="ev">The event to be queued.</param>
		/// <param name="importanceLevel">The importance level. (0 = urgent, 1 = normal).</param>
		void RecordEvent (AnalyticsEvent ev, int importanceLevel);
	}
}
