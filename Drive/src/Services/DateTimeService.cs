/*
 * Returns the local system time through an injectable service interface.
 */
using System;

namespace Drive.Services
{
	public class DateTimeService : Interfaces.IDateTimeService
	{
		public DateTime Now 
		{
			get { return DateTime.Now; }	
		}
	}
}
