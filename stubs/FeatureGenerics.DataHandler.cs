// Stand-in for the configurator's FeatureGenerics.DataHandler framework: feature data of a configuration file
// and the data handler base that runs a feature's reads and writes.
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics.DataHandler
{
    /// <summary>
    /// One item of a feature's saved data.
    /// </summary>
    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public DataTable FeatureData { get; set; }
    }

    /// <summary>
    /// A feature's data in a configuration file, by item name.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int? FeatureIdExtension { get; }

        public int FeatureVersion { get; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    /// <summary>
    /// Saving and loading of a feature in a configuration file.
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }

    /// <summary>
    /// Base of a feature's data handler: runs reads and writes through a script and keeps the action result.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        protected FeatureDataHandlerBase(FeatureViewModel model, string featureId)
        {
            Model = model;
            FeatureId = featureId;
        }

        /// <summary>The configurator's model.</summary>
        public FeatureViewModel Model { get; }

        /// <summary>The model of the running read or write.</summary>
        public FeatureViewModel TempModel { get; private set; }

        public string FeatureId { get; }

        public FeatureScript Script { get; private set; }

        public NetworkNode ReadNode { get; private set; }

        public NetworkNode WriteNode { get; private set; }

        /// <summary>Whether the last action succeeded.</summary>
        public bool ActionSucceeded { get; private set; } = true;

        /// <summary>The message of the last action's result.</summary>
        public string ActionMessage { get; private set; }

        /// <summary>Raised with a message that the configurator shows.</summary>
        public event EventHandler<string> ErrorMessage;

        public abstract void ReadConfiguration();

        public abstract void WriteConfiguration();

        public abstract void HandleFeatureDataReceived(string featureName);

        protected abstract List<ushort> UsedMemoryBanks();

        /// <summary>Reads the feature from the device: returns the model read, a clone of Model holding the device's data.</summary>
        public FeatureViewModel Read(FeatureScript script, NetworkNode node)
        {
            StartAction(script);
            ReadNode = node;
            ReadConfiguration();
            foreach (var featureName in Script.RunQueue())
            {
                HandleFeatureDataReceived(featureName);
            }
            TempModel.Validate();
            return TempModel;
        }

        /// <summary>Writes Model to the device.</summary>
        public void Write(FeatureScript script, NetworkNode node)
        {
            StartAction(script);
            WriteNode = node;
            WriteConfiguration();
            Script.RunQueue();
        }

        /// <summary>The memory banks that the feature uses with the given script.</summary>
        public List<ushort> GetUsedMemoryBanks(FeatureScript script)
        {
            Script = script;
            return UsedMemoryBanks();
        }

        protected void InvokeErrorMessage(string message)
        {
            ErrorMessage?.Invoke(this, message);
        }

        /// <summary>Runs a queueing function; its ArgumentException fails the action.</summary>
        protected void ExecuteReadWriteFunction(Action function, string featureName)
        {
            try
            {
                function();
            }
            catch (ArgumentException exception)
            {
                SetActionResultStatus(false, exception.Message);
            }
        }

        protected void SetActionResultStatus(bool succeeded, string message)
        {
            ActionSucceeded = succeeded;
            ActionMessage = message;
        }

        private void StartAction(FeatureScript script)
        {
            Script = script;
            TempModel = (FeatureViewModel)Model.Clone();
            SetActionResultStatus(true, null);
        }
    }
}
