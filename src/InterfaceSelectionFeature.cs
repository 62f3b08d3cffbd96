using CommLayerInterface;
using FeatureControlsInterfaceSelection;
using NetworkLayout;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utility;
using static FeatureControlsInterfaceSelection.Strings;

internal class InterfaceSelectionFeature : InterfaceSelectionFeatureBase
{
	#region constants
	private const ushort CONTROLS_CAPABILITIES_MB = 0x6401;
	private const byte ENABLED_CONTROL_FEATURES = 0x05;
	private const byte ENABLED_INTERFACES_1 = 0x07;
	private const byte ENABLED_INTERFACES_2 = 0x09;
	private const ushort CONTROLS_CMD_ENTRY_MB = 0x6402;
	private const byte SET_CONTROL_FEATURE_CMD = 0x01;
	private const byte SET_INTERFACE_CMD = 0x02;
	private const byte DYNADIMMER_FEATURE_ID = 0x03;
	#endregion

	internal const string ScriptId = nameof(InterfaceSelectionFeature);

	private byte _firstInterfacesSetData = 0;															// stores the 1st part of the interface set data
	private List<Interfaces> _selectedInterfaces;														// stores the selected interface (parsed)

	protected Interfaces[] InterfaceTable
	{
		get;
		set;
	}	// order of interfaces defines bit location in memory bank

	internal InterfaceSelectionFeature(CommLayer.ICommunicationManager commManager) : base(commManager)
	{
		// Each entry's index is both the bit position decoded on read and the interface id written
		// on write. Reordering or inserting entries changes both.
		InterfaceTable = new[] { Interfaces.OneToTenVolt, Interfaces.Dali, Interfaces.Touch, Interfaces.AnalogRotary, Interfaces.OnePushButton,
			Interfaces.TouchAndDim, Interfaces.LineSwitch, Interfaces.AmpDim, Interfaces.CodedMains, Interfaces.LumiStep, Interfaces.MinDimLevelOneToTenVolt };
	}

	public override List<ushort> UsedMemoryBanks()
	{
		return new List<ushort>();
	}

	/// <summary>
	/// Queues a read of the selected interface from the DIMM. The read
	/// is performed by <see cref="ReadSelectedInterface(NetworkNode)"/>.
	/// </summary>
	/// <param name="node"></param>
	#region Read/Write Methods
	internal void ReadInterfaceState(NetworkNode node)
	{
		// Cleared before queueing so a value from an earlier read is not shown while this read is
		// pending.
		FeatureData[FeatureSet.ControlsInterfaceSelection.SelectedInterface].Clear();
		QueueAction(delegate 
		{ 
			ReadSelectedInterface(node); 
		}, FeatureSet.ControlsInterfaceSelection.SelectedInterface,
										ReadWriteStatus.Read, node);
	}

	/// <summary>
	/// Writes the selected interface for the DIMM
	/// An exception will be thrown if the list of available interfaces is empty or if the provided interface is not
	/// in the list of available interfaces.
	/// </summary>
	/// <param name="selectedInterface"></param>
	/// <param name="availableInterfaces"></param>
	/// <param name="node"></param>
	internal void QueueInterfaceSelection(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		// Checked before Contains so an empty list reports its own error rather than "not
		// available".
		if (availableInterfaces.Count == 0)
			throw new ArgumentException(NoAvailableInterfaces);
		if (!availableInterfaces.Contains(selectedInterface))
			throw new ArgumentException(SelectedInterfaceNotAvailable);

		FeatureData[FeatureSet.ControlsInterfaceSelection.SelectedInterface].Clear();
		QueueAction(delegate 
		{ 
			WriteSelectedInterface(selectedInterface, availableInterfaces, node); 
		}, FeatureSet.ControlsInterfaceSelection.SelectedInterface,
										ReadWriteStatus.Wrote, node);
	}

	/// <summary>
	/// Read the selected interface by reading the configuration memory banks and parsing out the information.
	/// This function does a hardware read from the DIMM.
	/// </summary>
	/// <param name="node"></param>
	protected virtual void ReadSelectedInterface(NetworkNode node)
	{
		// A fresh list for each read, so replies from an earlier read are not merged into this
		// one.
		_selectedInterfaces = new List<Interfaces>();
		ReadMemoryBank(CONTROLS_CAPABILITIES_MB, ENABLED_CONTROL_FEATURES, 0x01, OnInterfaceMessageReceived, node);
		ReadMemoryBank(CONTROLS_CAPABILITIES_MB, ENABLED_INTERFACES_1, 0x01, OnInterfaceMessageReceived, node);
		ReadMemoryBank(CONTROLS_CAPABILITIES_MB, ENABLED_INTERFACES_2, 0x01, OnInterfaceMessageReceived, node);
	}

