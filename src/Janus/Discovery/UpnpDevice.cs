/*
 * Holds descriptive fields and the IP address of a discovered UPnP device, with no behaviour
 * beyond formatting.
 */
using System.Runtime.InteropServices;

namespace Janus.Discovery
{
    [ComVisible(true)]
    public class UpnpDevice
    {
        public string DeviceType { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerUrl { get; set; }
        public string ModelDescription { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string Udn { get; set; }
        public string Ip { get; set; }

        public override string ToString()
        {
            // Gives "Manufacturer ModelName (FriendlyName)", with any null field formatted as an
            // empty string.
            return string.Format("{0} {1} ({2})", Manufacturer, ModelName, FriendlyName);
        }
    }
}
