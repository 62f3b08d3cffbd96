/*
 * Constant texts of the feature: the displayed names of its four parameters, followed by three
 * error messages.
 */
namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// Texts of the feature.
    /// </summary>
    internal static class Strings
    {
        public const string AvailableInterfacesReadableName = "Available interfaces";
        public const string OverrideInterfacesEnabledReadableName = "Override interfaces enabled";
        public const string OverrideInterfacesReadableName = "Override interfaces";
        public const string SelectedInterfaceReadableName = "Selected interface";
        /// <summary>
        /// The three messages cover a selection outside the available list, an empty available list
        /// and device data that does not fit.
        /// </summary>
        public const string SelectedInterfaceNotAvailable = "The selected interface is not among the available interfaces.";
        public const string NoAvailableInterfaces = "The list of available interfaces is empty.";
        public const string ReadInterfacesDoNotFit = "The interfaces read from the device do not fit the feature's settings.";
    }
}
