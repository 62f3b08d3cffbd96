/*
 * Holds the interface-selection state as four entries in the base Parameters dictionary: the
 * available interfaces, the selected index into them, the override interface names and a parallel
 * list of enabled flags. Every property reads or writes those entries by key, so
 * InitializeParameterDictionary must run before any of them is touched, and both constructors call
 * it first. SetSelectedInterfaces maps a list of incoming interface ids to a selected index plus
 * enabled overrides. SelectedInterfaceText and EqualsViewModelFromDevice turn the index back into
 * a name for display and comparison. Clone and Copy carry the state between instances.
 */
using FeatureGenerics.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FeatureControlsInterfaceSelection
{
    public partial class ControlsInterfaceSelectionViewModelData : FeatureViewModel
    {
        public bool HasOverrideFunctionality { get; set; } = false;
        public Parameter<int> SelectedInterface
        {
            get { return (Parameter<int>)Parameters[ControlsInterfaceSelectionParameters.SelectedInterface]; }
            set { Parameters[ControlsInterfaceSelectionParameters.SelectedInterface] = value; }
        }
        /// <summary>
        /// Returns empty for no selection or for an index outside the available list. Otherwise it
        /// returns the name at that index, replaced by the feature set's long name when one is
        /// found. Example: with three interfaces, both index 3 and the initial -1 give an empty
        /// string.
        /// </summary>
        public string SelectedInterfaceText
        {
            get
            {

                if (SelectedInterface is null)
                    return String.Empty;
                if (AvailableInterfaces.Parameters.Count <= SelectedInterface.Value) return String.Empty;
                if (SelectedInterface.Value < 0) return String.Empty;
                string Result = AvailableInterfaces.Parameters[SelectedInterface.Value].Name;
                string longName = Utility.FeatureSet.GetLongNameByFeatureId(Result);
                if (longName != null)
                    Result = longName;
                return Result;
            }
        }
        public ContainerParameter<Parameter<string>> AvailableInterfaces
        {
            get { return (ContainerParameter<Parameter<string>>)Parameters[ControlsInterfaceSelectionParameters.AvailableInterfaces]; }
            set
            {
                // Setting the list also resets the selected index's upper bound: three interfaces
                // give Max 2, and an empty list gives Max -1.
                Parameters[ControlsInterfaceSelectionParameters.AvailableInterfaces] = value;
                ((Parameter<int>)Parameters[ControlsInterfaceSelectionParameters.SelectedInterface]).Max = value.Parameters.Count - 1;
            }
        }
        public ContainerParameter<Parameter<string>> OverrideInterfaces
        {
            get { return (ContainerParameter<Parameter<string>>)Parameters[ControlsInterfaceSelectionParameters.OverrideInterfaces]; }
            set
            {
                Parameters[ControlsInterfaceSelectionParameters.OverrideInterfaces] = value;
            }
        }
        public ContainerParameter<Parameter<bool>> OverrideInterfacesEnabled
        {
            get { return (ContainerParameter<Parameter<bool>>)Parameters[ControlsInterfaceSelectionParameters.OverrideInterfacesEnabled]; }
            set
            {
                Parameters[ControlsInterfaceSelectionParameters.OverrideInterfacesEnabled] = value;
            }
        }
        public Dictionary<string, bool> OverrideInterfacesWithValues
        {
            get
            {
                Dictionary<string, bool> result = new Dictionary<string, bool>();
                // Builds a name-to-enabled map by position. If the two containers differ in length
                // it returns an empty map instead of pairing mismatched entries, and a repeated
                // name makes Dictionary.Add throw.
                if (OverrideInterfaces.Parameters.Count != OverrideInterfacesEnabled.Parameters.Count)
                    return result;
                for (int i = 0; i < OverrideInterfaces.Parameters.Count; i++)
                {
                    result.Add(OverrideInterfaces.Parameters[i].Value, OverrideInterfacesEnabled.Parameters[i].Value);
                }


                return result;
            }
        }

        public ControlsInterfaceSelectionViewModelData(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
                : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // Parameters must exist before the selected-index entry is fetched. Value -1 marks no
            // selection, and Max 10 holds only until AvailableInterfaces is assigned.
            InitializeParameterDictionary();
            Parameter<int> selectedInterfaceParameter = (Parameter<int>)Parameters[ControlsInterfaceSelectionParameters.SelectedInterface];
            selectedInterfaceParameter.Min = 0;
            selectedInterfaceParameter.Max = 10;
            selectedInterfaceParameter.Value = -1;
        }

        /// <summary>
        /// Used by Clone: it builds fresh parameter entries and then fills them with base.Copy,
        /// bypassing this class's Copy override, so cloning raises no view-model-changed event.
        /// </summary>
        private ControlsInterfaceSelectionViewModelData(ControlsInterfaceSelectionViewModelData model)
            : base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            this.HasOverrideFunctionality = model.HasOverrideFunctionality;
            this.InitializeParameterDictionary();
            base.Copy(model);
        }

        /// <summary>
        /// Returns true when the list is empty, which changes nothing, or when it could be applied.
        /// Returns false when it was rejected and the selection cleared to -1.
        /// </summary>
        public bool SetSelectedInterfaces(List<string> interfaces)
        {
            int newValue = default;

            if (interfaces.Any())
            {
                int interfacesLength = interfaces.Count;
                // A single id is selected directly and leaves the overrides untouched. A Cli
                // request on a device that lacks Cli falls back to the entry named by the
                // interface-selection short name, and First throws if that entry is missing too.
                // Any other unknown id gives index -1 through FindIndex.
                if (interfacesLength <= 1)
                {
                    Parameter<string> cliInterface = AvailableInterfaces.Parameters.FirstOrDefault(s => s.Name == Utility.FeatureSet.Cli.FeatureId);
                    if (interfaces.First() == Utility.FeatureSet.Cli.FeatureId && cliInterface is null)
                        newValue = AvailableInterfaces.Parameters.IndexOf(AvailableInterfaces.Parameters.First(s => s.Name == Utility.FeatureSet.ControlsInterfaceSelection.ShortName));
                    else
                        newValue = AvailableInterfaces.Parameters.FindIndex(s => s.Name == interfaces.First());

                    SetSelectedInterface(newValue, null);
                }
                else if (interfaces.Contains(Utility.FeatureSet.Dynadim.FeatureId) || interfaces.Contains(Utility.FeatureSet.CodedMains.FeatureId))
                {
                    // Several ids need a Dynadim or CodedMains id among them, and Dynadim wins
                    // when both appear. That one is selected and the rest are enabled as
                    // overrides. Example: [Dynadim, A] with override names [A] selects Dynadim,
                    // enables A and returns true.
                    string featId = interfaces.Contains(Utility.FeatureSet.Dynadim.FeatureId) ? Utility.FeatureSet.Dynadim.FeatureId : Utility.FeatureSet.CodedMains.FeatureId;

                    newValue = AvailableInterfaces.Parameters.IndexOf(AvailableInterfaces.Parameters.First(s => s.Name == featId));
                    SetSelectedInterface(newValue, interfaces.Where(inter => inter != featId).ToList());

                    // Any remaining id that is not an override name rejects the whole request: the
                    // selection goes to -1 and both override containers are emptied.
                    if (interfaces.Any(inter => OverrideInterfaces.Parameters.FindIndex(s => s.Name == inter) == -1 && inter != featId))
                    {
                        SelectedInterface.Value = -1;
                        if (!(OverrideInterfacesEnabled is null))
                            OverrideInterfacesEnabled.Parameters.Clear();

                        if (!(OverrideInterfaces is null))
                            OverrideInterfaces.Parameters.Clear();

                        return false;
                    }
                }
                else
                {
                    // Several ids without Dynadim or CodedMains cannot be represented, so only the
                    // selection is cleared and the overrides are kept.
                    SelectedInterface.Value = -1;
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Selects the available interface at the index and, with a list, enables exactly the override interfaces in it;
        /// null leaves the overrides as they are.
        /// </summary>
        public void SetSelectedInterface(int index, List<string> overrideInterfaces)
        {
            SelectedInterface.Value = index;
            if (overrideInterfaces is null)
                return;
            // Flags are matched to names by position. An override missing from the list is
            // switched off, so the list states the complete enabled set.
            for (int i = 0; i < OverrideInterfacesEnabled.Parameters.Count; i++)
                OverrideInterfacesEnabled.Parameters[i].Value = overrideInterfaces.Contains(OverrideInterfaces.Parameters[i].Name);
        }
        public override object Clone() { return new ControlsInterfaceSelectionViewModelData(this); }
        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            ControlsInterfaceSelectionViewModelData otherAsControlsInterfaceSelectionViewModel = other as ControlsInterfaceSelectionViewModelData;

            if (otherAsControlsInterfaceSelectionViewModel is null)
                return false;
            bool result = this.HasEnabled == otherAsControlsInterfaceSelectionViewModel.HasEnabled;
            result &= this.FeatureVersion == otherAsControlsInterfaceSelectionViewModel.FeatureVersion;

            // When the other model lists more than two interfaces, the texts are compared only if
            // this one shows the Dynadim short name, and then the other must merely not show the
            // interface-selection short name. In every other case the selection is ignored. With
            // two or fewer interfaces, the texts must match exactly.
            if (otherAsControlsInterfaceSelectionViewModel.AvailableInterfaces.Parameters.Count > 2)
            {
                if (SelectedInterfaceText == Utility.FeatureSet.Dynadim.ShortName)
                {
                    result &= otherAsControlsInterfaceSelectionViewModel.SelectedInterfaceText != Utility.FeatureSet.ControlsInterfaceSelection.ShortName;
                }
            }
            else
            {
                result &= SelectedInterfaceText == otherAsControlsInterfaceSelectionViewModel.SelectedInterfaceText;
            }

            return result;
        }
        public override void Copy(FeatureViewModel model)
        {
            ControlsInterfaceSelectionViewModelData viewModel = model as ControlsInterfaceSelectionViewModelData;

            // Other view model types are rejected with an ArgumentException. After the base copy,
            // the change notification is raised with false.
            if (viewModel is null)
                throw new ArgumentException("Object of different type passed to copy in ControlsInterfaceSelectionViewModelData");
            base.Copy(viewModel);

            this.InvokeViewModelChanged(false);
        }


        /// <summary>
        /// Sealed, so the constructors' calls always run this version. It replaces the whole
        /// Parameters dictionary with four fresh entries, dropping any values already held, and the
        /// property getters cast these entries to exactly the types created here.
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            ContainerParameter<Parameter<string>> containerParameterAvailableInterfaces = new ContainerParameter<Parameter<string>>(ControlsInterfaceSelectionParameters.AvailableInterfaces, Strings.AvailableInterfacesReadableName);


            Parameters = new Dictionary<string, Parameter>()
            {
                { ControlsInterfaceSelectionParameters.AvailableInterfaces, containerParameterAvailableInterfaces },
                { ControlsInterfaceSelectionParameters.SelectedInterface, new Parameter<int>(ControlsInterfaceSelectionParameters.SelectedInterface, Strings.SelectedInterfaceReadableName) },
                { ControlsInterfaceSelectionParameters.OverrideInterfaces, new ContainerParameter<Parameter<string>>(ControlsInterfaceSelectionParameters.OverrideInterfaces, Strings.OverrideInterfacesReadableName) },
                { ControlsInterfaceSelectionParameters.OverrideInterfacesEnabled, new ContainerParameter<Parameter<bool>>(ControlsInterfaceSelectionParameters.OverrideInterfacesEnabled, Strings.OverrideInterfacesEnabledReadableName)},

            };
        }

    }
}
