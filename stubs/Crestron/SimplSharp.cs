// Stand-in for the Crestron SDK (Crestron.SimplSharp): only the members this project calls,
// handed on to .NET.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>One-shot or repeating timer on System.Threading.Timer.</summary>
    public class CTimer : IDisposable
    {
        private readonly System.Threading.Timer _timer;

        public CTimer(CTimerCallbackFunction callback, long dueTime)
            : this(callback, null, dueTime, Timeout.Infinite)
        {
        }

        public CTimer(CTimerCallbackFunction callback, object userSpecific, long dueTime, long repeatPeriod)
        {
            _timer = new System.Threading.Timer(state => callback(state), userSpecific, dueTime, repeatPeriod);
        }

        public void Reset(long dueTime)
        {
            _timer.Change(dueTime, Timeout.Infinite);
        }

        public void Reset(long dueTime, long repeatPeriod)
        {
            _timer.Change(dueTime, repeatPeriod);
        }

        public void Stop()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    public class IPAddress
    {
        private readonly string _address;

        private IPAddress(string address)
        {
            _address = address;
        }

        /// <summary>Throws FormatException for text that is not an IP address.</summary>
        public static IPAddress Parse(string address)
        {
            return new IPAddress(System.Net.IPAddress.Parse(address).ToString());
        }

        public override string ToString()
        {
            return _address;
        }
    }

    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value;
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public enum eDevicePlatform
    {
        Appliance,
        Server
    }

    public static class CrestronEnvironment
    {
        /// <summary>This stand-in always runs as a server.</summary>
        public static eDevicePlatform DevicePlatform
        {
            get { return eDevicePlatform.Server; }
        }
    }
}

namespace Crestron.SimplSharp.Reflection
{
}

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus
    {
    }

    public enum SocketErrorCodes
    {
    }
}

namespace Crestron.SimplSharp.Cryptography
{
    public class MD5
    {
        private readonly System.Security.Cryptography.MD5 _md5 = System.Security.Cryptography.MD5.Create();

        public static MD5 Create()
        {
            return new MD5();
        }

        public byte[] ComputeHash(byte[] buffer)
        {
            return _md5.ComputeHash(buffer);
        }
    }

    public class RNGCryptoServiceProvider
    {
        public void GetBytes(byte[] data)
        {
            System.Security.Cryptography.RandomNumberGenerator.Fill(data);
        }
    }
}
