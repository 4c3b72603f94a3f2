/*
 * Wraps a CTimer so that callers can start, restart and stop a named one-shot or repeating
 * callback. Callback must be set before CreateTimer, CreateTimerWithRepeat or Start, otherwise no
 * timer is created. Creating and stopping both run under one Sync lock, and a later create reuses
 * the existing CTimer through Reset instead of making another one. When the timer fires,
 * TimerCallback passes the AsyncTimer itself to Callback, logs and swallows any exception, and
 * clears Running for one-shot timers.
 */
using System;
using System.Runtime.InteropServices;
using Crestron.SimplSharp;

using Janus.Debug;
using Janus.Utils;

namespace Janus.Timer
{
    [ComVisible(true)]
    public class AsyncTimer : IDisposable
    {
        private readonly Debug.Debug DBG;
        /// <summary>
        /// Matches the shape of the DBG level methods (v, d, e), so _myDebug can take any of them.
        /// </summary>
        private delegate void DebugCall(string msg);
        private readonly Sync _timerLock = new Sync();
        /// <summary>
        /// Set on the first Dispose call, so later calls and the finalizer do nothing.
        /// </summary>
        private bool _disposed;

        public int StartDelay { get { return _startDelay; } }
        private int _startDelay;

        public int Repeat { get { return _repeat; } }
        /// <summary>
        /// Repeat period in ms; 0 marks a one-shot timer, and both TimerCreation and TimerCallback
        /// branch on it.
        /// </summary>
        private int _repeat;

        private bool _running;
        public bool Running { get { return _running; } }

        public string Name { get; set; }
        public TimerCallback Callback { get; set; }
        private CTimer _timer;

        public AsyncTimer() : this(null) { }
        public AsyncTimer(string name)
        {
            this.DBG = new Janus.Debug.Debug(this, true);
            this.Name = name;
        }

        /// <summary>
        /// The finalizer passes false, so only _disposed is set and _timer is left alone.
        /// </summary>
        ~AsyncTimer()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this); // Instruct the garbage collector that the object has already been Disposed.
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_timer != null)
                    {
                        this._timer.Dispose(); // Dispose of Managed Resources
                        this._timer = null;
                    }
                }
                this._disposed = true;
            }
        }

        /// <summary>
        /// Start is the same as CreateTimer: a one-shot timer with a delay of time ms.
        /// </summary>
        public void Start(int time)
        {
            CreateTimer(time);
        }

        public void CreateTimerWithRepeat(int time, int repeat)
        {
            this.TimerCreation(time, repeat);
        }

        public void CreateTimer(int time)
        {
            this.TimerCreation(time, 0);
        }

        /// <summary>
        /// Running is cleared before the lock is taken; the CTimer is stopped but kept, so the next
        /// create resets it instead of allocating a new one.
        /// </summary>
        public void Stop()
        {

            this._myDebug(DBG.v, this.Name + ": Locking to stop timer");
            _running = false;
            try
            {
                this._timerLock.Lock();

                this._myDebug(DBG.d, this.Name + ": Stopping timer");

                if (this._timer != null)
                    this._timer.Stop();
            }
            finally
            {

                this._timerLock.Unlock();

                this._myDebug(DBG.v, this.Name + ": Unlocked timer for stop");
            }
        }

        /// <summary>
        /// Runs on each CTimer expiry and passes this AsyncTimer to Callback, so the handler can
        /// read Name or start the timer again.
        /// </summary>
        private void TimerCallback(object state)
        {
            // A one-shot timer stops running when it fires; a repeating one runs until Stop.
            if (_repeat == 0) _running = false;

            if (this.Callback != null)
            {
                this._myDebug(DBG.v, this.Name + ": Calling timer callback ");
                try
                {
                    this.Callback(this);
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, and Running keeps whatever value
                    // it already had.
                    Debug.Debug.LogException(ex);

                    this._myDebug(DBG.d, "" + this.Name + ": Callback threw exception: " + ex);
                }
            }
            else
            {
                this._myDebug(DBG.v, this.Name + ": null callback - ending timer");
                // A Callback that was cleared after start stops the timer the first time it fires.
                this.Stop();
            }

        }
        /// <summary>
        /// Example: CreateTimerWithRepeat(500, 1000) first fires after 500 ms and then every 1000
        /// ms; calling it again while _timer exists goes through Reset(500, 1000) on the same
        /// CTimer.
        /// </summary>
        private void TimerCreation(int time, int repeat)
        {

            // Returns before storing anything, so StartDelay and Repeat keep the values from the
            // last successful create.
            if (this.Callback == null)
            {
                this._myDebug(DBG.e, this.Name + ": Callback is null. Can not start a timer with a null value in Callback.");
                return;
            }
            _startDelay = time;
            _repeat = repeat;

            if (_repeat == 0)
            {
                this._myDebug(DBG.v, "" + this.Name + ": Locking to create timer with delay of: " + time + "ms");
                try
                {
                    this._timerLock.Lock();
                    if (this._timer == null)
                    {
                        this._myDebug(DBG.d, "" + this.Name + ": Creating timer with delay of: " + time + "ms");
                        this._timer = new CTimer(TimerCallback, time);
                    }
                    else
                    {
                        this._myDebug(DBG.d, "" + this.Name + ": Resetting timer to delay of: " + time + "ms");
                        // Reset reschedules the existing CTimer, so calling Start(200) again
                        // before it fires pushes the callback 200 ms out from that call.
                        this._timer.Reset(time);
                    }
                    _running = true;
                }
                finally
                {
                    this._timerLock.Unlock();
                    this._myDebug(DBG.v, this.Name + ": Unlocked timer for create");
                }
            }
            else
            {
                this._myDebug(DBG.d, "" + this.Name + ": Locking to create timer with delay of: " + time + "ms and repeating every " + repeat + "ms");
                try
                {
                    this._timerLock.Lock();
                    _running = true;
                    if (this._timer == null)
                    {
                        this._myDebug(DBG.d, "" + this.Name + ": Creating timer with delay of: " + time + "ms and repeating every " + repeat + "ms");
                        this._timer = new CTimer(TimerCallback, null, time, repeat);
                    }
                    else
                    {
                        this._myDebug(DBG.d, "" + this.Name + ": Resetting timer to delay of: " + time + "ms and repeating every " + repeat + "ms");
                        // This also turns an earlier one-shot CTimer into a repeating one, because
                        // the object is reused rather than replaced.
                        this._timer.Reset(time, repeat);
                    }

                }
                finally
                {
                    this._timerLock.Unlock();
                    this._myDebug(DBG.v, this.Name + ": Unlocked timer for create");
                }
            }

        }

        /// <summary>
        /// All logging goes through this method, and the caller picks the level by passing DBG.v,
        /// DBG.d or DBG.e.
        /// </summary>
        private void _myDebug(DebugCall debugCall, string msg)
        {
            debugCall(msg);
        }
    }
}
