/*
 * Builds the plug-in, its view model and data handler for one in-memory MemoryBankDevice and node
 * 1, and collects every error message the handler raises. Tests chain Select, then Write or Read
 * with a script id. Both take the script from the plug-in bound to Device, so reads see bytes
 * seeded into Device.Bytes and writes land in Device.Writes. Saved builds configuration-file data
 * for the loading path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using Example;
using FeatureControlsInterfaceSelection;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureControlsInterfaceSelection.Tests
{
    /// <summary>
    /// Joins the plug-in as the configurator does, for a device with the given interfaces.
    /// </summary>
    internal class Setup
    {
        /// <summary>
        /// Script ids passed to Plugin.GetScript.
        /// </summary>
        internal const string V1 = "InterfaceSelectionFeature2", V2 = "InterfaceSelectionFeature", V3 = "FeatureInterfaceController";
        /// <summary>
        /// These must equal the available parameter names exactly, because Select matches by Name.
        /// </summary>
        internal const string Dali = "DALI", OneToTen = "1-10V", None = "None", AutoDetect = "Auto detect", Rotary = "Analog rotary";
        internal const string Dynadim = FeatureSet.Dynadim.FeatureId, LineSwitch = FeatureSet.LineSwitch.FeatureId, AmpDim = FeatureSet.AmpDim.FeatureId, CodedMains = FeatureSet.CodedMains.FeatureId;

        internal readonly FeatureControlsInterfaceSelection Plugin = new FeatureControlsInterfaceSelection();
        internal readonly ControlsInterfaceSelectionViewModel Model;
        internal readonly FeatureDataHandlerBase Handler;
        internal readonly MemoryBankDevice Device = new MemoryBankDevice();
        internal readonly NetworkNode Node = new NetworkNode(1);
        /// <summary>
        /// Filled in raise order by the ErrorMessage handler attached in the constructor.
        /// </summary>
        internal readonly List<string> Errors = new List<string>();

        /// <summary>
        /// The order of available sets the parameter indices, with the first name at index 0. The
        /// view model is initialised with these device properties before the handler is taken from
        /// the plug-in.
        /// </summary>
        internal Setup(string[] available, params string[] overrides)
        {
            Model = (ControlsInterfaceSelectionViewModel)Plugin.GetViewModel(1);
            Plugin.InitializeViewModel(new DeviceProperties(available.ToList(), overrides.ToList()), Model);
            Handler = Plugin.GetDataHandler(Model);
            Handler.ErrorMessage += (sender, message) => Errors.Add(message);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the handler does not implement IFileDataHandler.
        /// </summary>
        internal IFileDataHandler File => (IFileDataHandler)Handler;

        internal Setup Select(string name, params string[] overrides)
        {
            // FindIndex gives -1 for an unknown name, and that -1 is passed on as the selection.
            // Returning this allows new Setup(...).Select(...) chains.
            Model.SetSelectedInterface(Model.AvailableInterfaces.Parameters.FindIndex(p => p.Name == name), overrides.ToList());
            return this;
        }

        /// <summary>Configuration-file data with the selected interface's text and, unless null, the override interfaces.</summary>
        internal static FeatureData Saved(string selectedInterface, params string[] overrides)
        {
            var data = new FeatureData(FeatureSet.ControlsInterfaceSelection.FeatureId, null, 1);
            foreach (var (itemName, rows) in new[] { (FeatureSet.ControlsInterfaceSelection.SelectedInterface, new[] { selectedInterface }), (FeatureSet.ControlsInterfaceSelection.OverrideInterfaces, overrides) })
            {
                // A caller writing Saved(x, null) passes a null array, so no override item is
                // added at all. An empty array would instead add an empty table.
                if (rows is null)
                {
                    continue;
                }
                // Each item becomes a one-column string table named after the item, with one row
                // per value.
                var table = new DataTable();
                table.Columns.Add(itemName, typeof(string));
                foreach (var row in rows)
                {
                    table.Rows.Add(row);
                }
                data.ItemData.Add(itemName, new FeatureItemData { ItemName = itemName, FeatureData = table });
            }
            return data;
        }

        internal void Write(string scriptId)
        {
            Handler.Write(Plugin.GetScript(scriptId, Device), Node);
        }

        internal ControlsInterfaceSelectionViewModelData Read(string scriptId)
        {
            return (ControlsInterfaceSelectionViewModelData)Handler.Read(Plugin.GetScript(scriptId, Device), Node);
        }

        /// <summary>The bytes written, as bank@address=data, lock byte writes left out unless asked.</summary>
        internal string[] Written(bool withLockBytes = false)
        {
            // Bank is padded to four hex digits and address to two, with data bytes joined by
            // dashes. For example, bank 0x6402, address 0x03 and data 02 01 01 give
            // "6402@03=02-01-01".
            return Device.Writes.Where(w => withLockBytes || w.Address != 0x02).Select(w => $"{w.MemoryBank:X4}@{w.Address:X2}={BitConverter.ToString(w.Data)}").ToArray();
        }
    }

    /// <summary>
    /// A view model of another feature.
    /// </summary>
    internal class OtherViewModel : FeatureViewModel
    {
        internal OtherViewModel() : base("OTHER", "Other", 1, null)
        {
        }

        public override void InitializeParameterDictionary()
        {
            Parameters = new Dictionary<string, Parameter>();
        }

        public override object Clone()
        {
            return new OtherViewModel();
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            // Any other OtherViewModel counts as equal, whatever the compare flags say.
            return other is OtherViewModel;
        }
    }
}
