// Stand-in for the configurator's communication, network and device layers: the types a feature script
// and the device properties use.
using System.Collections.Generic;
using CommLayerInterface;
using NetworkLayout;

namespace CommLayer
{
    /// <summary>
    /// Reads and writes memory banks of a node on the bus.
    /// </summary>
    public interface ICommunicationManager
    {
        byte[] ReadMemoryBank(NetworkNode node, ushort memoryBank, byte address, int length);

        void WriteMemoryBank(NetworkNode node, ushort memoryBank, byte address, byte[] data);
    }
}

namespace CommLayerInterface
{
    /// <summary>
    /// A reply of a memory-bank read: DC the bank, Addr the address, Data the bytes.
    /// </summary>
    public class CommunicationMessage
    {
        public CommunicationMessage(ushort dc, byte addr, byte[] data)
        {
            DC = dc;
            Addr = addr;
            Data = data;
        }

        public ushort DC { get; }

        public byte Addr { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// State of a queued action.
    /// </summary>
    public enum ReadWriteStatus
    {
        Read,
        Reading,
        Write,
        Writing,
        Wrote,
    }
}

namespace NetworkLayout
{
    /// <summary>
    /// A device on the bus.
    /// </summary>
    public class NetworkNode
    {
        public NetworkNode(int address)
        {
            Address = address;
        }

        public int Address { get; }
    }
}

namespace DeviceLayerInterface
{
    /// <summary>
    /// The properties of a device, as the configurator hands them to a feature.
    /// </summary>
    public interface IDeviceProperties
    {
    }
}

namespace DeviceLayerInterface.FeatureProperties
{
    /// <summary>
    /// A device's interfaces, each as the feature id or text that names it.
    /// </summary>
    public interface IPropertiesInterfaceSelection : IDeviceProperties
    {
        List<string> AvailableInterfaces { get; }

        List<string> OverrideInterfaces { get; }
    }
}
