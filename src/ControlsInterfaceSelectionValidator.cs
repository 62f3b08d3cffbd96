/*
 * Fills a newly created interface-selection view model from device properties. The generic
 * Validate checks the model's type and passes the properties, cast to the interface-selection
 * properties type, to the typed overload, which builds the available list and the paired override
 * lists.
 */
using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using System;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.ViewModel;
using FeatureControlsInterfaceSelection;

internal static partial class FeatureViewModelValidator
{
    internal static void Validate(IDeviceProperties properties, FeatureViewModel model)
    {
        if (model is null)
            throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
        // An "as" cast yields null for any other view model type, and the next check turns that
        // into an InvalidCastException naming the feature id.
        ControlsInterfaceSelectionViewModelData ControlsInterfaceSelectionModel = model as ControlsInterfaceSelectionViewModelData;
        if (ControlsInterfaceSelectionModel is null)
            throw new InvalidCastException(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));

        Validate(properties as IPropertiesInterfaceSelection, ControlsInterfaceSelectionModel);
    }

    /// <summary>
    /// Fills the model with the device's available interfaces and override interfaces (none enabled).
    /// </summary>
    internal static void Validate(IPropertiesInterfaceSelection properties, ControlsInterfaceSelectionViewModelData model)
    {
        var availableInterfaces = new ContainerParameter<Parameter<string>>(ControlsInterfaceSelectionParameters.AvailableInterfaces, Strings.AvailableInterfacesReadableName);
        // Each interface name serves as parameter name, readable name and value. Assigning the
        // container through the property also caps the selected index at count minus one.
        availableInterfaces.Parameters.AddRange(properties.AvailableInterfaces.Select(name => new Parameter<string>(name, name) { Value = name }));
        model.AvailableInterfaces = availableInterfaces;
        // Override names are appended, each with a disabled flag at the same position, because
        // OverrideInterfacesWithValues and SetSelectedInterface pair the two containers by index.
        foreach (var name in properties.OverrideInterfaces)
        {
            model.OverrideInterfaces.Parameters.Add(new Parameter<string>(name, name) { Value = name });
            model.OverrideInterfacesEnabled.Parameters.Add(new Parameter<bool>(name, name) { Value = false });
        }
        model.HasOverrideFunctionality = properties.OverrideInterfaces.Any();
    }
}
