/*
 * Tests the drive's data transfer and compare services, each run against a fresh in-memory Drive
 * by service name. The services covered are export and load, import of a PS2 device file, and
 * comparison of current values with saved instance data. Helpers reach the drive's
 * parameter-manager port directly, so files and configurations can be seeded and read back around
 * a service call. ChooseConfiguration.Config is static and outlives a single test, so a test that
 * depends on it sets it first.
 */
using System.Collections.Generic;
using System.Linq;
using ATV71SystemCommonServices.src.Compare;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using Ps2ParametersManager;
using Xunit;
using Conf = Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId;

namespace ATV71SystemCommonServices.Tests
{
    public class ImportExportCompareTests
    {
        /// <summary>
        /// Path prefix of the drive identification attributes in the temporary topology; callers
        /// append the attribute name.
        /// </summary>
        const string Identification = Drive.Topology + "CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        /// <summary>
        /// Path prefix of RAM-configuration parameters; callers append the mnemonic and the
        /// attribute, for example "PRT|ATB#Value".
        /// </summary>
        const string Ram = Drive.Parameters + "CFG#RAM|PRM#";
        const string Conf0 = Drive.Parameters + "CFG#Conf0|PRM#";

        /// <summary>
        /// Casts the drive's parameter manager to the concrete port, because
        /// SetActiveConfiguration, SwitchActiveConf and ConsistencyEnabled are used on the port
        /// type.
        /// </summary>
        static Ps2ParametersManagerPort Port(Drive drive)
        {
            return (Ps2ParametersManagerPort)drive.Description.SystemDevice.SubDevices["Drive"].ParametersManager;
        }

        /// <summary>
        /// Selects the configuration first because the file model reads and writes files of the
        /// active configuration. It writes content when given and returns what the model then holds
        /// under version "V1". Passing no content makes it a plain read.
        /// </summary>
        static byte[] File(Drive drive, Conf configuration, string name, byte[] content = null)
        {
            Port(drive).SetActiveConfiguration(configuration);
            if (content != null) Port(drive).GetModel("DeviceParameters").SetFileContent(name, "V1", content);
            return Port(drive).GetModel("DeviceParameters").GetFileContent(name, "V1");
        }

        [Fact]
        public void GetDataToExport_then_LoaderSetTopology_and_LoaderConfigureDevices_carry_files_and_topology_to_another_drive()
        {
            var source = new Drive();
            // Seeds one file in Conf1 and one in Motor2, so the load must carry files of more than
            // one configuration.
            File(source, Conf.Conf1, "21.0.0.0.Conf1", new byte[] { 7 });
            File(source, Conf.Motor2, "19.48.0.0", new byte[] { 8, 9 });
            source.Set(Ram + "PRT|ATB#Value", 2);
            source.Set(Ram + "VFD|ATB#Value", 36);
            source.Set(Ram + "C1CT|ATB#Value", 4);
            source.Set(Ram + "TBHT|ATB#Value", 3);
            // The first result of GetDataToExport is the DeviceStructure that the two loader
            // services below consume.
            var structure = (DeviceStructure)source.Run("GetDataToExport")[0];
            // The exported key drops the ".Conf1" suffix of the file name, and the one-byte
            // content 7 becomes the hex text "07".
            Assert.Equal("07", structure.Configuration[(int)Conf.Conf1].ConfigFiles["21.0.0.0"]);

            var target = new Drive();
            target.Set(Ram + "TBHT|ATB#Value", 5);
            // Conf2 is made active before the load so the final assertion can show that the active
            // configuration was reset.
            Port(target).SwitchActiveConf(Conf.Conf2);
            // Topology must be set before devices are configured; both services answer true on
            // success.
            Assert.Equal(true, target.Run("LoaderSetTopology", structure)[0]);
            Assert.Equal(true, target.Run("LoaderConfigureDevices", structure)[0]);
            Assert.Equal(new byte[] { 7 }, File(target, Conf.Conf1, "21.0.0.0.Conf1"));
            Assert.Equal(new byte[] { 8, 9 }, File(target, Conf.Motor2, "19.48.0.0"));
            // PRT 2, VFD 36 and C1CT 4 come over from the source unchanged, while TBHT reads "1".
            Assert.Equal(new[] { "2", "1", "36", "4" }, new[] { "PRT", "TBHT", "VFD", "C1CT" }.Select(p => target.Get(Ram + p + "|ATB#Value")));
            // Conf0 is reported even though Conf2 was switched in before loading.
            Assert.Equal("Conf0", Port(target).GetActiveConfID());
        }