	/// <summary>
	/// Handles the replies of the capability memory bank reads and records the enabled interfaces.
	/// </summary>
	/// <param name="message"></param>
	protected virtual void OnInterfaceMessageReceived(CommunicationMessage message)
	{
		if (message.Addr == ENABLED_CONTROL_FEATURES)
		{
			// the dynadimmer feature bit marks the dynadimmer interface as enabled
			BitArray featureBits = new BitArray(message.Data);
			// Index 3 is bit 3 of the first data byte, with mask 0x08.
			if (featureBits[DYNADIMMER_FEATURE_ID])
				_selectedInterfaces.Add(Interfaces.Dynadim);
			return;
		}
		if (message.Addr == ENABLED_INTERFACES_1)
		{
			// store enough information to parse the interface setting
			_firstInterfacesSetData = message.Data[0];
			return;
		}
		// This branch uses _firstInterfacesSetData and ends the read, so the ENABLED_INTERFACES_1
		// and ENABLED_CONTROL_FEATURES replies must be handled first. Otherwise a stale first byte
		// is used or Dynadim is missed. That depends on the read order in ReadSelectedInterface.
		if (message.Addr != ENABLED_INTERFACES_2)
			return;

		// The two bytes form one bit field, least significant bit first: bits 0-7 come from the
		// first byte and bits 8-15 from the second. Only the first 11 bits map to InterfaceTable
		// entries. For example, 0x05 and 0x04 set bits 0, 2 and 10, which gives OneToTenVolt,
		// Touch and MinDimLevelOneToTenVolt.
		BitArray receivedBits = new BitArray(new byte[] { _firstInterfacesSetData, message.Data[0] });
		for (int b = 0; b < InterfaceTable.Length; b++)
			if (receivedBits[b])
				_selectedInterfaces.Add(InterfaceTable[b]);
		AddSelectedInterfaceRow(IdentifySelectedInterface(_selectedInterfaces));
	}

	/// <summary>
	/// Parses out the currently selected interface from multiple enabled interfaces.
	/// </summary>
	/// <param name="enabledInterfaces"></param>
	private static Interfaces IdentifySelectedInterface(List<Interfaces> enabledInterfaces)
	{
		// One enabled interface is reported as itself, none as None, and several as AutoDetect.
		if(enabledInterfaces.Count == 1)
		{
			return enabledInterfaces[0];
		}
		else if(enabledInterfaces.Count == 0)
		{
			return Interfaces.None;
		}

		return Interfaces.AutoDetect;
	}

	/// <summary>
	/// Write the selected interface by queueing the command entry writes
	/// that configure each available interface.
	/// </summary>
	/// <param name="selectedInterface"></param>
	/// <param name="availableInterfaces"></param>
	/// <param name="node"></param>
	protected virtual void WriteSelectedInterface(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		List<Action> actions = new List<Action>();
		actions.AddRange(ConfigureInterface(selectedInterface, availableInterfaces, node));
		QueueActionsToExistingSubQueue(actions, FeatureSet.ControlsInterfaceSelection.SelectedInterface,	ReadWriteStatus.Wrote, node);
	}

	/// <summary>
	/// Write a bit to the command entry for the control feature protocol
	/// </summary>
	/// <param name="featureId"></param>
	/// <param name="enabled"></param>
	/// <param name="node"></param>
	protected virtual void WriteFeatureCommandEntry(byte featureId, bool enabled, NetworkNode node)
	{
		// The payload is [enable flag, id], where 0x01 enables and 0 disables.
		byte[] data = enabled ? new byte[] { 0x01, featureId } : new byte[] { 0, featureId };
		WriteCommandEntry(CONTROLS_CMD_ENTRY_MB, SET_CONTROL_FEATURE_CMD, data, node, true);
	}

	/// <summary>
	/// Write a bit to the command entry for the interface selection protocol
	/// </summary>
	/// <param name="interfaceId"></param>
	/// <param name="enabled"></param>
	/// <param name="node"></param>
	protected virtual void WriteInterfaceCommandEntry(byte interfaceId, bool enabled, NetworkNode node)
	{
		byte[] data = enabled ? new byte[] { 0x01, interfaceId } : new byte[] { 0, interfaceId };
		WriteCommandEntry(CONTROLS_CMD_ENTRY_MB, SET_INTERFACE_CMD, data, node, true);
	}
	#endregion

	#region helper methods
	/// <summary>
	/// Enumerates across the interface set and generates the actions needed to configure the feature
	/// </summary>
	/// <param name="selectedInterface"></param>
	/// <param name="availableInterfaces"></param>
	/// <param name="node"></param>
	/// <returns></returns>
	protected virtual IEnumerable<Action> ConfigureInterface(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		List<Action> actions = new List<Action>();

		// Dynadim has no InterfaceTable slot, so it is switched through the control feature
		// command rather than an interface command.
		if (availableInterfaces.Contains(Interfaces.Dynadim))
		{
			// AutoDetect enables every available interface, including Dynadim.
			bool dynadimmerEnabled = (selectedInterface == Interfaces.Dynadim) || (selectedInterface == Interfaces.AutoDetect);
			actions.Add(() => { WriteFeatureCommandEntry(DYNADIMMER_FEATURE_ID, dynadimmerEnabled, node); });
		}
		
		// loop through the currently supported inferfaces
		for (byte index = 0; index < InterfaceTable.Length; index++)
		{
			if (!availableInterfaces.Contains(InterfaceTable[index]))
				continue;

			// store the interface ID in a local variable so that the lambda closure stores the correct interface id
			byte interfaceId = index;
			// Interfaces that are available but not selected are explicitly disabled, so switching
			// from one interface to another leaves only one enabled.
			bool enabled = (selectedInterface == InterfaceTable[interfaceId]) || (selectedInterface == Interfaces.AutoDetect);
			actions.Add(() => { WriteInterfaceCommandEntry(interfaceId, enabled, node); });
		}
		return actions;
	}
	#endregion
}
