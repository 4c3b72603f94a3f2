/*
 * Defines an Extension subclass that adds nothing beyond its constructor.
 */
using ExtensionSolution;

namespace  Janus.Crestron.Blaze.PowerZone_MixInputs
{
    public class Extention_Blaze_PowerZone_MixInputs_IP : Extension
    {

        /// <summary>
        /// Passes id and name unchanged to the base constructor.
        /// </summary>
        public Extention_Blaze_PowerZone_MixInputs_IP(string id, string name) : base(id, name)
        {
        }

    }
}
