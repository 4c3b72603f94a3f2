/*
 * Parses text to a nullable int through Long.ParseOrNull, keeping null as null.
 */
namespace Janus.Utils
{
	class Int
	{
		public static int? ParseOrNull(string value)
		{
			long? retVal = Long.ParseOrNull(value);
			return retVal == null ? null : (int?)retVal;
		}
	}
}
