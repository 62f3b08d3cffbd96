using FeatureGenerics.ViewModel;

namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// View model of the feature controls interface selection.
    /// </summary>
    public sealed class ControlsInterfaceSelectionViewModel : ControlsInterfaceSelectionViewModelData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlsInterfaceSelectionViewModel" /> class.
        /// </summary>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="readableName">Name of the readable.</param>
        /// <param name="featureVersion">The feature version.</param>
        /// <param name="featureIdExtension">The feature identifier extension.</param>
        public ControlsInterfaceSelectionViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // Subscribe once the base data is set up. Copy calls UnsubscribeEvents before it
            // changes the data and SubscribeEvents afterwards, so it expects the subscription made
            // here to be in place whenever it runs.
            SubscribeEvents();
        }

        /// <summary>
        /// Copies the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        public override void Copy(FeatureViewModel model)
        {
            // Remove subscription before changing the data
            UnsubscribeEvents();

            // Copy data from the model
            base.Copy(model);

            // Send update event
            InvokeViewModelChanged(true);

            // Subscribe to events back
            SubscribeEvents();
        }
    }
}
