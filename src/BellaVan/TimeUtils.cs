/*
 * Returns whole seconds since 1970 UTC, truncated to an int.
 */
using System;

namespace BellaVan{
	internal class TimeUtils{	

		private  TimeUtils () {
		
		}

		public static int GetCurrentUnixTimestamp(){
			return (int)(DateTime.UtcNow.Subtract (new DateTime (1970, 1, 1))).TotalSeconds;
		}
	}
}
