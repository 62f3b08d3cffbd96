// Stand-in for the LED driver device: plain in-memory memory banks per node, with no firmware behaviour.
using System.Collections.Generic;
using System.Linq;
using NetworkLayout;

namespace CommLayer
{
    /// <summary>
    /// A communication manager over in-memory memory banks: a read returns the stored bytes (0 where nothing
    /// was written), a write stores them and is kept, in order, in Writes.
    /// </summary>
    public class MemoryBankDevice : ICommunicationManager
    {
        /// <summary>The stored bytes by node, memory bank and address; preset them here.</summary>
        public Dictionary<(NetworkNode Node, ushort MemoryBank, byte Address), byte> Bytes { get; } = new Dictionary<(NetworkNode, ushort, byte), byte>();

        /// <summary>The writes received, in order.</summary>
        public List<(NetworkNode Node, ushort MemoryBank, byte Address, byte[] Data)> Writes { get; } = new List<(NetworkNode, ushort, byte, byte[])>();

        public byte[] ReadMemoryBank(NetworkNode node, ushort memoryBank, byte address, int length)
        {
            return Enumerable.Range(address, length).Select(a => Bytes.TryGetValue((node, memoryBank, (byte)a), out var value) ? value : (byte)0).ToArray();
        }

        public void WriteMemoryBank(NetworkNode node, ushort memoryBank, byte address, byte[] data)
        {
            Writes.Add((node, memoryBank, address, data));
            for (var i = 0; i < data.Length; i++)
            {
                Bytes[(node, memoryBank, (byte)(address + i))] = data[i];
            }
        }
    }
}
