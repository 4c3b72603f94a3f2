/*
 * Bridges a BlazeWrapper driver to the gateway framework by exposing up to eight mixer extensions
 * as paired devices. Initialize<T> sets up the driver with the stored address and port, subscribes
 * to its connection and mix-count events, and builds one extension per mix id from 1 to 8 into
 * _pairedExtensions. It then pairs the extensions within the driver's current mixer count and
 * starts a one-second timer that republishes the connection state. Later mix-count events pair
 * further extensions, and connection events update the base and every stored extension.
 * _pairedExtensions is also the lock object guarding this shared state.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;

using Crestron.SimplSharp;
using RADCommon.Devices.Gateway.Interfaces;
using Crestron.RAD.DeviceTypes.Gateway.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;

using Janus.Crestron.Blaze.PowerZone;

using Crestron.RAD.Traditional;
using ExtensionSolution;
using Janus.Debug;
using System.Reflection;
using Janus.Timer;


namespace PlatformSolution
{
    public class PlatformProtocol : AGatewayProtocol
    {
        private readonly Debug DBG = new Debug(typeof(PlatformProtocol).FullName);

        /// <summary>
        /// Shared with every extension through its CoreDriver property; set to null on Dispose.
        /// </summary>
        private BlazeWrapper _coreDriver = new BlazeWrapper();

		public event EventHandler<UserAttributesEventArgs> UserAttributeChanged;

        protected string _ipAddress;
        protected int _port;

        /// <summary>
        /// Keyed by each extension's PairedDeviceInformation.Id; _tryAddPairedExtensionDevices
        /// looks entries up by the Extension_{IntegrationID}_Mixer_{mixId} string, so the two must
        /// match for pairing to find them.
        /// </summary>
        private readonly Dictionary<string, Extension> _pairedExtensions = new Dictionary<string, Extension>();

        /// <summary>
        /// Splits on spaces and forwards all words only when the first word contains "debug" in any
        /// case; for example, "Debug level 3" passes ["Debug", "level", "3"].
        /// </summary>
        public void ConsoleCommand(SimplSharpString cmd)
        {
            string[] args = cmd.ToString().Split(' ');
            if (args[0].ToLower().Contains("debug"))
            {
                Debug.ConsoleCommand(args);
            }
        }

        /// <summary>
        /// Keeps the address as text plus the port, then stops the passed transport at once; this
        /// class reaches the device through _coreDriver instead.
        /// </summary>
        public PlatformProtocol(ISerialTransport transport, byte id, IPAddress ipAddress, ushort port)
			: base(transport, id)
        {
            DBG.d("new PlatformSolutionProtocol");
			_ipAddress = ipAddress.ToString();
			_port = port;
            transport.Stop();
        }

        /// <summary>
        /// At most one pending republish timer; replaced on each start and cleared once it has
        /// fired.
        /// </summary>
        AsyncTimer _connectedTimer;

        /// <summary>
        /// Stops any earlier timer before replacing it so only the newest one fires; the delay here
        /// is 1 * 1000 ms, one second.
        /// </summary>
        private void startConnectionChangedTimer()
        {
            if (_connectedTimer != null)
            {
                _connectedTimer.Stop();
            }
            _connectedTimer = new AsyncTimer("ConnectionStatusChanged");
            _connectedTimer.Callback = ConnectionChanged;
            _connectedTimer.CreateTimer(1 * 1000);
        }

        protected void ConnectionChanged(AsyncTimer firedBy)
        {
            // Pushes the driver's current state about one second after start, because status
            // events raised before then may reach no device.
            // The state is read under the lock, so a change the driver raises meanwhile lands after it.
            lock (_pairedExtensions)
            {
                ConnectionChanged(_coreDriver.Connected);
            }
            // Stops and drops the timer so it does not fire again and Dispose finds nothing to
            // release.
            if (_connectedTimer != null)
            {
                _connectedTimer.Stop();
                _connectedTimer = null;
            }
        }
        
		/// <summary>
		/// Runs under the lock so the base and each extension are updated together while no
		/// extension is being stored or paired; the lock is re-entrant, so the timer path, which
		/// already holds it, does not block here.
		/// </summary>
		protected override void ConnectionChanged(bool connected)
        {
            DBG.i(string.Format("ConnectionChanged: {0}", connected));
            lock (_pairedExtensions)
            {
                base.ConnectionChanged(connected);

                foreach (Extension extensionDevice in _pairedExtensions.Values)
                {
                    extensionDevice.SetConnectionStatus(connected);
                }
            }
        }
        
        /// <summary>
        /// Only ConnectionState.Connected counts as connected; every other state is reported as
        /// disconnected.
        /// </summary>
        private void _onConnectionStateFeedback(object sender, ConnectionStatusEventArgs args)
        {
            ConnectionChanged(args.State == Driver.ConnectionState.Connected);
        }

        /// <summary>
        /// Pairs stored extensions up to the new count; a lower count removes nothing already
        /// paired.
        /// </summary>
        private void _onMixCountFeedback(object sender, IntegerEventArgs args)
        {
            this._tryAddPairedExtensionDevices(args.Value);
        }

        public override void Initialize(object driverData)
        {
            DBG.i("PlatformSolutionProtocol - Initialize");
            base.Initialize(driverData);
        }

        /// <summary>
        /// Call once after construction. The handlers are hooked only after _coreDriver.Initialize
        /// returns, and the timer started last republishes the state afterwards.
        /// </summary>
        public void Initialize<T>()
			where T : Extension
        {
			_coreDriver.Initialize(_ipAddress, (ushort) _port);
            _coreDriver.ConnectionStatusChanged += this._onConnectionStateFeedback;
            _coreDriver.MixCountChanged += this._onMixCountFeedback;

            // Builds all eight extensions up front, whatever the mixer count, so later count
            // changes only need to pair extensions already stored.
            for (ushort mixerId = 1; mixerId <= 8; ++mixerId)
            {
                Extension extensionDevice = _createExtensionDevice<T>(mixerId);
                this._storeExtensionDevice(extensionDevice);
            }
            // Uses the driver's MixerCount as known at this moment.
            this._tryAddPairedExtensionDevices();
            startConnectionChangedTimer();
		}

        public void Disconnect()
        {
            DBG.d("Disconnect");
            _coreDriver.Disconnect();
        }

		/// <summary>
		/// Creates T by reflection through the constructor matching
		/// Extension.CONSTRUCTOR_SIGNATURE, passing an id and a name. For IntegrationID X and mix
		/// 3, the id is Extension_X_Mixer_3 and the name is Mixer 3. T must declare that
		/// constructor, since GetConstructor returns null otherwise.
		/// </summary>
		private Extension _createExtensionDevice<T>(ushort mixId)
			where T : Extension
        {
            DBG.d(string.Format("_createExtensionDevice for mixer {0}", mixId));
			string deviceName = string.Format("Mixer {0}", mixId);
			string id = string.Format("Extension_{0}_Mixer_{1}", _coreDriver.IntegrationID, mixId);
			
			ConstructorInfo ctor = typeof(T).GetConstructor(Extension.CONSTRUCTOR_SIGNATURE);
			T extensionDevice = (T) ctor.Invoke(new object[] { id, deviceName });
            extensionDevice.MixId = mixId;
            extensionDevice.CoreDriver = _coreDriver;
            return extensionDevice;
        }

        /// <summary>
        /// The first extension stored for an id wins; a later one with the same id is dropped
        /// without error.
        /// </summary>
        private void _storeExtensionDevice(Extension extensionDevice)
        {
            DBG.d("_storeExtensionDevice " + extensionDevice);
            GatewayPairedDeviceInformation deviceInformation = extensionDevice.PairedDeviceInformation;
            string deviceId = deviceInformation.Id;
            lock (_pairedExtensions)
            {
                if (this._pairedExtensions.ContainsKey(deviceId))
                {
                    return;
                }
                this._pairedExtensions.Add(deviceInformation.Id, extensionDevice);
            }
        }

        private void _tryAddPairedExtensionDevices(int mixers)
        {
            DBG.d("_tryAddPairedExtensionDevices Num of Mixers" + mixers.ToString());
            // Mix ids are 1-based. A count of 0 or less adds nothing. Ids above 8 are skipped
            // because no extension is stored for them.
            // The driver's thread and Initialize may both get here; one adds at a time.
            lock (_pairedExtensions)
            {
                for (ushort mixId = 1; mixId <= mixers; ++mixId)
                {
                    string deviceId = string.Format("Extension_{0}_Mixer_{1}", _coreDriver.IntegrationID, mixId);
                    if (this._pairedExtensions.ContainsKey(deviceId))
                    {
                        this._addPairedExtensionDevice(this._pairedExtensions[deviceId]);
                    }
                }
            }
        }
        private void _tryAddPairedExtensionDevices()
        {
            this._tryAddPairedExtensionDevices(_coreDriver.MixerCount);
        }

        /// <summary>
        /// Registers an extension with the gateway once, tracked by its Added flag. When Added is
        /// set, it only refreshes the status. When Devices already holds the id, the extension is
        /// marked added without registering again. Otherwise any stale entry is removed first and
        /// the device is added. If adding throws, Added stays false, so a later mix-count event
        /// tries again.
        /// </summary>
        private void _addPairedExtensionDevice(Extension pairedDevice)
        {
            GatewayPairedDeviceInformation deviceInformation = pairedDevice.PairedDeviceInformation;
            if (pairedDevice.Added)
            {
                DBG.d("Device " + deviceInformation.Id + " already added");
                pairedDevice.SetConnectionStatus(IsConnected);
                return;
            }
            DBG.d("_addPairedExtensionDevice " + deviceInformation.Id);
            bool alreadyPresent = false;
            foreach (IDeviceInformation deviceInfo in this.Devices)
            {
                if (deviceInfo.Id == deviceInformation.Id)
                {
                    alreadyPresent = true;
                    break;
                }
            }
            if (alreadyPresent)
            {
                DBG.w("Device " + deviceInformation.Id + " already registered");
                pairedDevice.Added = true;
            }
            else
            {
                try
                {
                    try
                    {
                        // A failed removal is only logged so that the add below still runs.
                        this.RemovePairedDevice(deviceInformation.Id);
                    }
                    catch (System.Exception ex)
                    {
                        DBG.w("Didn't like removing device " + deviceInformation.Id + ": " + ex);
                    }
                    base.AddPairedDevice(deviceInformation, pairedDevice);
                    pairedDevice.SetConnectionStatus(IsConnected);
                    DBG.i("Device " + deviceInformation.Id + " now added");
                    pairedDevice.Added = true;
                }
                catch (System.Exception)
                {
                    DBG.w("Paired device " + deviceInformation.Id + " apparently already registered");
                }
            }
            // Reached on both the already-present and the add paths, including when the add threw,
            // so the extension always ends up reflecting IsConnected.
            pairedDevice.SetConnectionStatus(IsConnected);
        }

        /// <summary>
        /// Each SetUserAttribute overload only logs the id and value; nothing is stored or applied.
        /// </summary>
        public override void SetUserAttribute(string attributeId, string attributeValue)
		{
			DBG.d(string.Format("SetUserAttribute(bool) : {0} = {1}", attributeId, attributeValue));
		}
        
		public override void SetUserAttribute(string attributeId, bool attributeValue)
		{
			DBG.d(string.Format("SetUserAttribute(bool) : {0} = {1}", attributeId, attributeValue));
		}
        
		public override void SetUserAttribute(string attributeId, ushort attributeValue)
		{
			DBG.d(string.Format("SetUserAttribute(bool) : {0} = {1}", attributeId, attributeValue));
		}
        
		/// <summary>
		/// Disposes the timer first, then each stored extension. It unhooks both handlers from the
		/// driver before disposing it, so driver events raised during teardown no longer reach this
		/// object, and disposes the base last.
		/// </summary>
		public override void Dispose()
        {
            DBG.d("GatewayProtocol Dispose");
            if (_connectedTimer != null)
            {
                _connectedTimer.Dispose();
            }
			foreach (Extension extensionDevice in _pairedExtensions.Values)
			{
				extensionDevice.Dispose();
			}

            if (_coreDriver != null)
            {
                _coreDriver.ConnectionStatusChanged -= this._onConnectionStateFeedback;
                _coreDriver.MixCountChanged -= this._onMixCountFeedback;
                _coreDriver.Dispose();
                _coreDriver = null;
            }

			base.Dispose();
        }
    }
}
