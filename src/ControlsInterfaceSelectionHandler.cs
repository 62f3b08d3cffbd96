/*
 * Converts the controls-interface selection between the view model, saved feature data tables and
 * device scripts. GetFeatureData and SetFeatureData write and read the tables. ReadConfiguration
 * and WriteConfiguration pick a call by the script's runtime type, and HandleFeatureDataReceived
 * stores read results in TempModelData. Writes take the selected interface from ModelData but the
 * available and override lists from TempModelData. The constructor fills a dictionary from
 * Interfaces values to strings, and every method uses it in both directions, so its string values
 * must match the strings held in the model parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// Handles load, save, device read and device write for the interface selection feature. Both
    /// the Model and TempModel properties of the base class are cast to
    /// ControlsInterfaceSelectionViewModelData.
    /// </summary>
    internal class ControlsInterfaceSelectionHandler : FeatureDataHandlerBase, IFileDataHandler
    {
        #region Constructor

        /// <summary>
        /// Reverse lookups scan this dictionary by value with Single(), so each string must appear
        /// only once. A string with no entry, or one shared by two keys, makes those calls throw.
        /// </summary>
        private readonly Dictionary<Interfaces, string> _interfacesLookup =
            new Dictionary<Interfaces, string>();
        
        public ControlsInterfaceSelectionHandler(ControlsInterfaceSelectionViewModel model) : base(model, FeatureSet.ControlsInterfaceSelection.FeatureId)
        {
            // Dictionary.Add throws on a duplicate key, so each Interfaces value is listed once
            // here; all fifteen entries are added before any other method can run.
            _interfacesLookup.Add(Interfaces.None, StringLookup.fh(29246));
            _interfacesLookup.Add(Interfaces.Touch, StringLookup.fh(29216));
            _interfacesLookup.Add(Interfaces.OnePushButton, StringLookup.fh(29383));
            _interfacesLookup.Add(Interfaces.AnalogRotary, StringLookup.fh(29407));
            _interfacesLookup.Add(Interfaces.OneToTenVolt, StringLookup.fh(29235));
            _interfacesLookup.Add(Interfaces.MinDimLevelOneToTenVolt, FeatureSet.MinDimLevelOneToTenVolt.FeatureId);
            _interfacesLookup.Add(Interfaces.TouchAndDim, FeatureSet.TouchAndDim.FeatureId);
            _interfacesLookup.Add(Interfaces.LineSwitch, FeatureSet.LineSwitch.FeatureId);
            _interfacesLookup.Add(Interfaces.CodedMains, FeatureSet.CodedMains.FeatureId);
            _interfacesLookup.Add(Interfaces.AmpDim, FeatureSet.AmpDim.FeatureId);
            _interfacesLookup.Add(Interfaces.Dali, StringLookup.fh(29424));
            _interfacesLookup.Add(Interfaces.LumiStep, FeatureSet.LumiStep.FeatureId);
            _interfacesLookup.Add(Interfaces.Dynadim, FeatureSet.Dynadim.FeatureId);
            _interfacesLookup.Add(Interfaces.AutoDetect, StringLookup.fh(29403));
            _interfacesLookup.Add(Interfaces.Undefined, StringLookup.fh(29389));
        }

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if the base Model is some other view
        /// model type.
        /// </summary>
        private ControlsInterfaceSelectionViewModelData ModelData => (ControlsInterfaceSelectionViewModelData)Model;
        private ControlsInterfaceSelectionViewModelData TempModelData => (ControlsInterfaceSelectionViewModelData)TempModel;
        #endregion


        #region IDataHandler

        public bool IsDataValidForSaving()
        {
            return Model.IsValid;
        }

        /// <summary>
        /// When the model is invalid, the method reports an error and still returns the
        /// FeatureData, with no items in it. When the model is valid it always adds the
        /// selected-interface item, and adds the override item only when the model has override
        /// functionality.
        /// </summary>
        public FeatureData GetFeatureData(bool allowSaving)
        {
            var featureModel = ModelData;
            var featureData = new FeatureData(FeatureId, featureModel.FeatureIdExtension, featureModel.FeatureVersion);

            if (!featureModel.IsValid)
            {
                var message = StringLookup.fh(29415);
                InvokeErrorMessage(message);
            }
            else
            {
                var featureItemData = new FeatureItemData();

                featureItemData.ItemName = FeatureSet.ControlsInterfaceSelection.SelectedInterface;
                featureItemData.FeatureData = GetSelectedInterfaceTable();
                featureData.ItemData.Add(featureItemData.ItemName, featureItemData);

                if (featureModel.HasOverrideFunctionality)
                {
                    featureItemData = new FeatureItemData();

                    featureItemData.ItemName = FeatureSet.ControlsInterfaceSelection.OverrideInterfaces;
                    featureItemData.FeatureData = GetOverrideInterfaceTable();
                    featureData.ItemData.Add(featureItemData.ItemName, featureItemData);
                }
            }

            return featureData;
        }

        /// <summary>
        /// Builds a one-column, one-row table whose column name is the same as the item key, so
        /// SetFeatureData can read Rows[0] by that name.
        /// </summary>
        private DataTable GetSelectedInterfaceTable()
        {
            var selectedInterfaceTable = new DataTable();
            selectedInterfaceTable.Columns.Add(FeatureSet.ControlsInterfaceSelection.SelectedInterface,
                typeof (string));
            selectedInterfaceTable.Rows.Add(new object[] {ModelData.SelectedInterfaceText});
            return selectedInterfaceTable;
        }

        /// <summary>
        /// Strips the first AutoDetect string and the first None string from the available list
        /// (List.Remove removes one match only). For example, [AutoDetect, None, X] leaves [X], so
        /// the method returns true with X. With [X, Y] it sets X but returns false, and with an
        /// empty list it sets Undefined and returns false. The out value only counts when the
        /// result is true.
        /// </summary>
        private bool TryGetSingleAvailableInterface(out Interfaces availableInterface, ControlsInterfaceSelectionViewModelData model)
        {
            var availableInterfaces = model.AvailableInterfaces.Parameters.Select(interfaceString => interfaceString.Value).ToList();
            availableInterfaces.Remove(_interfacesLookup[Interfaces.AutoDetect]);
            availableInterfaces.Remove(_interfacesLookup[Interfaces.None]);
            availableInterface = Interfaces.Undefined;

            if (availableInterfaces.Any())
            {
                availableInterface = _interfacesLookup.Where(x => x.Value == availableInterfaces[0])
                    .Select(x => x.Key)
                    .Single();
            }

            return availableInterfaces.Count == 1;
        }

        /// <summary>
        /// Reads the parameter at the index held in SelectedInterface.Value, then maps its Value
        /// back to an enum. Returns Undefined when no dictionary entry matches.
        /// </summary>
        private Interfaces GetSelectedInterface(ControlsInterfaceSelectionViewModelData model)
        {
            var selectedInterfaces =
                _interfacesLookup.Where(x => x.Value == model.AvailableInterfaces.Parameters[model.SelectedInterface.Value].Value)
                    .Select(x => x.Key)
                    .ToArray();

            if (selectedInterfaces.Any())
            {
                return selectedInterfaces.Single();
            }

            return Interfaces.Undefined;
        }

        /// <summary>
        /// Maps each parameter by its Name. Any name that is not in the dictionary makes Single()
        /// throw, so the names must match the dictionary strings exactly.
        /// </summary>
        private List<Interfaces> GetAvailableInterfaces(ControlsInterfaceSelectionViewModelData model)
        {
            var availableInterfaces = new List<Interfaces>();
            foreach (var parameter in model.AvailableInterfaces.Parameters)
            {
                var availableInterface = _interfacesLookup.Single(x => x.Value == parameter.Name).Key;
                availableInterfaces.Add(availableInterface);
            }

            return availableInterfaces;
        }

        /// <summary>
        /// OverrideInterfaces and OverrideInterfacesEnabled are treated as parallel lists: the flag
        /// is taken at the index FindIndex gives for the first parameter equal to this one.
        /// </summary>
        private List<Interfaces> GetOverrideInterfaces(ControlsInterfaceSelectionViewModelData model)
        {
            var overrideInterfaces = new List<Interfaces>();
            foreach (var parameter in model.OverrideInterfaces.Parameters)
            {
                if (model.OverrideInterfacesEnabled.Parameters[model.OverrideInterfaces.Parameters.FindIndex(x => x.Equals(parameter))].Value)
                {
                    var selectedInterface = _interfacesLookup.Single(x => x.Value == parameter.Name).Key;
                    overrideInterfaces.Add(selectedInterface);
                }
            }

            return overrideInterfaces;
        }

        /// <summary>
        /// Uses the same parallel-list pairing as GetOverrideInterfaces, writing one row with the
        /// Name of each enabled override; with none enabled the table has a column and no rows.
        /// </summary>
        private DataTable GetOverrideInterfaceTable()
        {
            var overrideInterfacesTable = new DataTable();
            overrideInterfacesTable.Columns.Add(FeatureSet.ControlsInterfaceSelection.OverrideInterfaces, typeof(string));

            foreach (var parameter in ModelData.OverrideInterfaces.Parameters)
            {
                if (ModelData.OverrideInterfacesEnabled.Parameters[ModelData.OverrideInterfaces.Parameters.FindIndex(x => x.Equals(parameter))].Value)
                {
                    overrideInterfacesTable.Rows.Add(new object[] { parameter.Name });
                }
            }

            return overrideInterfacesTable;
        }

        /// <summary>
        /// Works on a clone of Model, so a failed load leaves the live model unchanged and only
        /// returns null. The selected-interface table must have at least one row, because Rows[0]
        /// is read without a check. The override step can also return null, and in that case no
        /// validation runs.
        /// </summary>
        public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
        {
            if (!data.ItemData.ContainsKey(FeatureSet.ControlsInterfaceSelection.SelectedInterface))
            {
                var message =
                    string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid,
                        FeatureId);
                InvokeErrorMessage(message);
                return null;
            }

            var featureModel = (ControlsInterfaceSelectionViewModelData)Model.Clone();

            var selectedInterfaceItemData = data.ItemData[FeatureSet.ControlsInterfaceSelection.SelectedInterface];
            var selectedInterfaceLongName = (string)selectedInterfaceItemData.FeatureData.Rows[0][FeatureSet.ControlsInterfaceSelection.SelectedInterface];
            
            // The index can be -1 when neither lookup in GetSelectedInterfaceIndex matches; it is
            // passed on unchanged.
            var selectedInterfaceIndex = GetSelectedInterfaceIndex(featureModel, selectedInterfaceLongName);
            featureModel.SetSelectedInterface(selectedInterfaceIndex, null);
            featureModel = SetOverrideInterfaces(featureModel, data);

            //Exit if the model is null. Data cannot be mapped to model.
            if (featureModel == null)
            {
                return null;
            }
            featureModel.Validate();

            return featureModel;
        }

        /// <summary>
        /// Does nothing unless the model has override functionality. A missing override item, or
        /// any row value that matches no override parameter Value, reports an error and returns
        /// null, which abandons the whole load. Otherwise every enabled flag is cleared and then
        /// set again for each saved string.
        /// </summary>
        private ControlsInterfaceSelectionViewModelData SetOverrideInterfaces(
            ControlsInterfaceSelectionViewModelData model, FeatureData data)
        {
            if (model.HasOverrideFunctionality)
            {
                if (!data.ItemData.ContainsKey(FeatureSet.ControlsInterfaceSelection.OverrideInterfaces))
                {
                    var message =
                        string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid,
                            FeatureId);
                    InvokeErrorMessage(message);
                    return null;
                }

                var overrideInterfaceStrings = new List<string>();
                foreach (
                    DataRow dataRow in
                        data.ItemData[FeatureSet.ControlsInterfaceSelection.OverrideInterfaces].FeatureData.Rows)
                {
                    var value = dataRow.Field<string>(FeatureSet.ControlsInterfaceSelection.OverrideInterfaces);

                    if (model.OverrideInterfaces.Parameters.All(p => p.Value != value))
                    {
                        var message =
                        string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid,
                            FeatureId);
                        InvokeErrorMessage(message);
                        return null;
                    }

                    overrideInterfaceStrings.Add(value);
                }

                //If no override interfaces available or not enabled. Disable all override interfaces.
                if (!overrideInterfaceStrings.Any() ||
                    !model.OverrideInterfacesEnabled.Parameters.Any() ||
                    !model.OverrideInterfaces.Parameters.Any())
                {
                    foreach (var parameter in model.OverrideInterfacesEnabled.Parameters)
                    {
                        parameter.Value = false;
                    }
                }
                else
                {
                    model.OverrideInterfacesEnabled.Parameters.ForEach(parameter => parameter.Value = false);
                    foreach (var overrideInterface in overrideInterfaceStrings)
                    {
                        // Each saved string must match some parameter Name; otherwise FindIndex
                        // gives -1 and the list indexer throws ArgumentOutOfRangeException.
                        model.OverrideInterfacesEnabled.Parameters[
                            model.OverrideInterfaces.Parameters.FindIndex(x => x.Name.Equals(overrideInterface))].Value = true;
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// First pass: turns each parameter Value into a long name and compares it with the saved
        /// string. The loop does not break, so the last match wins, and FindIndex then gives the
        /// first index holding that Value. Fallback: compares Value with the saved string, ignoring
        /// case under the invariant culture, so "Abc" matches "ABC". Returns -1 when both passes
        /// fail.
        /// </summary>
        private int GetSelectedInterfaceIndex(ControlsInterfaceSelectionViewModelData tempModel, string selectedInterfaceLongName)
        {
            int parameterIndex = -1;
            foreach (var availableInterfacesParameter in tempModel.AvailableInterfaces.Parameters)
            {
                var longName = FeatureSet.GetLongNameByFeatureId(availableInterfacesParameter.Value);
                if (longName != null && longName.Equals(selectedInterfaceLongName))
                {
                    parameterIndex = tempModel.AvailableInterfaces.Parameters.FindIndex(x => x.Value.Equals(availableInterfacesParameter.Value));
                }
            }

            if (parameterIndex == -1)
            {
                parameterIndex = tempModel.AvailableInterfaces.Parameters.FindIndex(
                                            x => x.Value.ToLower(CultureInfo.InvariantCulture) == selectedInterfaceLongName.ToLower(CultureInfo.InvariantCulture));
            }

            return parameterIndex;
        }
        #endregion


        #region IFeatureDataHandler

        /// <summary>
        /// Pattern matching picks the first case that fits the script's runtime type, and a script
        /// of any other type queues nothing. Only the V3 controller also receives the list of
        /// available interfaces, taken from TempModelData. Each case passes ReadNode with the
        /// SelectedInterface key.
        /// </summary>
        public override void ReadConfiguration()
        {
            switch (Script)
            {
                case FeatureInterfaceController scriptV3:
                    var availableInterfaces = GetAvailableInterfaces(TempModelData);
                    ExecuteReadWriteFunction(() => scriptV3.QueueInterfaceRead(availableInterfaces, ReadNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
                case InterfaceSelectionFeature scriptV2:
                    ExecuteReadWriteFunction(() => scriptV2.ReadInterfaceState(ReadNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
                case InterfaceSelectionFeature2 scriptV1:
                    ExecuteReadWriteFunction(() => scriptV1.ReadInterfaceState(ReadNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
            }
        }

        public override void WriteConfiguration()
        {
            var selectedInterface = GetSelectedInterface(ModelData);

            // When AutoDetect is selected and exactly one real interface is available, that
            // interface is written instead; otherwise the selection is sent as it is.
            if (selectedInterface == Interfaces.AutoDetect &&
                TryGetSingleAvailableInterface(out var singleAvailableInterface, TempModelData))
            {
                selectedInterface = singleAvailableInterface;
            }

            var availableInterfaces = GetAvailableInterfaces(TempModelData);

            switch (Script)
            {
                // Only the V3 controller receives the enabled override interfaces; the other two
                // script types get just the selection and the available list.
                case FeatureInterfaceController scriptV3:
                    var overrideInterfaces = GetOverrideInterfaces(TempModelData);
                    ExecuteReadWriteFunction(() => scriptV3.QueueInterfaceWrite(selectedInterface, availableInterfaces, overrideInterfaces, WriteNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
                case InterfaceSelectionFeature scriptV2:
                    ExecuteReadWriteFunction(() => scriptV2.QueueInterfaceSelection(selectedInterface, availableInterfaces, WriteNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
                case InterfaceSelectionFeature2 scriptV1:
                    ExecuteReadWriteFunction(() => scriptV1.QueueInterfaceSelection(selectedInterface, availableInterfaces, WriteNode),
                        FeatureSet.ControlsInterfaceSelection.SelectedInterface);
                    break;
            }
        }


        /// <summary>
        /// Only the SelectedInterface feature name is handled, and other names are ignored. Each
        /// row's first column is cast to Interfaces, so it must hold a boxed value of that enum; a
        /// value with no dictionary entry throws KeyNotFoundException.
        /// </summary>
        public override void HandleFeatureDataReceived(string featureName)
        {
            if (featureName == FeatureSet.ControlsInterfaceSelection.SelectedInterface)
            {
                var selectedInterfaceTable =
                    Script.GetData(FeatureSet.ControlsInterfaceSelection.SelectedInterface);

                var selectedInterfaceStrings = new List<string>();
                foreach (DataRow dataRow in selectedInterfaceTable.Rows)
                {
                    var selectedInterface = (Interfaces) dataRow[0];
                    selectedInterfaceStrings.Add(_interfacesLookup[selectedInterface]);
                }

                // A false result marks the current action as failed with a message instead of
                // throwing, and the strings already given to the temp model are not rolled back
                // here.
                var resultStatus = TempModelData.SetSelectedInterfaces(selectedInterfaceStrings);
                if (!resultStatus)
                {
                    SetActionResultStatus(false, Strings.ReadInterfacesDoNotFit);
                }
            }
        }

        /// <summary>
        /// For the V3 controller, the memory banks are worked out from the available interfaces in
        /// ModelData (not TempModelData). Every other script type reports its own banks.
        /// </summary>
        protected override List<ushort> UsedMemoryBanks()
        {
            switch (Script)
            {
                case FeatureInterfaceController scriptV3:
                    return scriptV3.GetInterfaceAddresses(GetAvailableInterfaces(ModelData));
                default:
                    return Script.UsedMemoryBanks();
            }
        }
        #endregion
    }
}