        [Fact]
        public void LoaderConfigureDevices_copies_PRT_and_NCVE_only_when_not_empty()
        {
            var drive = new Drive();
            // A null identification PRT counts as empty, so RAM PRT keeps "1". The non-empty NCVE
            // "43" is copied.
            drive.Set(Identification + "PRT", null);
            drive.Set(Identification + "NCVE", "43");
            // An empty DeviceStructure is enough, because these copies come from the drive's own
            // identification attributes.
            drive.Run("LoaderConfigureDevices", new DeviceStructure());
            Assert.Equal("1", drive.Get(Ram + "PRT|ATB#Value"));
            Assert.Equal("43", drive.Get(Ram + "NCVE|ATB#Value"));
        }

        /// <summary>
        /// Builds a minimal PS2 device file. The version, the subtype of the third module and the
        /// reference of the fifth module can each be varied to hit one rejection path. modules
        /// keeps only the first n Module elements, so 4 drops the encoder.
        /// </summary>
        static string Ps2(string version = "V3.3IE40", string board = "16", string encoder = "VW3A3409", int modules = 5)
        {
            // Five modules in order: control board, power board, option board 1, an empty second
            // option slot with subtype 0, and the encoder.
            string[] all = { "<Module Reference='VX4A71101'/>", "<Module Reference='VX5A71U40N4'/>",
                "<Module ModuleSubType='" + board + "' Reference='VW3A3310' Name='Board'/>", "<Module ModuleSubType='0' Reference='' Name=''/>",
                "<Module Reference='" + encoder + "' Name='Encoder'/>" };
            return "<Device Reference='ATV71HU40N4Z' ConfSoftRelease='" + version + "' ConfVGP='12'>" + string.Concat(all.Take(modules)) + "</Device>";
        }

        [Fact]
        public void PS2ImportSetTopology_writes_the_device_file_into_the_topology()
        {
            var drive = new Drive();
            // With the defaults, V3.3IE40 becomes "V3.3IEXX": the last two characters of the
            // release are replaced by XX.
            Assert.Equal(true, drive.Run("PS2ImportSetTopology", Ps2())[0]);
            Assert.Equal("V3.3IEXX", drive.Get(Identification + "Version"));
            Assert.Equal("V3.3IEXX", drive.Get(Identification + "Product Version"));
            // Reference ATV71HU40N4Z is displayed with wildcards as "ATV71*U40N4*".
            Assert.Equal("ATV71*U40N4*", drive.Get(Identification + "Reference"));
            Assert.Equal("ATV71*U40N4*", drive.Get(Identification + "DisplayedReference"));
            Assert.Equal("12", drive.Get(Identification + "VGP"));
            Assert.Equal("NO", drive.Get(Identification + "IsStandardMode"));
            Assert.Equal("VX4A71101", drive.Get(Identification + "Internal Card 1 Info.Reference"));
            Assert.Equal("VX5A71U40N4", drive.Get(Identification + "Internal Card 2 Info.Reference"));
            const string board = Drive.Topology + "CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_";
            // The topology name "Ethernet" comes from subtype 16 and reference VW3A3310, not from
            // the file's Name attribute "Board".
            Assert.Equal(new[] { "16", "VW3A3310", "Ethernet" }, new[] { "CardType", "Reference", "Name" }.Select(a => drive.Get(board + a)));
            // The empty fourth module yields CardType "0" for the second option slot.
            Assert.Equal("0", drive.Get(board.Replace("OB1", "OB2") + "CardType"));
            const string encoder = Drive.Topology + "CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_";
            // The encoder's Name "Encoder" in the file is replaced by "Universal" for reference
            // VW3A3409.
            Assert.Equal(new[] { "VW3A3409", "Universal" }, new[] { "Reference", "Name" }.Select(a => drive.Get(encoder + a)));
        }

