/*
 * Declares a callback that is handed a level as a float.
 */
using Crestron.SimplSharp;
using Janus.Timer;

namespace Janus.Components
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void LevelCallback( float level);
}
