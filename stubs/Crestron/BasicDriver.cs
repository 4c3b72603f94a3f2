// Stand-in for the Crestron SDK (RAD driver framework): the base classes the drivers build on.
// They keep state and forward the host's calls to the protocol, no more.
using System;

namespace Crestron.RAD.Common.Interfaces
{
    public interface ITcp
    {
        int Port { get; }
        void Initialize(Crestron.SimplSharp.IPAddress ipAddress, int port);
    }

    public interface ISerial
    {
    }

    public interface IDeviceInformation
    {
        string Id { get; }
        string Name { get; }
    }

    public class UserAttributesEventArgs : EventArgs
    {
    }
}

namespace Crestron.RAD.Common.Transports
{
    public interface ISerialTransport
    {
        void Stop();
    }

    /// <summary>Holds no link of its own: the drivers stop it and connect through the amplifier wrapper.</summary>
    public class TcpTransport : ISerialTransport
    {
        public void Stop()
        {
        }
    }

    public class GenericTransport : ISerialTransport
    {
        public void Stop()
        {
        }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    using Crestron.RAD.Common.Transports;

    public static class StringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }

    public abstract class ABasicDriver : IDisposable
    {
        public byte Id { get; protected set; }
        public int Port { get; protected set; }
        public ISerialTransport ConnectionTransport { get; protected set; }

        /// <summary>The connection state the host shows for this driver.</summary>
        public virtual bool Connected { get; protected set; }

        public virtual void Dispose()
        {
        }
    }

    public abstract class ADriverProtocol : IDisposable
    {
        protected ADriverProtocol(ISerialTransport transport, byte id)
        {
        }

        public bool IsConnected { get; private set; }
        public bool EnableLogging { get; set; }

        public virtual void Initialize(object driverData)
        {
        }

        protected virtual void ConnectionChanged(bool connected)
        {
            IsConnected = connected;
        }

        /// <summary>The host's driver log, printed while EnableLogging is set.</summary>
        protected void Log(string message)
        {
            if (EnableLogging)
            {
                Console.WriteLine("{0}: {1}", GetType().Name, message);
            }
        }

        public virtual void SetUserAttribute(string attributeId, string attributeValue)
        {
        }

        public virtual void SetUserAttribute(string attributeId, bool attributeValue)
        {
        }

        public virtual void SetUserAttribute(string attributeId, ushort attributeValue)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