        [Fact]
        public void PS2ImportSetTopology_clears_the_VW3A3409_encoder_on_V1_3_S383_and_keeps_an_unmatched_reference()
        {
            var drive = new Drive();
            // Release V1.3IE01 maps to "V1.3IEXX.S383". On that version a VW3A3409 encoder is
            // cleared, and the reference is shown as written because it matches no wildcard form.
            Assert.Equal(true, drive.Run("PS2ImportSetTopology", Ps2("V1.3IE01"))[0]);
            Assert.Equal("V1.3IEXX.S383", drive.Get(Identification + "Version"));
            Assert.Equal("ATV71HU40N4Z", drive.Get(Identification + "DisplayedReference"));
            Assert.Equal("", drive.Get(Drive.Topology + "CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_Reference"));
        }

        /// <summary>
        /// Each row breaks one input. The last row has only four modules and fails without a
        /// journal message.
        /// </summary>
        [Theory]
        [InlineData("V5.0IE01", "16", "VW3A3401", 5, "The device version V5.0IE01 is not supported.")]
        [InlineData("V3.3IE40", "99", "VW3A3401", 5, "The option board Board is not supported.")]
        [InlineData("V3.3IE40", "16", "VW3A3499", 5, "The encoder board Encoder is not supported.")]
        [InlineData("V3.3IE40", "16", "VW3A3401", 4, null)]
        public void PS2ImportSetTopology_fails_on_an_unsupported_version_board_or_encoder_or_without_five_modules(string version, string board, string encoder, int modules, string message)
        {
            var drive = new Drive();
            Assert.Equal(false, drive.Run("PS2ImportSetTopology", Ps2(version, board, encoder, modules))[0]);
            // The journal must hold exactly one "error Unblocking: " line with the expected
            // message. For the null row the bare prefix must not appear at all.
            Assert.Equal(message == null ? 0 : 1, drive.Description.Kernel.Journal.Count(line => line == "error Unblocking: " + message));
        }

        [Fact]
        public void PS2ImportConfigureDevices_imports_files_option_board_parameters_personalisation_and_device_name()
        {
            var drive = new Drive();
            drive.Set(Identification + "VFD", 36);
            // file_content is a '#'-separated list of decimal bytes, so '0#40#' gives {0, 40}. The
            // four IDs joined with dots name the file.
            string file = "<Device><Module ModuleSubType='16' Reference='VW3A3310' Name='Ethernet'/><CDevice DeviceDriveName='Conveyor 2'/>"
                + "<ConfigSet><UMAS_file ID1='19' ID2='8' ID3='0' ID4='5' file_content='0#40#'/></ConfigSet>"
                + "<ConfigSet><UMAS_file ID1='21' ID2='0' ID3='0' ID4='0' file_content='3#4#'/></ConfigSet>"
                + "<ModuleConfiguration><Identification Family='16'/><Parameter id='IPM' v='2'/></ModuleConfiguration>"
                + "<p m='EP1' s='Pres' u='bar' n='3' d='2' o='1.5'/></Device>";
            Assert.Equal(true, drive.Run("PS2ImportConfigureDevices", file)[0]);
            Assert.Equal(new byte[] { 0, 40 }, File(drive, Conf.Factory, "19.8.0.5"));
            // The ID 21 file lands in Conf0, and its name gets the ".Conf0" suffix.
            Assert.Equal(new byte[] { 3, 4 }, File(drive, Conf.Conf0, "21.0.0.0.Conf0"));
            // The option board parameter IPM imported with raw value 2 reads back as "DHCP".
            Assert.Equal("DHCP", drive.Get("ATV71#DEV#Drive$DEV#RsxOB1#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#Ethernet|PRM#IPM|ATB#Value"));
            // The single p element personalises display slot 0 the same way in all three
            // configurations.
            foreach (string display in new[] { "Conf0", "Conf1", "Conf2" })
            {
                // Offset o='1.5' is stored as "150", a factor of 100. n and d become Multiplier
                // and Divider, u the unit, s the label, and the mnemonic EP1 yields ADL0 "7201".
                Assert.Equal(new[] { "7201", "150", "3", "2", "bar", "Pres" }, new[] { "ADL0", "Offset0", "Multiplier0", "Divider0", "Unit0", "Label0" }
                    .Select(a => drive.Get(Drive.Parameters + "CFG#UmasDisplay." + display + "|ATB#CustomParam." + a)));
            }
            // The CDevice DeviceDriveName becomes the project's device name.
            Assert.Equal("Conveyor 2", drive.Get(Drive.Environment + "CFG#ProjectInformation|ATB#DeviceName"));
            // RAM VFD ends up holding the identification VFD value 36 that was seeded before the
            // import.
            Assert.Equal("36", drive.Get(Ram + "VFD|ATB#Value"));
        }

