/*
 * Drives the plug-in through each of its jobs in turn against an in-memory device: create the
 * model, choose an interface, save and load, write, read, list memory banks, then save an
 * unselected model. One model, one data handler and one MemoryBankDevice are shared from start to
 * end. The writes leave their bytes in the device for the reads that follow, so the write loop
 * must run before the reads. InitializeViewModel has to run on a model before that model is
 * printed or given to GetDataHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using FeatureControlsInterfaceSelection;
using FeatureGenerics.DataHandler;
using NetworkLayout;
using Utility;

namespace Example
{
    /// <summary>
    /// Does the configurator's part: loads the plug-in for a device and runs each of its jobs once.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Read uses the first two ids with preset bytes and the third with whatever the write loop
        /// left in the device.
        /// </summary>
        private static readonly string[] ScriptIds = { "InterfaceSelectionFeature2", "InterfaceSelectionFeature", "FeatureInterfaceController" };

        public static void Main()
        {
            var plugin = new FeatureControlsInterfaceSelection.FeatureControlsInterfaceSelection();
            // Six available interfaces, two of which are also passed as overrides.
            var properties = new DeviceProperties(
                new List<string> { StringLookup.fh(29424), StringLookup.fh(29235), FeatureSet.LineSwitch.FeatureId, FeatureSet.AmpDim.FeatureId, FeatureSet.CodedMains.FeatureId, FeatureSet.Dynadim.FeatureId },
                new List<string> { FeatureSet.LineSwitch.FeatureId, FeatureSet.AmpDim.FeatureId });

            // create the feature for the device
            var model = (ControlsInterfaceSelectionViewModel)plugin.GetViewModel(1);
            plugin.InitializeViewModel(properties, model);
            Console.WriteLine($"available: {string.Join(", ", model.AvailableInterfaces.Parameters.Select(p => p.Name))}; overrides: {string.Join(", ", model.OverrideInterfaces.Parameters.Select(p => p.Name))}");
            // The handler is bound to this model: Write sends the model as it stands, and Read
            // starts from a clone of it.
            var handler = plugin.GetDataHandler(model);
            // Subscribed before any save so the handler's error texts are printed.
            handler.ErrorMessage += (sender, message) => Console.WriteLine($"error shown: {message}");

            // choose Dynadimmer with the LineSwitch override
            var choice = (ControlsInterfaceSelectionViewModelData)model.Clone();
            // The selection is an index into the available list; FindIndex gives -1 when the id is
            // missing.
            choice.SelectedInterface.Value = choice.AvailableInterfaces.Parameters.FindIndex(p => p.Name == FeatureSet.Dynadim.FeatureId);
            // Index 0 is the first override passed in, LineSwitch.
            choice.OverrideInterfacesEnabled.Parameters[0].Value = true;
            // Subscribed only after the clone is edited, so the printout shows just the notices
            // raised by Copy.
            model.ViewModelChanged += (sender, refreshView) => Console.WriteLine($"view model changed (refresh view: {refreshView})");
            // Copy takes a deep copy of every parameter of the choice and then validates, so later
            // edits to the choice leave the model unchanged.
            model.Copy(choice);
            Console.WriteLine($"selected: {model.SelectedInterfaceText}; overrides: {Overrides(model)}; valid: {model.IsValid}");

            // save and load
            var fileHandler = (IFileDataHandler)handler;
            var data = fileHandler.GetFeatureData(true);
            foreach (var item in data.ItemData.Values)
            {
                // Prints the first column of each row of every saved item.
                Console.WriteLine($"saved {item.ItemName}: {string.Join(", ", item.FeatureData.Rows.Cast<DataRow>().Select(r => r[0]))}");
            }
            // Loads into the same handler that saved, with both the enabled state and the
            // configuration allowed.
            var loaded = (ControlsInterfaceSelectionViewModelData)fileHandler.SetFeatureData(data, true, true);
            Console.WriteLine($"loaded: {loaded.SelectedInterfaceText}; overrides: {Overrides(loaded)}");

            // write through each script
            var device = new MemoryBankDevice();
            // NetworkNode does not override Equals, so device keys match by reference and the
            // presets below must use this same node object.
            var node = new NetworkNode(1);
            foreach (var scriptId in ScriptIds)
            {
                handler.Write(plugin.GetScript(scriptId, device), node);
                // Each write prints as bank@address=[bytes] in hex, for example
                // 6402@03=[01-01-03].
                Console.WriteLine($"{scriptId} wrote (succeeded: {handler.ActionSucceeded}): {string.Join(" ", device.Writes.Select(w => $"{w.MemoryBank:X4}@{w.Address:X2}=[{BitConverter.ToString(w.Data)}]"))}");
                // Only the log is cleared; the stored Bytes stay for the reads below.
                device.Writes.Clear();
            }

            // read through each script: V1 and V2 from preset capability bytes, V3 after its own write
            device.Bytes[(node, 0x6401, 0x07)] = 0x02;
            Read(plugin, handler, device, node, ScriptIds[0], model);
            // Reset to zero because Bytes persist and this value would otherwise carry into the
            // next read.
            device.Bytes[(node, 0x6401, 0x07)] = 0x00;
            device.Bytes[(node, 0x6401, 0x05)] = 0x08;
            Read(plugin, handler, device, node, ScriptIds[1], model);
            Read(plugin, handler, device, node, ScriptIds[2], model);

            // used memory banks
            foreach (var scriptId in ScriptIds)
            {
                // Each call hands the handler a fresh script, which becomes its current Script.
                Console.WriteLine($"{scriptId} uses memory banks: {string.Join(", ", handler.GetUsedMemoryBanks(plugin.GetScript(scriptId, device)).Select(b => b.ToString("X4")))}");
            }

            // a harmless mistake: save with no interface selected
            var unselected = plugin.GetViewModel(1);
            plugin.InitializeViewModel(properties, unselected);
            var unselectedHandler = plugin.GetDataHandler(unselected);
            unselectedHandler.ErrorMessage += (sender, message) => Console.WriteLine($"error shown: {message}");
            // With nothing selected the save gives no items and raises the handler's error
            // message.
            Console.WriteLine($"save with no interface selected gave {((IFileDataHandler)unselectedHandler).GetFeatureData(true).ItemData.Count} items");
        }

        /// <summary>
        /// Compares a model read from the device, a validated clone of the handler's model filled
        /// from the device, with the configurator's model.
        /// </summary>
        private static void Read(FeatureControlsInterfaceSelection.FeatureControlsInterfaceSelection plugin, FeatureDataHandlerBase handler, MemoryBankDevice device, NetworkNode node, string scriptId, ControlsInterfaceSelectionViewModel model)
        {
            var read = (ControlsInterfaceSelectionViewModelData)handler.Read(plugin.GetScript(scriptId, device), node);
            // compare with the model read
            Console.WriteLine($"{scriptId} read: {read.SelectedInterfaceText}; overrides: {Overrides(read)}; equals the model: {model.EqualsViewModelFromDevice(read, true, true)}");
        }

        /// <summary>
        /// Formats the overrides as id=state, for example LSW=True, AD=False.
        /// </summary>
        private static string Overrides(ControlsInterfaceSelectionViewModelData model)
        {
            return string.Join(", ", model.OverrideInterfacesWithValues.Select(o => $"{o.Key}={o.Value}"));
        }
    }
}
