using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Enums;
using System.Collections.Concurrent;
using Crestron.RAD.Common.BasicDriver;

namespace Janus.Crestron.Blaze.PowerZone_4_Zone_Dante.IP
{
	public class AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP : SwitcherSolution.Switcher, ITcp, ISerial
	{
		/// <summary>
		/// The model has 4 zones, each read on connect.
		/// </summary>
		public AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP()
		{
			this.ZoneOuputsNumber = 4; // 4 Zone Outputs
			this.DanteInputsNumber = 4; // 4 Dante Inputs
			this.AnalogInputsNumber = 4; // 4 Analog Inputs
			this.SpDifInputsNumber = 1; // 1 SPDif Inputs
			this.MixerInputsNumber = 4; // 4 MIXER Inputs
		}

	}

}
