// Stand-in for the configurator's FeatureGenerics.Scripts framework: the queue of a feature's device actions
// and the memory-bank reads and writes they make through the communication manager.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    /// <summary>
    /// Base of a feature's script: queues actions on a device and keeps the data they read.
    /// </summary>
    public abstract class FeatureScript
    {
        private const byte LOCK_BYTE_ADDR = 0x02;
        private const byte UNLOCK_VALUE = 0x55;
        private const byte COMMAND_ENTRY_ADDR = 0x03;

        private readonly ICommunicationManager _commManager;
        private readonly List<(Action Action, string FeatureName, ReadWriteStatus Status)> _queue = new List<(Action, string, ReadWriteStatus)>();
        private int _subQueueIndex;

        protected FeatureScript(ICommunicationManager commManager)
        {
            _commManager = commManager;
        }

        /// <summary>The data read, a table per feature name.</summary>
        protected Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        /// <summary>Returns the data read for a feature name.</summary>
        public DataTable GetData(string featureName)
        {
            return FeatureData[featureName];
        }

        /// <summary>The memory banks the script uses.</summary>
        public abstract List<ushort> UsedMemoryBanks();

        /// <summary>Runs the queued actions in order; returns the names of the features that were read.</summary>
        public List<string> RunQueue()
        {
            var featuresRead = new List<string>();
            while (_queue.Count > 0)
            {
                var queued = _queue[0];
                _queue.RemoveAt(0);
                _subQueueIndex = 0;
                queued.Action();
                if ((queued.Status == ReadWriteStatus.Read || queued.Status == ReadWriteStatus.Reading) && !featuresRead.Contains(queued.FeatureName))
                {
                    featuresRead.Add(queued.FeatureName);
                }
            }
            return featuresRead;
        }

        protected void QueueAction(Action action, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            _queue.Add((action, featureName, status));
        }

        /// <summary>Queues actions that run within the current action's turn, before the next queued action.</summary>
        protected void QueueActionsToExistingSubQueue(IEnumerable<Action> actions, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            foreach (var action in actions)
            {
                _queue.Insert(_subQueueIndex++, (action, featureName, status));
            }
        }

        protected void ReadMemoryBank(ushort memoryBank, byte address, int length, Action<CommunicationMessage> callback, NetworkNode node)
        {
            var data = _commManager.ReadMemoryBank(node, memoryBank, address, length);
            callback(new CommunicationMessage(memoryBank, address, data));
        }

        protected void WriteMemoryBank(ushort memoryBank, byte address, byte[] data, NetworkNode node)
        {
            _commManager.WriteMemoryBank(node, memoryBank, address, data);
        }

        protected void UnlockMemoryBank(ushort memoryBank, NetworkNode node)
        {
            WriteMemoryBank(memoryBank, LOCK_BYTE_ADDR, new[] { UNLOCK_VALUE }, node);
        }

        protected void LockMemoryBank(ushort memoryBank, NetworkNode node)
        {
            WriteMemoryBank(memoryBank, LOCK_BYTE_ADDR, new byte[] { 0x00 }, node);
        }

        /// <summary>Writes a command and its data to a command-entry memory bank, unlocked around the write when asked.</summary>
        protected void WriteCommandEntry(ushort memoryBank, byte command, byte[] data, NetworkNode node, bool unlockMemoryBank)
        {
            if (unlockMemoryBank)
            {
                UnlockMemoryBank(memoryBank, node);
            }
            WriteMemoryBank(memoryBank, COMMAND_ENTRY_ADDR, new[] { command }.Concat(data).ToArray(), node);
            if (unlockMemoryBank)
            {
                LockMemoryBank(memoryBank, node);
            }
        }
    }
}
