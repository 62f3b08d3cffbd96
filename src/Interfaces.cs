namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// The controls interfaces a driver can listen to.
    /// </summary>
    internal enum Interfaces
    {
        /// <summary>
        /// When writing, None enables every available interface; when reading, it stands for more
        /// than one enabled interface.
        /// </summary>
        None,
        Touch,
        OnePushButton,
        AnalogRotary,
        OneToTenVolt,
        MinDimLevelOneToTenVolt,
        TouchAndDim,
        LineSwitch,
        CodedMains,
        AmpDim,
        Dali,
        LumiStep,
        Dynadim,
        AutoDetect,
        Undefined,
    }
}
