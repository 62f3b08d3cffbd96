// Stand-in for the configurator's Utility library: feature ids and names, and the product's texts.
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// The features the configurator knows, with their ids and names.
    /// </summary>
    public static class FeatureSet
    {
        private static readonly Dictionary<string, string> LongNames = new Dictionary<string, string>
        {
            { ControlsInterfaceSelection.FeatureId, "Controls interface selection" },
            { Dynadim.FeatureId, "Dynadimmer" },
            { MinDimLevelOneToTenVolt.FeatureId, "1-10V minimum dim level" },
            { TouchAndDim.FeatureId, "Touch and dim" },
            { LineSwitch.FeatureId, "Line switch" },
            { CodedMains.FeatureId, "Coded mains" },
            { AmpDim.FeatureId, "AmpDim" },
            { LumiStep.FeatureId, "LumiStep" },
            { Cli.FeatureId, "Command line interface" },
        };

        /// <summary>Returns the long name of a feature; null for a string that is no feature id.</summary>
        public static string GetLongNameByFeatureId(string featureId)
        {
            return LongNames.TryGetValue(featureId, out var longName) ? longName : null;
        }

        public static class ControlsInterfaceSelection
        {
            public const string FeatureId = "CIS";
            public const string ShortName = "Controls interface";
            public const string SelectedInterface = "SelectedInterface";
            public const string AvailableInterfaces = "AvailableInterfaces";
            public const string OverrideInterfaces = "OverrideInterfaces";
            public const string OverrideInterfacesEnabled = "OverrideInterfacesEnabled";
            public const string Values = "Values";
        }

        public static class Dynadim
        {
            public const string FeatureId = "DDIM";
            public const string ShortName = "Dynadimmer";
        }

        public static class MinDimLevelOneToTenVolt
        {
            public const string FeatureId = "MDL";
        }

        public static class TouchAndDim
        {
            public const string FeatureId = "TAD";
        }

        public static class LineSwitch
        {
            public const string FeatureId = "LSW";
        }

        public static class CodedMains
        {
            public const string FeatureId = "CM";
        }

        public static class AmpDim
        {
            public const string FeatureId = "AD";
        }

        public static class LumiStep
        {
            public const string FeatureId = "LS";
        }

        public static class Cli
        {
            public const string FeatureId = "CLI";
        }
    }

    /// <summary>
    /// The product's texts by id.
    /// </summary>
    public static class StringLookup
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            { 29246, "None" },
            { 29216, "Touch" },
            { 29383, "One push button" },
            { 29407, "Analog rotary" },
            { 29235, "1-10V" },
            { 29424, "DALI" },
            { 29403, "Auto detect" },
            { 29389, "Undefined" },
            { 29415, "The settings of the feature are not valid and cannot be saved." },
        };

        /// <summary>Returns the text of an id.</summary>
        public static string fh(int id)
        {
            return Texts[id];
        }
    }

    /// <summary>
    /// The user's privileges, as the configurator hands them to a feature.
    /// </summary>
    public class PrivilegesData
    {
    }
}