        [Fact]
        public void PS2ImportConfigureDevices_reports_a_malformed_file_and_enables_consistency_again()
        {
            var drive = new Drive();
            // The value 400 does not fit in a byte, so the import fails.
            string file = "<Device><ConfigSet><UMAS_file ID1='19' ID2='8' ID3='0' ID4='5' file_content='0#400#'/></ConfigSet></Device>";
            Assert.Equal(false, drive.Run("PS2ImportConfigureDevices", file)[0]);
            // The import disables consistency while it works; this checks it is enabled again even
            // on failure.
            Assert.True(Port(drive).ConsistencyEnabled);
        }

        [Fact]
        public void CompareCurrentInstanceData_marks_and_shows_what_differs_from_the_saved_instance_data()
        {
            var drive = new Drive();
            // Captures the current values as the saved reference before anything is changed.
            string saved = (string)drive.Run("GetCurrentInstanceData")[0];
            Assert.Contains("<configuration id=\"Conf2\"><parameter id=\"ACC\" value=\"100\" />", saved);
            // Only Conf0 ACC changes. Its raw 45 differs from the saved value, which displays as
            // "3.0 s".
            drive.Set(Conf0 + "ACC|ATB#Value", 45);
            // Array form so that arguments[3], filled by the service, can be read afterwards. The
            // third argument becomes the header of the compare column.
            object[] arguments = { saved, "PROJECT_COMPARE", "Saved", null };
            // The service answers false when differences were found, and sets arguments[3] to 1.
            Assert.Equal(false, drive.Run("CompareCurrentInstanceData", arguments)[0]);
            Assert.Equal(1, arguments[3]);
            Assert.Equal(new[] { "True", "False" }, new[] { "ACC", "DEC" }.Select(p => drive.Get(Conf0 + p + "|ATB#IsDifferentFromValue")));
            // CompareValue shows the saved value in display form for every compared parameter,
            // whether it differs or not.
            Assert.Equal(new[] { "3.0 s", "3.0 s" }, new[] { "ACC", "DEC" }.Select(p => drive.Get(Conf0 + p + "|ATB#CompareValue")));
            Assert.True(drive.Recorded("property PS3GridPanelConf0: [ShowColumn, CompareValue]"));
            Assert.True(drive.Recorded("property SetColumnHeader: [[CompareValue, Saved]]"));
        }

