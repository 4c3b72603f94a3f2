/*
 * Parses text to a nullable ushort through Long.ParseOrNull, keeping null as null.
 */
using System;

namespace Janus.Utils
{
	class UInt16
	{
		public static ushort? ParseOrNull(string value)
		{
			long? retVal = Long.ParseOrNull(value);
			return retVal == null ? null : (ushort?) retVal;
		}
	}
}
