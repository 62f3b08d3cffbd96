/*
 * Reads and writes which control interfaces are enabled on a network node, where each interface is
 * a one-byte flag at a fixed address in its own memory bank. A queued read calls
 * ReadInterfaceSettings, which issues one bank read per available interface and sets a
 * pending-reply counter. Each reply passes through OnInterfaceMessageReceived, which collects the
 * interfaces whose flag is 1; when the counter reaches zero, NotifyEnabledInterfaces adds one
 * selected-interface row per collected interface, or an Undefined row if none were collected. A
 * queued write is validated first, then sets each available interface's flag to 1 if it is
 * selected or overridden and to 0 otherwise. _enabledInterfaces and _pendingReads carry state
 * between the queueing call, the read pass and the reply handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayerInterface;
using FeatureControlsInterfaceSelection;
using NetworkLayout;
using static Utility.FeatureSet;
using static Utility.FeatureSet.ControlsInterfaceSelection;

internal class FeatureInterfaceController : InterfaceSelectionFeature
{

    /// <summary>
    /// Each interface is a pair of constants: its memory bank and the byte offset of its enabled
    /// flag in that bank. Reads, writes and reply matching all use the same pair.
    /// </summary>
    private const UInt16 ZTV_MB = 0x6409;
    private const byte ZTV_ENABLED_ADDR = 0x06;


    private const UInt16 LINESWITCH_MB = 0x6405;
    private const byte LINESWITCH_ENABLED_ADDR = 13;


    private const UInt16 AMPDIM_MB = 0x6408;
    private const byte AMPDIM_ENABLED_ADDR = 12;

    private const UInt16 LUMISTEP_MB = 0x2200;
    private const byte LUMISTEP_ENABLED_ADDR = 0x4;

    private const UInt16 DYNADIM_MB = 0x6403;
    private const byte DYNADIM_ENABLED_ADDR = 0x4;

    private const UInt16 CODEDMAINS_MB = 0x2400;
    private const byte CODEDMAINS_ENABLED_ADDR = 0x4;

    /// <summary>
    /// Recreated by each QueueInterfaceRead, filled by reply handling, and consumed by
    /// NotifyEnabledInterfaces.
    /// </summary>
    private List<Interfaces> _enabledInterfaces;
    /// <summary>
    /// Number of bank reads still awaiting a reply. ReadInterfaceSettings sets it, and each
    /// received message decrements it.
    /// </summary>
    private int _pendingReads;

    internal new const string ScriptId = nameof(FeatureInterfaceController);

    internal FeatureInterfaceController(CommLayer.ICommunicationManager commManager) : base(commManager)
    {
    }

    /// <summary>
    /// Maps interfaces to their banks in a fixed order (OneToTenVolt, LineSwitch, AmpDim, LumiStep,
    /// Dynadim, CodedMains), whatever the input order. For example, {Dynadim, LineSwitch} gives the
    /// LineSwitch bank first and the Dynadim bank second. Interfaces without a bank add nothing.
    /// </summary>
    internal List<ushort> GetInterfaceAddresses(ICollection<Interfaces> availableInterfaces)
    {
        var banks = new List<ushort>();
        if (availableInterfaces.Contains(Interfaces.OneToTenVolt))
        {
            banks.Add(ZTV_MB);
        }

        if (availableInterfaces.Contains(Interfaces.LineSwitch))
        {
            banks.Add(LINESWITCH_MB);
        }

        if (availableInterfaces.Contains(Interfaces.AmpDim))
        {
            banks.Add(AMPDIM_MB);
        }

        if (availableInterfaces.Contains(Interfaces.LumiStep))
        {
            banks.Add(LUMISTEP_MB);
        }

        if (availableInterfaces.Contains(Interfaces.Dynadim))
        {
            banks.Add(DYNADIM_MB);
        }

        if (availableInterfaces.Contains(Interfaces.CodedMains))
        {
            banks.Add(CODEDMAINS_MB);
        }

        return banks;
    }


    internal void QueueInterfaceRead(List<Interfaces> availableInterfaces, NetworkNode node)
    {
        // Resetting the list before queueing keeps interfaces collected by an earlier read out of
        // this one.
        this._enabledInterfaces = new List<Interfaces>();
        FeatureData[SelectedInterface].Clear();
        QueueAction(() => ReadInterfaceSettings(availableInterfaces, node), SelectedInterface, ReadWriteStatus.Reading, node);
    }
    
    internal void QueueInterfaceWrite(Interfaces selectedInterface, List<Interfaces> availableInterfaces, List<Interfaces> overrideInterfaces, NetworkNode node)
    {
        // Validation runs before queueing, so invalid arguments throw to the caller rather than
        // inside the queued action.
        if (availableInterfaces.Count == 0)
        {
            throw new ArgumentException(Strings.NoAvailableInterfaces);
        }

        if (!availableInterfaces.Contains(selectedInterface))
        {
            throw new ArgumentException(Strings.SelectedInterfaceNotAvailable);
        }

        FeatureData[SelectedInterface].Clear();
        QueueAction(() => WriteInterfaceSettings(selectedInterface, availableInterfaces, overrideInterfaces, node), SelectedInterface, ReadWriteStatus.Writing, node);
    }

    protected virtual void ReadInterfaceSettings(List<Interfaces> availableInterfaces, NetworkNode node)
    {
        FeatureData[SelectedInterface].Clear();
        // The count matches the number of reads issued below, because both use the same membership
        // tests. With OneToTenVolt and AmpDim available, it is 2, and the second reply triggers
        // NotifyEnabledInterfaces.
        _pendingReads = GetInterfaceAddresses(availableInterfaces).Count;

        if (availableInterfaces.Contains(Interfaces.OneToTenVolt))
        {
            ReadMemoryBank(ZTV_MB, ZTV_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }

        if (availableInterfaces.Contains(Interfaces.LineSwitch))
        {
            ReadMemoryBank(LINESWITCH_MB, LINESWITCH_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }

        if (availableInterfaces.Contains(Interfaces.AmpDim))
        {
            ReadMemoryBank(AMPDIM_MB, AMPDIM_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }
        
        if (availableInterfaces.Contains(Interfaces.LumiStep))
        {
            ReadMemoryBank(LUMISTEP_MB, LUMISTEP_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }

        if (availableInterfaces.Contains(Interfaces.Dynadim))
        {
            ReadMemoryBank(DYNADIM_MB, DYNADIM_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }

        if (availableInterfaces.Contains(Interfaces.CodedMains))
        {
            ReadMemoryBank(CODEDMAINS_MB, CODEDMAINS_ENABLED_ADDR, 1, OnInterfaceMessageReceived, node);
        }

        // With no available interfaces, no read is issued and no reply will reach the counter, so
        // the Undefined row is added directly here.
        if (!availableInterfaces.Any())
        {
            AddSelectedInterfaceRow(Interfaces.Undefined);
        }

    }

    protected virtual void WriteInterfaceSettings(Interfaces selectedInterface, ICollection<Interfaces> availableInterfaces, ICollection<Interfaces> overrideInterfaces, NetworkNode node)
    {
        FeatureData[Values].Clear();

        foreach (var iface in availableInterfaces)
        {
            // The flag is 1 for the selected interface and for overrides that are also available.
            // For example, selected LineSwitch, overrides {AmpDim} and available {LineSwitch,
            // AmpDim, Dynadim} write 1, 1 and 0. Overrides outside the available set are never
            // written.
            var enabled = (byte)(selectedInterface == iface || overrideInterfaces.Contains(iface) ? 0x1 : 0x0);

            WriteInterfaceEnabled(iface, enabled, node);
        }
    }

    protected override void OnInterfaceMessageReceived(CommunicationMessage message)
    {
        // Replies are matched by bank (DC) and address. Only a first data byte of exactly 1 marks
        // the interface as enabled; any other value leaves it out.
        if (message.DC == ZTV_MB &&
            message.Addr == ZTV_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.OneToTenVolt);
            }
        }
        else if (message.DC == LINESWITCH_MB &&
                 message.Addr == LINESWITCH_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.LineSwitch);
            }
        }
        else if (message.DC == AMPDIM_MB &&
                 message.Addr == AMPDIM_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.AmpDim);
            }
        }
        else if (message.DC == LUMISTEP_MB &&
                 message.Addr == LUMISTEP_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.LumiStep);
            }
        }
        else if (message.DC == DYNADIM_MB &&
                 message.Addr == DYNADIM_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.Dynadim);
            }
        }
        else if (message.DC == CODEDMAINS_MB &&
                 message.Addr == CODEDMAINS_ENABLED_ADDR)
        {
            if (message.Data[0] == 0x01)
            {
                _enabledInterfaces.Add(Interfaces.CodedMains);
            }
        }

        // process enabled interfaces if we have all
        if (--_pendingReads == 0)
        {
            // The counter is decremented for every reply, matched or not, so this runs once the
            // number of replies equals the number of reads issued.
            NotifyEnabledInterfaces();
        }
    }

    protected void NotifyEnabledInterfaces()
    {
        // Rows are added in the order the replies arrived, not in bank order.
        foreach (var iface in _enabledInterfaces)
        {
            AddSelectedInterfaceRow(iface);
        }

        if (_enabledInterfaces.Count == 0)
        {
            // add undefined marker
            AddSelectedInterfaceRow(Interfaces.Undefined);
        }
    }



    #region private helpers

    private void WriteProtectedMemoryBank(UInt16 memorybank, byte addr, byte[] data, NetworkNode node)
    {
        // Each single-byte write is wrapped in its own unlock and lock, so the bank is locked
        // again after every write.
        UnlockMemoryBank(memorybank, node);
        WriteMemoryBank(memorybank, addr, data, node);
        LockMemoryBank(memorybank, node);
    }

    private void WriteInterfaceEnabled(Interfaces iface, byte enabled, NetworkNode node)
    {
        // Interfaces without a bank, such as Undefined, fall through to default and write nothing.
        switch (iface)
        {
            case Interfaces.OneToTenVolt:
                WriteProtectedMemoryBank(ZTV_MB, ZTV_ENABLED_ADDR, new[] { enabled }, node);
                break;
            case Interfaces.LineSwitch:
                WriteProtectedMemoryBank(LINESWITCH_MB, LINESWITCH_ENABLED_ADDR, new[] { enabled }, node);
                break;
            case Interfaces.AmpDim:
                WriteProtectedMemoryBank(AMPDIM_MB, AMPDIM_ENABLED_ADDR, new[] { enabled }, node);
                break;
            case Interfaces.LumiStep:
                WriteProtectedMemoryBank(LUMISTEP_MB, LUMISTEP_ENABLED_ADDR, new[] { enabled }, node);
                break;
            case Interfaces.Dynadim:
                WriteProtectedMemoryBank(DYNADIM_MB, DYNADIM_ENABLED_ADDR, new[] { enabled }, node);
                break;
            case Interfaces.CodedMains:
                WriteProtectedMemoryBank(CODEDMAINS_MB, CODEDMAINS_ENABLED_ADDR, new[] { enabled }, node);
                break;
            default:
                return;
        }
    }
    #endregion
}
