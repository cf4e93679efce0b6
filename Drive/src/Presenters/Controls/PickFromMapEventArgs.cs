/*
 * Carries a map pick as a geographic position plus the screen touch point.
 */
using System;
using Nokia.CALTATO;
using System.Windows;

namespace Drive.Presenters.Controls
{
	public class PickFromMapEventArgs : EventArgs
	{
		public IGeoCoordinates Position;
		public Point TouchPoint;
	}
}
