using System.Text;

namespace Janus.Comms
{
	public static class Comms
	{
		/// <summary>
		/// One byte per character both ways, so any byte string survives a round trip through text.
		/// </summary>
		public static readonly Encoding BYTE_ENCODING = Encoding.Latin1;
	}
}