        [Fact]
        public void CompareCurrentInstanceData_asks_the_configuration_only_when_CNF1_and_CNF2_are_both_set()
        {
            // Reset because the static choice may still hold a value from another test.
            ChooseConfiguration.Config = "Conf0";
            var drive = new Drive();
            // Whenever a dialog opens, the handler picks Conf1 and confirms.
            drive.Description.FunctionsManager.OnDialog = dialog => Drive.Click(dialog, "radioButtonConf1", "btnOk");
            drive.Set(Conf0 + "CNF1|ATB#Value", "LI3");
            // With only CNF1 set, no dialog opens and the compare uses the saved Conf0 values.
            drive.Run("CompareCurrentInstanceData", drive.Run("GetCurrentInstanceData")[0], "PROJECT_COMPARE", "Saved");
            Assert.False(drive.Recorded("dialog ChooseConfiguration"));
            Assert.Equal("3.0 s", drive.Get(Conf0 + "ACC|ATB#CompareValue"));
            drive.Set(Conf0 + "CNF2|ATB#Value", "LI4");
            // With both CNF1 and CNF2 set, the dialog opens, and Conf1 is chosen. Conf1's saved
            // ACC displays "5.0 s", which differs from the current Conf0 ACC.
            drive.Run("CompareCurrentInstanceData", drive.Run("GetCurrentInstanceData")[0], "PROJECT_COMPARE", "Saved");
            Assert.True(drive.Recorded("dialog ChooseConfiguration"));
            Assert.Equal("5.0 s", drive.Get(Conf0 + "ACC|ATB#CompareValue"));
            Assert.Equal("True", drive.Get(Conf0 + "ACC|ATB#IsDifferentFromValue"));
            // CNF2 "NO" counts as unset, so the compare goes back to Conf0 without asking.
            drive.Set(Conf0 + "CNF2|ATB#Value", "NO");
            drive.Run("CompareCurrentInstanceData", drive.Run("GetCurrentInstanceData")[0], "PROJECT_COMPARE", "Saved");
            Assert.Equal("3.0 s", drive.Get(Conf0 + "ACC|ATB#CompareValue"));
        }

        [Fact]
        public void GetCurrentInstanceData_holds_every_sub_device_and_the_compare_skips_an_option_board_mnemonic_absent_from_it()
        {
            var drive = new Drive();
            SystemDeviceBrick system = drive.Description.SystemDevice;
            var board = (DeviceBrick)system.SubDevices["Drive"].SubDevices["RsxOB1"];
            var model = (ModelNode)board.ParametersManager.GetModel("DeviceParameters");
            var ipm = (ModelNode)model.GetConfiguration("Ethernet").GetParameter("IPM");
            // Gives the option board's IPM a mnemonic and a compare column, so that IPM is listed
            // for comparison.
            ipm.Attributes.Add(new ModelAttribute("Mnemo", ipm, board.ParametersManagerBrick, "String"));
            ipm.Attributes.Add(new ModelAttribute("CompareValue", ipm, board.ParametersManagerBrick, "String"));
            ipm.GetAttribute("Mnemo").ChangeFrom(null, "IPM");
            var sources = new ModelNode("Group", "ParametersListDataSources", model, board.ParametersManagerBrick);
            // A data-source group that lists IPM under the Ethernet configuration. IPM is absent
            // from the saved data, and the compare must skip it rather than fail.
            new ModelNode("Group", "Ethernet", sources, board.ParametersManagerBrick) { GroupConfiguration = "Ethernet", GroupParameters = new[] { "IPM" } };
            // True means no difference was reported, including for the absent mnemonic.
            Assert.Equal(true, drive.Run("CompareCurrentInstanceData", drive.Run("GetCurrentInstanceData")[0], "PROJECT_COMPARE", "Saved")[0]);

            // A second sub-device sharing the same port shows that every sub-device is written, in
            // order, under the DTM root.
            system.SubDevices["Second"] = new DeviceBrick("ATV71#DEV#Second", "Second", system.Kernel, system) { ParametersManagerBrick = Port(drive) };
            string saved = (string)drive.Run("GetCurrentInstanceData")[0];
            Assert.Contains("<DTM id=\"ATV71\"><device id=\"Drive\">", saved);
            Assert.Contains("</device><device id=\"Second\">", saved);
        }

