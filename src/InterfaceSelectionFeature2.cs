/*
 * Reads and writes which controls interface a networked device uses, through queued memory-bank
 * reads and command-entry writes. A read fetches two single-byte capability fields, a feature
 * bitmask and an interface bitmask, and collects every enabled item into a shared list. When the
 * interface byte arrives, that list is reduced to one value and stored as a row in the feature
 * data table. A write validates the request, then queues one on/off command per available
 * interface, plus one for the dimmer feature when it is offered. The feature byte is read before
 * the interface byte, so a dimmer found in it is already in the list when the list is reduced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureControlsInterfaceSelection;
using FeatureGenerics.Scripts;
using NetworkLayout;
using Utility;
using static FeatureControlsInterfaceSelection.Strings;
using static Utility.FeatureSet.ControlsInterfaceSelection;

/// <summary>
/// Script used to handle the selection between controls interfaces.
/// </summary>
internal abstract class InterfaceSelectionFeatureBase : FeatureScript
{
	internal InterfaceSelectionFeatureBase(ICommunicationManager commManager) : base(commManager)
	{
		// The selected-interface table has a single column typed as Interfaces; the values table
		// is registered with no columns.
		DataTable featureTable = new DataTable();

		featureTable.Columns.Add(SelectedInterface, typeof(Interfaces));

		FeatureData.Add(SelectedInterface, featureTable);

		DataTable valuesTable = new DataTable();
		FeatureData.Add(Values, valuesTable);
	}

	/// <summary>
	/// Adds the given interfaces as data row to the feature data.
	/// </summary>
	/// <param name="selectedInterface"></param>
	protected void AddSelectedInterfaceRow(Interfaces selectedInterface)
	{
		FeatureData[SelectedInterface].Rows.Add(selectedInterface);
	}
}

/// <summary>
/// Script used to handle the selection between controls interfaces.
/// </summary>
internal class InterfaceSelectionFeature2 : InterfaceSelectionFeatureBase
{
	private const ushort CONTROLS_CAPABILITIES_MB = 0x6401;
	private const byte ENABLED_CONTROL_FEATURES = 0x05;
	private const byte ENABLED_INTERFACES_1 = 0x07;
	private const ushort CONTROLS_CMD_ENTRY_MB = 0x6402;
	private const byte SET_CONTROL_FEATURE_CMD = 0x01;
	private const byte SET_INTERFACE_CMD = 0x02;

	private const byte DYNADIMMER_FEATURE_ID = 0x03;

	internal const string ScriptId = nameof(InterfaceSelectionFeature2);

	private readonly Interfaces[] _interfaces;
	private List<Interfaces> _selectedInterfaces;

	internal InterfaceSelectionFeature2(ICommunicationManager commManager) : base(commManager)
	{
		// order of interfaces defines bit location in ENABLED_INTERFACES_1
		_interfaces = new[] { Interfaces.OneToTenVolt, Interfaces.Dali, Interfaces.Touch, Interfaces.AnalogRotary, Interfaces.OnePushButton };
	}

	public override List<ushort> UsedMemoryBanks()
	{
		return new List<ushort>();
	}

	internal void ReadInterfaceState(NetworkNode node)
	{
		// Cleared before queuing so only the row added by the read callback remains afterwards.
		FeatureData[SelectedInterface].Clear();

		QueueAction(() => ReadConfiguration(node), SelectedInterface, ReadWriteStatus.Read, node);
	}

	internal void QueueInterfaceSelection(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		// Validation throws before anything is queued, so an invalid request leaves the queue
		// untouched.
		if (availableInterfaces.Count == 0)
		{
			throw new ArgumentException(NoAvailableInterfaces);
		}

		if (!availableInterfaces.Contains(selectedInterface))
		{
			throw new ArgumentException(SelectedInterfaceNotAvailable);
		}

		FeatureData[SelectedInterface].Clear();

		QueueAction(() => QueueInterfaceActions(selectedInterface, availableInterfaces, node), SelectedInterface, ReadWriteStatus.Write, node);
	}

	protected virtual void ReadConfiguration(NetworkNode node)
	{
		// A fresh list per read; both memory-bank callbacks below append to this same instance.
		_selectedInterfaces = new List<Interfaces>();
		ReadMemoryBank(CONTROLS_CAPABILITIES_MB, ENABLED_CONTROL_FEATURES, 1, message => ReadControlsCapabilities(message), node);
		ReadMemoryBank(CONTROLS_CAPABILITIES_MB, ENABLED_INTERFACES_1, 1, message => ReadControlsCapabilities(message), node);
	}

	protected virtual void QueueInterfaceActions(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		List<Action> actions = new List<Action>();
		actions.AddRange(EnableInterface(selectedInterface, availableInterfaces, node));
		QueueActionsToExistingSubQueue(actions, SelectedInterface, ReadWriteStatus.Write, node);
	}

	private void ReadControlsCapabilities(CommunicationMessage message)
	{
		if (message.Addr == ENABLED_CONTROL_FEATURES)
		{
			// BitArray numbers bits from the least significant bit of the first byte, so feature
			// ID 3 is tested by mask 0x08.
			BitArray enabledFeatures = new BitArray(message.Data);

			bool hasDynadimmer = enabledFeatures[DYNADIMMER_FEATURE_ID];

			if (hasDynadimmer)
			{
				_selectedInterfaces.Add(Interfaces.Dynadim);
			}
		}
		else if (message.Addr == ENABLED_INTERFACES_1)
		{
			// Only the first byte is used; bits 0 to 4 map to the entries of _interfaces in order,
			// so 0x02 yields Dali.
			byte[] messageData = { message.Data[0] };
			BitArray enabledInterfaces = new BitArray(messageData);

			int index = 0;

			while (index < _interfaces.Length)
			{
				if (enabledInterfaces[index])
				{
					_selectedInterfaces.Add(_interfaces[index]);
				}
				index++;
			}

			Interfaces selectedInterface = ExtractInterface(_selectedInterfaces);

			AddSelectedInterfaceRow(selectedInterface);
		}
	}

	private IEnumerable<Action> EnableInterface(Interfaces selectedInterface, List<Interfaces> availableInterfaces, NetworkNode node)
	{
		bool containsDynadimmerInterface = availableInterfaces.Contains(Interfaces.Dynadim);

		List<Action> actions = new List<Action>();

		if (containsDynadimmerInterface)
		{
			// Selecting None turns on every available interface, including the dimmer feature.
			bool dynadimmerEnabled = selectedInterface == Interfaces.Dynadim || selectedInterface == Interfaces.None;

			actions.Add(() => WriteControlsInterfaceFeature(DYNADIMMER_FEATURE_ID, dynadimmerEnabled, node));
		}

		for (byte index = 0; index < _interfaces.Length; index++)
		{
			// Copied to a fresh local so each lambda captures its own index rather than the shared
			// loop variable.
			byte interfaceId = index;

			if (availableInterfaces.Contains(_interfaces[interfaceId]))
			{
				bool enabled = selectedInterface == _interfaces[interfaceId] || selectedInterface == Interfaces.None;

				actions.Add(() => WriteControlsInterfaceAllowedValue(interfaceId, enabled, node));
			}
		}

		return actions;
	}

	private void WriteControlsInterfaceFeature(byte featureId, bool enabled, NetworkNode node)
	{
		// Payload is { enable flag (1 or 0), feature ID }; the allowed-value command below uses
		// the same layout with an interface ID.
		byte[] data = { 0x00, featureId };
		data[0] = (byte)(!enabled ? 0 : 1);

		WriteCommandEntry(CONTROLS_CMD_ENTRY_MB, SET_CONTROL_FEATURE_CMD, data, node, true);
	}

	private void WriteControlsInterfaceAllowedValue(byte interfaceId, bool enabled, NetworkNode node)
	{
		byte[] data = { 0x00, interfaceId };
		data[0] = (byte)(!enabled ? 0 : 1);

		WriteCommandEntry(CONTROLS_CMD_ENTRY_MB, SET_INTERFACE_CMD, data, node, true);
	}

	private Interfaces ExtractInterface(List<Interfaces> enabledInterfaces)
	{
		// More than one enabled item, e.g. Dynadim plus Dali, is reported as None, matching how a
		// write of None enables all of them.
		if (enabledInterfaces.Count > 1)
		{
			return Interfaces.None;
		}

		// An empty list is reported as AnalogRotary rather than None.
		return enabledInterfaces.Count == 0 ? Interfaces.AnalogRotary : enabledInterfaces[0];
	}
}
