namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// Texts of the feature.
    /// </summary>
    internal static class Strings
    {
        public const string LocalizedTextOne = "Available interfaces";
        public const string LocalizedTextTwo = "Override interfaces enabled";
        public const string LocalizedTextThree = "Override interfaces";
        public const string LocalizedTextFour = "Selected interface";
        public const string LocalizedTextFive = "The selected interface is not among the available interfaces.";
        public const string LocalizedTextSix = "The list of available interfaces is empty.";
        public const string LocalizedTextSeven = "The interfaces read from the device do not fit the feature's settings.";
    }
}
