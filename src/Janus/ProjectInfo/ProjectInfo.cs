/*
 * Exposes one shared version string through ProjectInfo.ProgInfo, and falls back to "0.0" when the
 * stored string is empty.
 */
using System.Runtime.InteropServices;
using Crestron.SimplSharp;
using Janus.Debug;

namespace Janus.ProjectInfo
{
    [ComVisible(true)]
    public class ProjectInfo
    {
        public static readonly ProjectInfo ProgInfo = new ProjectInfo();
        private string _version = "1.2.0";
        public ProjectInfo() { }

        public string version
        {
            get
            {
                // Only an empty _version falls back to "0.0"; any other stored text is returned as
                // it is.
                if (_version.Length > 0)
                {
                    return _version;
                }
                else
                {
                    return "0.0";
                }
            }
        }
    }
}