        [Fact]
        public void CompareCurrentInstanceData_on_download_flags_displayed_listed_parameters_of_the_drive_active_configuration()
        {
            var drive = new Drive();
            // An empty TemplateId keeps DEC from being flagged, even though its saved Conf1 value
            // exists.
            Conf0Parameter(drive, "DEC").TemplateId = "";
            Conf0Parameter(drive, "HSP").TemplateId = "displayed";
            string xml = "<DTM id='ATV71'><device id='Drive'><configuration id='Conf0'><parameter id='ACC' value='30'/></configuration><configuration id='Conf1'>"
                + "<parameter id='ACC' value='60'/><parameter id='DEC' value='60'/><parameter id='HSP' value='400'/></configuration></device></DTM>";
            // Register 8021 at 1 makes the Conf1 block of the xml the one compared. There, ACC 60
            // differs from the current 30.
            drive.Description.Drive.Registers[8021] = 1;
            object[] arguments = { xml, "DOWNLOAD_COMPARE", "", null };
            Assert.Equal(false, drive.Run("CompareCurrentInstanceData", arguments)[0]);
            Assert.Equal(1, arguments[3]);
            // HSP is marked "displayed" yet not flagged. Its saved 400 is still shown as "40.0
            // Hz".
            Assert.Equal(new[] { "True", "False", "False" }, new[] { "ACC", "DEC", "HSP" }.Select(p => drive.Get(Conf0 + p + "|ATB#IsDifferentFromValue")));
            Assert.Equal("40.0 Hz", drive.Get(Conf0 + "HSP|ATB#CompareValue"));
            // A download compare with differences opens the result dialog instead of showing a
            // grid column.
            Assert.True(drive.Recorded("dialog DownloadCompareResult"));

            // The journal is cleared so the next Recorded check sees only the second run.
            drive.Description.Kernel.Journal.Clear();
            // At 0 the Conf0 block is compared. Its ACC 30 matches, so the service answers true,
            // sets 0 and opens no dialog.
            drive.Description.Drive.Registers[8021] = 0;
            Assert.Equal(true, drive.Run("CompareCurrentInstanceData", arguments)[0]);
            Assert.Equal(0, arguments[3]);
            Assert.False(drive.Recorded("dialog DownloadCompareResult"));
        }

        /// <summary>
        /// Reaches a Conf0 parameter node through the port so a test can change its TemplateId
        /// before comparing.
        /// </summary>
        static ModelNode Conf0Parameter(Drive drive, string id)
        {
            return (ModelNode)Port(drive).GetElement("MDL#DeviceParameters|CFG#Conf0|PRM#" + id);
        }

        [Fact]
        public void RemoveProjectCompare_DTM_hides_the_compare_column()
        {
            var drive = new Drive();
            Assert.Equal(true, drive.Run("RemoveProjectCompare_DTM")[0]);
            Assert.True(drive.Recorded("property HideColumn: [CompareValue]"));
        }

        [Fact]
        public void ChooseConfiguration_radio_buttons_set_the_configuration_and_OK_closes_it()
        {
            var drive = new Drive();
            var chosen = new List<string>();
            drive.Description.FunctionsManager.OnDialog = dialog =>
            {
                // Each radio button click must store its configuration in the static Config at
                // once, before OK.
                foreach (string button in new[] { "radioButtonConf2", "radioButtonConf1", "radioButtonConf0" })
                {
                    Drive.Click(dialog, button);
                    chosen.Add(ChooseConfiguration.Config);
                }
                Drive.Click(dialog, "btnOk");
            };
            // ShowModal blocks until the handler clicks OK, and then reports mrOk.
            Assert.Equal(ChooseConfiguration.ModalResult.mrOk, ChooseConfiguration.ShowModal(drive.Description.Kernel));
            Assert.Equal(new[] { "Conf2", "Conf1", "Conf0" }, chosen);
        }
    }
}
