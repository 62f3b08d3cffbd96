/*
 * Plugs the interface-selection feature into the host under its feature id. It hands out the view
 * model, its data handler and its device scripts, and provides the step that fills the view model
 * from device properties through the validator.
 */
using System;
using CommLayer;
using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureControlsInterfaceSelection
{
    public class FeatureControlsInterfaceSelection : IFeaturePlugin
    {
        public string FeatureId { get { return FeatureSet.ControlsInterfaceSelection.FeatureId; } }

        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null)
        {
            // The "as" cast passes null to the handler when the view model is of another type.
            return new ControlsInterfaceSelectionHandler(viewModel as ControlsInterfaceSelectionViewModel);
        }

        public FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null)
        {
            // Script ids are checked in order against the three script classes; an unknown id
            // returns null.
            if (scriptId == InterfaceSelectionFeature2.ScriptId) return new InterfaceSelectionFeature2(commManager);
            if (scriptId == InterfaceSelectionFeature.ScriptId) return new InterfaceSelectionFeature(commManager);
            if (scriptId == FeatureInterfaceController.ScriptId) return new FeatureInterfaceController(commManager);
            return null;
        }

        /// <summary>
        /// The view model is always built with this feature's own id and short name; only the
        /// version is taken from the arguments.
        /// </summary>
        public FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, Object specialParametersObject = null) { return new ControlsInterfaceSelectionViewModel(Utility.FeatureSet.ControlsInterfaceSelection.FeatureId, Utility.FeatureSet.ControlsInterfaceSelection.ShortName, featureVersion); }
        public void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null)
        {
            // The validator throws when the model is null or of another type, and otherwise fills
            // the interface lists from the properties.
            FeatureViewModelValidator.Validate(properties, viewModel);
        }
    }

}
