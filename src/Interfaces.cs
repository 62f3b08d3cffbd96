namespace FeatureControlsInterfaceSelection
{
    /// <summary>
    /// The controls interfaces a driver can listen to.
    /// </summary>
    internal enum Interfaces
    {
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
        TriaxBallast,
        Dynadim,
        AutoDetect,
        Undefined,

        // the names the scripts give the same interfaces
        Dynadimmer = Dynadim,
        DynaDim = Dynadim,
        LumiStep = TriaxBallast,
        ZeroTV = OneToTenVolt,
        Pot = AnalogRotary,
        SDINT = AutoDetect,
        PMBus = None,
    }
}
