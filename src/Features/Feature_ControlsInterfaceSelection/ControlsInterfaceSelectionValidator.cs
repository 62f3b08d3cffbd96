using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using System;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureControlsInterfaceSelection;

internal static partial class FeatureViewModelValidator
{
    internal static void Validate(IDeviceProperties properties, FeatureViewModel model)
    {
        if (model is null)
            throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
        ControlsInterfaceSelectionViewModelData ControlsInterfaceSelectionModel = model as ControlsInterfaceSelectionViewModelData;
        if (ControlsInterfaceSelectionModel is null)
            throw new InvalidCastException(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));

        Validate(properties as IPropertiesInterfaceSelection, ControlsInterfaceSelectionModel);
    }
}
