/*
 * Base class for discovering devices of type T. Subclasses implement StartDiscovery and
 * StopDiscovery, and call RaiseDiscovery or RaiseOffline when a device appears or goes away. These
 * raise methods invoke the handlers subscribed through the DeviceDiscovered and DeviceOffline
 * events. Adding or removing handlers on either event goes through one shared Sync lock, while
 * raising reads the handler field without it.
 */
using System.Runtime.InteropServices;

using Janus.Utils;
using Janus.Debug;

namespace Janus.Discovery
{
    [ComVisible(true)]
    public abstract class Discoverer<T>
	{
        public delegate void DiscoveredEventHandler(Discoverer<T> discoverer, T theDevice);

        /// <summary>
        /// Being static in a generic class, there is one logger per constructed type T.
        /// </summary>
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(Discoverer<T>).FullName);

		public abstract void StartDiscovery();
		public abstract void StopDiscovery();

        private event DiscoveredEventHandler _DeviceDiscovered;
        /// <summary>
        /// One lock guards both event fields, so subscription changes on either event are
        /// serialized against each other.
        /// </summary>
        private Sync DiscoveredEventHandlerLock = new Sync();

		public event DiscoveredEventHandler DeviceDiscovered
		{
			add
			{
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    // The finally releases the lock even if combining the delegate throws.
                    _DeviceDiscovered += value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
			}
			remove
			{
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    _DeviceDiscovered -= value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }
		}

        /// <summary>
        /// Handlers run on the caller's thread. The field is read once, with no lock, so the null
        /// check and the call see the same handlers.
        /// </summary>
        protected void RaiseDiscovery(T found)
		{
            DBG.d("RaiseDiscovery");
            DiscoveredEventHandler discovered = this._DeviceDiscovered;
            if (discovered != null)
			{
                DBG.v("RaiseDiscovery1");
                discovered(this, found);
			}
		}

        private event DiscoveredEventHandler _DeviceOffline;

		public event DiscoveredEventHandler DeviceOffline
		{
			add
			{
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    this._DeviceOffline += value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
			}
			remove
			{
                try
                {
                    DiscoveredEventHandlerLock.Lock();
                    this._DeviceOffline -= value;
                }
                finally
                {
                    DiscoveredEventHandlerLock.Unlock();
                }
            }
		}

		protected void RaiseOffline(T offline)
		{
			DBG.d("RaiseOffline");
			// The field is copied to a local before the null check, so a concurrent unsubscribe
			// can't empty it between the check and the call.
			DiscoveredEventHandler offlineHandlers = this._DeviceOffline;
			if ( offlineHandlers != null )
			{
				DBG.v("RaiseOffline1");
				// If a handler throws, later handlers are skipped and the exception reaches the
				// subclass that raised the event.
				offlineHandlers(this, offline);
			}	
		}
	}
}
