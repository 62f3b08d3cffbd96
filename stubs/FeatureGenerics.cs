// Stand-in for the configurator's FeatureGenerics framework: its texts and the interfaces a feature plug-in offers.
using CommLayer;
using DeviceLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

namespace FeatureGenerics
{
    /// <summary>
    /// Texts of the framework.
    /// </summary>
    public static class FeatureGenericStrings
    {
        public const string DataHandler_Error_LoadedDataIsNotValid = "The loaded data of feature {0} is not valid.";
        public const string Validator_ViewModelIsNull = "The view model is null.";
        public const string Validator_ViewModelTypeIncorrect = "The view model type of feature {0} is incorrect.";
    }
}

namespace FeatureGenerics.Interfaces
{
    /// <summary>
    /// The features of a device, as the configurator knows them.
    /// </summary>
    public interface IFeatures
    {
    }

    /// <summary>
    /// A feature plug-in that the configurator loads.
    /// </summary>
    public interface IFeaturePlugin
    {
        string FeatureId { get; }

        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, IFeatures featureSet = null, PrivilegesData privilegesData = null);

        FeatureScript GetScript(string scriptId, ICommunicationManager commManager, object specialParametersObject = null);

        FeatureViewModel GetViewModel(int featureVersion, string featureId = null, string readableName = null, object specialParametersObject = null);

        void InitializeViewModel(IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);
    }
}
