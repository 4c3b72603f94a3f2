// Stand-in for the Crestron SDK (RAD audio/video switcher device type): keeps the switcher's
// state and extenders and forwards the host's calls to the protocol, no more.
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Newtonsoft.Json.Linq;

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender
{
    /// <summary>One input or output of the switcher, as the driver data lists it.</summary>
    public class AudioVideoExtender
    {
        public string Id { get; private set; }
        public string ApiIdentifier { get; private set; }
        /// <summary>Id of the input extender routed here, or null.</summary>
        public string AudioSourceExtenderId { get; set; }
        public uint Volume { get; set; }
        public bool Muted { get; set; }

        internal AudioVideoExtender(JToken data)
        {
            Id = (string)data["id"];
            ApiIdentifier = (string)data["apiIdentifier"];
        }
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher
{
    public abstract class AAudioVideoSwitcherProtocol : ADriverProtocol
    {
        public readonly List<AudioVideoExtender> Inputs = new List<AudioVideoExtender>();
        public readonly List<AudioVideoExtender> Outputs = new List<AudioVideoExtender>();

        protected AAudioVideoSwitcherProtocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
        }

        public bool PowerIsOn { get; protected set; }

        /// <summary>Builds the extenders from the driver data's JSON text.</summary>
        public override void Initialize(object driverData)
        {
            JObject data = JObject.Parse((string)driverData);
            Inputs.AddRange(data["inputs"].Select(input => new AudioVideoExtender(input)));
            Outputs.AddRange(data["outputs"].Select(output => new AudioVideoExtender(output)));
        }

        public AudioVideoExtender GetExtenderById(string id)
        {
            return Inputs.Concat(Outputs).FirstOrDefault(extender => extender.Id == id);
        }

        protected AudioVideoExtender GetExtenderByApiIdentifier(string apiIdentifier)
        {
            return Inputs.Concat(Outputs).FirstOrDefault(extender => extender.ApiIdentifier == apiIdentifier);
        }

        protected void DeConstructExtenderVolume(AudioVideoExtender extender, string volume)
        {
            extender.Volume = uint.Parse(volume);
        }

        public abstract void PowerOn();
        public abstract void PowerOff();
        public abstract void PowerToggle();
        public abstract void RouteVideoInput(string inputId, string outputId);
        public abstract void RouteAudioInput(string inputId, string outputId);
        public abstract void ExtenderSetVolume(AudioVideoExtender extender, uint volume);
        public abstract void ExtenderPressVolumeUp(AudioVideoExtender extender);
        public abstract void ExtenderReleaseVolumeUp(AudioVideoExtender extender);
        public abstract void ExtenderPressVolumeDown(AudioVideoExtender extender);
        public abstract void ExtenderReleaseVolumeDown(AudioVideoExtender extender);
        public abstract void ExtenderMuteOn(AudioVideoExtender extender);
        public abstract void ExtenderMuteOff(AudioVideoExtender extender);
        public abstract void ExtenderMute(AudioVideoExtender extender);
    }

    /// <summary>The host's calls, by extender id, forwarded to the protocol.</summary>
    public abstract class AAudioVideoSwitcher : ABasicDriver
    {
        public AAudioVideoSwitcherProtocol Protocol { get; protected set; }

        public override bool Connected
        {
            get { return Protocol != null && Protocol.IsConnected; }
        }

        public bool PowerIsOn
        {
            get { return Protocol.PowerIsOn; }
        }

        public IEnumerable<AudioVideoExtender> Outputs
        {
            get { return Protocol.Outputs; }
        }

        public AudioVideoExtender GetExtender(string id)
        {
            return Protocol.GetExtenderById(id);
        }

        public void PowerOn() { Protocol.PowerOn(); }
        public void PowerOff() { Protocol.PowerOff(); }
        public void PowerToggle() { Protocol.PowerToggle(); }
        public void RouteAudioInput(string inputId, string outputId) { Protocol.RouteAudioInput(inputId, outputId); }
        public void SetExtenderVolume(string id, uint volume) { Protocol.ExtenderSetVolume(GetExtender(id), volume); }
        public void PressExtenderVolumeUp(string id) { Protocol.ExtenderPressVolumeUp(GetExtender(id)); }
        public void ReleaseExtenderVolumeUp(string id) { Protocol.ExtenderReleaseVolumeUp(GetExtender(id)); }
        public void PressExtenderVolumeDown(string id) { Protocol.ExtenderPressVolumeDown(GetExtender(id)); }
        public void ReleaseExtenderVolumeDown(string id) { Protocol.ExtenderReleaseVolumeDown(GetExtender(id)); }
        public void ExtenderMuteOn(string id) { Protocol.ExtenderMuteOn(GetExtender(id)); }
        public void ExtenderMuteOff(string id) { Protocol.ExtenderMuteOff(GetExtender(id)); }
        public void ExtenderMuteToggle(string id) { Protocol.ExtenderMute(GetExtender(id)); }
        public void SetUserAttribute(string attributeId, string attributeValue) { Protocol.SetUserAttribute(attributeId, attributeValue); }

        public override void Dispose()
        {
            if (Protocol != null)
            {
                Protocol.Dispose();
            }
        }
    }
}
