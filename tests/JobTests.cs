/*
 * Each test builds fresh state through Setup, so no test depends on another. Setup is given the
 * available interfaces and then the overrides. Select sets the chosen interface and the overrides
 * to enable. Write and Read run the script named by V1, V2 or V3 against the test's own
 * MemoryBankDevice. Errors collects the texts raised through ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using Utility;
using Xunit;
using static FeatureControlsInterfaceSelection.Tests.Setup;
using static Utility.FeatureSet.ControlsInterfaceSelection;

namespace FeatureControlsInterfaceSelection.Tests
{
    /// <summary>
    /// One test for each job of the plug-in, joined as the configurator joins it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void CreateTheFeatureForADevice()
        {
            var setup = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch);

            // Available parameters keep the order in which the interfaces were passed.
            Assert.Equal(new[] { Dali, Dynadim, LineSwitch }, setup.Model.AvailableInterfaces.Parameters.Select(p => p.Value));
            // Overrides start disabled.
            Assert.Equal(new Dictionary<string, bool> { { LineSwitch, false } }, setup.Model.OverrideInterfacesWithValues);
            Assert.True(setup.Model.HasOverrideFunctionality);
            // A null model fails with ArgumentException before the properties are used.
            Assert.Equal(FeatureGenericStrings.Validator_ViewModelIsNull, Assert.Throws<ArgumentException>(() => setup.Plugin.InitializeViewModel(null, null)).Message);
            // A model of another type fails with InvalidCastException, and its message carries
            // that model's feature id.
            Assert.Equal(string.Format(FeatureGenericStrings.Validator_ViewModelTypeIncorrect, "OTHER"),
                Assert.Throws<InvalidCastException>(() => setup.Plugin.InitializeViewModel(null, new OtherViewModel())).Message);
        }

        [Fact]
        public void ChooseTheInterface()
        {
            var model = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch).Model;
            // A new model has no selection and is not valid.
            Assert.False(model.IsValid);

            // Index 1 is Dynadim in the available list.
            model.SelectedInterface.Value = 1;
            model.OverrideInterfacesEnabled.Parameters[0].Value = true;
            Assert.True(model.IsValid);
            // The text is the long name for Dynadim and, at 955, Dali's own string.
            Assert.Equal("Dynadimmer", model.SelectedInterfaceText);
            Assert.True(model.OverrideInterfacesWithValues[LineSwitch]);

            // The clone is deep, so editing it leaves the model's text unchanged.
            var clone = (ControlsInterfaceSelectionViewModelData)model.Clone();
            clone.SelectedInterface.Value = 0;
            clone.OverrideInterfacesEnabled.Parameters[0].Value = false;
            Assert.Equal("Dynadimmer", model.SelectedInterfaceText);

            var changes = 0;
            model.ViewModelChanged += (sender, refreshView) => changes++;
            model.Copy(clone);
            Assert.Equal(Dali, model.SelectedInterfaceText);
            Assert.False(model.OverrideInterfacesWithValues[LineSwitch]);
            // Copy raises ViewModelChanged at least once.
            Assert.NotEqual(0, changes);

            // With three interfaces the valid indexes are 0 to 2, so 3 is invalid.
            model.SelectedInterface.Value = 3;
            Assert.False(model.IsValid);
        }

        [Fact]
        public void SaveToAConfigurationFile()
        {
            var setup = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch).Select(Dynadim, LineSwitch);
            Assert.True(setup.File.IsDataValidForSaving());
            var data = setup.File.GetFeatureData(true);
            // The saved selection is its text, not its index.
            Assert.Equal("Dynadimmer", data.ItemData[SelectedInterface].FeatureData.Rows[0][0]);
            // Only enabled overrides are saved as rows.
            Assert.Equal(new object[] { LineSwitch }, data.ItemData[OverrideInterfaces].FeatureData.Rows.Cast<DataRow>().Select(r => r[0]));
            // A model without overrides saves just the selection item.
            Assert.Equal(new[] { SelectedInterface }, new Setup(new[] { Dali }).Select(Dali).File.GetFeatureData(true).ItemData.Keys);

            var unselected = new Setup(new[] { Dali });
            Assert.False(unselected.File.IsDataValidForSaving());
            // An unselected model saves no items and raises exactly one error.
            Assert.Empty(unselected.File.GetFeatureData(true).ItemData);
            Assert.Equal(StringLookup.fh(29415), unselected.Errors.Single());
        }

        [Fact]
        public void LoadFromAConfigurationFile()
        {
            var saved = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch).Select(Dynadim, LineSwitch).File.GetFeatureData(true);
            var setup = new Setup(new[] { Dali, Dynadim, LineSwitch }, LineSwitch);

            var loaded = (ControlsInterfaceSelectionViewModelData)setup.File.SetFeatureData(saved, true, true);
            Assert.Equal("Dynadimmer", loaded.SelectedInterfaceText);
            Assert.True(loaded.OverrideInterfacesWithValues[LineSwitch]);
            Assert.True(loaded.IsValid);

            var otherOverride = new Setup(new[] { Dali, Dynadim, LineSwitch, AmpDim }, LineSwitch, AmpDim).Select(Dynadim, LineSwitch);
            // Loading replaces every override state: LineSwitch, enabled before, turns off because
            // the saved data enables only AmpDim.
            var reloaded = (ControlsInterfaceSelectionViewModelData)otherOverride.File.SetFeatureData(Saved("Dynadimmer", AmpDim), true, true);
            Assert.Equal(new Dictionary<string, bool> { { LineSwitch, false }, { AmpDim, true } }, reloaded.OverrideInterfacesWithValues);

            // Data with no items loads as null and raises the not-valid error.
            Assert.Null(setup.File.SetFeatureData(new FeatureData(FeatureId, null, 1), true, true));
            Assert.Equal(string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, FeatureId), setup.Errors.Single());
        }

        [Fact]
        public void WriteTheSelectionToADevice()
        {
            var setup = new Setup(new[] { Dali, OneToTen, LineSwitch, Dynadim }, LineSwitch).Select(Dynadim, LineSwitch);

            setup.Write(V2);
            // V2 writes only to bank 6402 at address 03, without unlock or lock writes.
            Assert.Equal(new[] { "6402@03=01-01-03", "6402@03=02-00-00", "6402@03=02-00-01", "6402@03=02-00-06" }, setup.Written());
            setup.Device.Writes.Clear();
            setup.Write(V3);
            // V3 wraps each bank's write in an unlock (55 at 02) and a lock (00 at 02), taking the
            // banks in the order that GetUsedMemoryBanks returns them.
            Assert.Equal(new[] { "6409@02=55", "6409@06=00", "6409@02=00", "6405@02=55", "6405@0D=01", "6405@02=00", "6403@02=55", "6403@04=01", "6403@02=00" }, setup.Written(true));
            Assert.True(setup.Handler.ActionSucceeded);
        }

        [Fact]
        public void ReadTheSelectionFromADevice()
        {
            var setup = new Setup(new[] { OneToTen, Dali });
            setup.Device.Bytes[(setup.Node, 0x6401, 0x07)] = 0x02;

            // With the preset byte, a V2 read picks Dali.
            Assert.Equal(Dali, setup.Read(V2).SelectedInterfaceText);
            Assert.True(setup.Handler.ActionSucceeded);

            var withoutCodedMains = new Setup(new[] { OneToTen, LineSwitch });
            withoutCodedMains.Device.Bytes[(withoutCodedMains.Node, 0x6405, 0x0D)] = 0x01;
            // A V3 read takes its selection from bank 6405, address 0D.
            Assert.Equal("Line switch", withoutCodedMains.Read(V3).SelectedInterfaceText);
            withoutCodedMains.Device.Bytes[(withoutCodedMains.Node, 0x6405, 0x0D)] = 0x00;
            // A zero there gives no selection, which is index -1.
            Assert.Equal(-1, withoutCodedMains.Read(V3).SelectedInterface.Value);
        }

        [Fact]
        public void CompareWithTheModelReadFromADevice()
        {
            var setup = new Setup(new[] { OneToTen, Dali }).Select(Dali);
            setup.Device.Bytes[(setup.Node, 0x6401, 0x07)] = 0x02;
            Assert.True(setup.Model.EqualsViewModelFromDevice(setup.Read(V1), true, true));

            setup.Device.Bytes[(setup.Node, 0x6401, 0x07)] = 0x01;
            // A different preset byte makes the model read differ from the one held.
            Assert.False(setup.Model.EqualsViewModelFromDevice(setup.Read(V1), true, true));
        }

        [Fact]
        public void TellTheUsedMemoryBanks()
        {
            var setup = new Setup(new[] { Dali, OneToTen, LineSwitch, Dynadim });

            Assert.Equal(new ushort[] { 0x6409, 0x6405, 0x6403 }, setup.Handler.GetUsedMemoryBanks(setup.Plugin.GetScript(V3, setup.Device)));
            // V1 reports no memory banks.
            Assert.Empty(setup.Handler.GetUsedMemoryBanks(setup.Plugin.GetScript(V1, setup.Device)));
        }
    }
}
