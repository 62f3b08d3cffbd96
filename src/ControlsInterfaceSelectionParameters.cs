namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// Static helper class for defining parameter names
    /// </summary>
    public static class ControlsInterfaceSelectionParameters
    {
        /// <summary>
        /// Returns the name of parameter selected interface
        /// </summary>
        /// <value>The name of the selected interface parameter.</value>
        public static string SelectedInterface { get; } = Utility.FeatureSet.ControlsInterfaceSelection.SelectedInterface;

        /// <summary>
        /// Returns the name of the available interfaces parameter
        /// </summary>
        /// <value>The name of the available interfaces parameter.</value>
        public static string AvailableInterfaces { get; } = Utility.FeatureSet.ControlsInterfaceSelection.AvailableInterfaces;

        /// <summary>
        /// Returns the name of the override interfaces parameter
        /// </summary>
        /// <value>The name of the override interfaces parameter.</value>
        public static string OverrideInterfaces { get; } = Utility.FeatureSet.ControlsInterfaceSelection.OverrideInterfaces;

        /// <summary>
        /// Returns the name of the override interfaces enabled parameter
        /// </summary>
        /// <value>The name of the override interfaces enabled parameter.</value>
        public static string OverrideInterfacesEnabled { get; } = Utility.FeatureSet.ControlsInterfaceSelection.OverrideInterfacesEnabled;
    }
}
