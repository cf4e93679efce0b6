namespace Drive.Controls
{
	using System;
	using Drive.Entities;
	
	/// <summary>
	/// Destination Event Args
	/// </summary>
	public class DestinationEventArgs : EventArgs
	{
		/// <summary>
		/// The changed destination
		/// </summary>
		public Destination ChangedDestination;

		/// <summary>
		/// Initializes a new instance of the <see cref="DestinationEventArgs"/> class.
		/// </summary>
		public DestinationEventArgs(Destination destination)
		{
			// The destination that was added to or removed from favorites.
			this.ChangedDestination = destination;
		}
	}
}
