/*
 * Checks the interface-selection plug-in's rules through the Setup harness. Each test builds a
 * device from a list of available interfaces (and, for V3, override interfaces) and may pick a
 * selection. It then runs a write or read script against the in-memory device, or loads saved
 * data. Results are checked through the written byte strings, the returned view-model data, or the
 * handler's success flag, message and raised errors. Read tests seed Device.Bytes first, and
 * loading tests pass FeatureData built by Setup.Saved to the file data handler.
 */
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics;
using Utility;
using Xunit;
using static FeatureControlsInterfaceSelection.Tests.Setup;

namespace FeatureControlsInterfaceSelection.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AutoDetectWritesTheOneRealInterfaceElseEnablesAll()
        {
            // With DALI as the only other interface, the V1 write is expected to give one entry.
            // Adding 1-10V makes the V2 write give two entries at the same bank and address.
            var single = new Setup(new[] { AutoDetect, Dali }).Select(AutoDetect);
            single.Write(V1);
            Assert.Equal(new[] { "6402@03=02-01-01" }, single.Written());

            var several = new Setup(new[] { AutoDetect, Dali, OneToTen }).Select(AutoDetect);
            several.Write(V2);
            Assert.Equal(new[] { "6402@03=02-01-00", "6402@03=02-01-01" }, several.Written());
        }

        /// <summary>
        /// Same device and None selection under two scripts: the expected entries differ only in
        /// their middle data byte.
        /// </summary>
        [Theory]
        [InlineData(V1, "6402@03=01-01-03", "6402@03=02-01-01")]
        [InlineData(V2, "6402@03=01-00-03", "6402@03=02-00-01")]
        public void NoneEnablesEveryInterfaceOnV1AndNoneOnV2(string scriptId, string dynadimmerEntry, string daliEntry)
        {
            var setup = new Setup(new[] { None, Dali, Dynadim }).Select(None);
            setup.Write(scriptId);
            Assert.Equal(new[] { dynadimmerEntry, daliEntry }, setup.Written());
        }

        /// <summary>
        /// Three capability bytes in bank 0x6401 are seeded before the read. The same pattern 0x00,
        /// 0x03, 0x00 is expected to read as None under V1 but as Auto detect under V2.
        /// </summary>
        [Theory]
        [InlineData(V1, 0x00, 0x03, 0x00, "None")]
        [InlineData(V1, 0x00, 0x00, 0x00, "Analog rotary")]
        [InlineData(V1, 0x08, 0x00, 0x00, "Dynadimmer")]
        [InlineData(V2, 0x00, 0x03, 0x00, "Auto detect")]
        [InlineData(V2, 0x00, 0x00, 0x00, "None")]
        [InlineData(V2, 0x00, 0x00, 0x01, "Coded mains")]
        public void CapabilityBitsGiveOneInterface(string scriptId, byte features, byte interfaces1, byte interfaces2, string expected)
        {
            // Every interface name is offered, so each expected text can appear as
            // SelectedInterfaceText.
            var setup = new Setup(new[] { None, Rotary, AutoDetect, OneToTen, Dali, Dynadim, CodedMains });
            setup.Device.Bytes[(setup.Node, 0x6401, 0x05)] = features;
            setup.Device.Bytes[(setup.Node, 0x6401, 0x07)] = interfaces1;
            setup.Device.Bytes[(setup.Node, 0x6401, 0x09)] = interfaces2;

            Assert.Equal(expected, setup.Read(scriptId).SelectedInterfaceText);
        }

        /// <summary>
        /// LineSwitch and AmpDim are the device's override interfaces, and one of them is marked in
        /// Select. A V3 write followed by a V3 read must return the same selection and exactly that
        /// one override as true.
        /// </summary>
        [Theory]
        [InlineData(Dynadim, LineSwitch, "Dynadimmer")]
        [InlineData(CodedMains, AmpDim, "Coded mains")]
        public void V3WritesAndReadsOverrides(string selected, string overrideInterface, string expected)
        {
            var setup = new Setup(new[] { LineSwitch, AmpDim, CodedMains, Dynadim }, LineSwitch, AmpDim).Select(selected, overrideInterface);
            setup.Write(V3);
            var read = setup.Read(V3);

            Assert.Equal(expected, read.SelectedInterfaceText);
            // Only overrides whose value is true are kept, so an extra true override would break
            // the equality.
            Assert.Equal(new[] { overrideInterface }, read.OverrideInterfacesWithValues.Where(o => o.Value).Select(o => o.Key));
        }

        [Fact]
        public void V3InterfaceOutsideTheOverridesFailsTheRead()
        {
            // Only LineSwitch is offered as an override. The bytes seeded at 0x6409 and 0x6403
            // describe a state that does not fit the offered interfaces.
            var setup = new Setup(new[] { OneToTen, CodedMains, Dynadim }, LineSwitch);
            setup.Device.Bytes[(setup.Node, 0x6409, 0x06)] = 0x01;
            setup.Device.Bytes[(setup.Node, 0x6403, 0x04)] = 0x01;

            var read = setup.Read(V3);
            Assert.False(setup.Handler.ActionSucceeded);
            Assert.Equal(Strings.ReadInterfacesDoNotFit, setup.Handler.ActionMessage);
            // A failed read leaves no selection, shown by index -1.
            Assert.Equal(-1, read.SelectedInterface.Value);
        }

        [Fact]
        public void SetSelectedInterfacesBranches()
        {
            // When the CLI feature id is not among the available interfaces, selecting it is
            // expected to land on index 1, the entry named by this feature's short name.
            var withoutCli = new Setup(new[] { Dali, FeatureSet.ControlsInterfaceSelection.ShortName }).Model;
            Assert.True(withoutCli.SetSelectedInterfaces(new List<string> { FeatureSet.Cli.FeatureId }));
            Assert.Equal(1, withoutCli.SelectedInterface.Value);

            var withCli = new Setup(new[] { FeatureSet.Cli.FeatureId, Dali }).Model;
            Assert.True(withCli.SetSelectedInterfaces(new List<string> { FeatureSet.Cli.FeatureId }));
            Assert.Equal(0, withCli.SelectedInterface.Value);

            // Passing two interface ids returns false and clears the selection to -1.
            Assert.False(withCli.SetSelectedInterfaces(new List<string> { Dali, FeatureSet.Cli.FeatureId }));
            Assert.Equal(-1, withCli.SelectedInterface.Value);
        }

        [Fact]
        public void LoadingOverridesTheDeviceLacksIsRefused()
        {
            // Only LineSwitch is an offered override. Saved data naming AmpDim, naming no override
            // table at all, or naming DALI as an override must each be refused.
            var setup = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch);

            Assert.Null(setup.File.SetFeatureData(Saved("Dynadimmer", AmpDim), true, true));
            Assert.Null(setup.File.SetFeatureData(Saved("Dynadimmer", null), true, true));
            Assert.Null(setup.File.SetFeatureData(Saved("Dynadimmer", Dali), true, true));
            var message = string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, FeatureSet.ControlsInterfaceSelection.FeatureId);
            // Each refusal returns null and raises the same LoadedDataIsNotValid message once,
            // giving three in raise order.
            Assert.Equal(new[] { message, message, message }, setup.Errors);
        }

        [Theory]
        [InlineData(V1)]
        [InlineData(V2)]
        [InlineData(V3)]
        public void SelectionTheDeviceDoesNotOfferFailsTheWrite(string scriptId)
        {
            // DALI is selected at index 0, then that parameter is renamed so the selection no
            // longer matches any offered interface.
            var setup = new Setup(new[] { Dali, OneToTen }).Select(Dali);
            setup.Model.AvailableInterfaces.Parameters[0].Value = "Unknown";

            setup.Write(scriptId);
            Assert.False(setup.Handler.ActionSucceeded);
            Assert.Equal(Strings.SelectedInterfaceNotAvailable, setup.Handler.ActionMessage);
            // The check happens before any byte goes out, so Writes stays empty, lock bytes
            // included.
            Assert.Empty(setup.Device.Writes);
        }

        [Theory]
        [InlineData("Line switch", 1)]
        [InlineData("dali", 0)]
        public void LoadingMatchesLongNamesAndIgnoresCase(string savedText, int expectedIndex)
        {
            // DALI sits at index 0 and LineSwitch at index 1.
            var setup = new Setup(new[] { Dali, LineSwitch });

            // The text "Line switch" is expected to resolve to index 1, and the lower-case "dali"
            // to index 0.
            var loaded = (ControlsInterfaceSelectionViewModelData)setup.File.SetFeatureData(Saved(savedText, null), true, true);
            Assert.Equal(expectedIndex, loaded.SelectedInterface.Value);
        }
    }
}
