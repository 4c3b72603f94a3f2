namespace Janus.Utils
{
	class Long
	{
		/// <summary>
		/// Returns null when the text is null or not a whole number in the long range.
		/// </summary>
		public static long? ParseOrNull(string value)
		{
			long result;
			return long.TryParse(value, out result) ? (long?)result : null;
		}
	}
}
