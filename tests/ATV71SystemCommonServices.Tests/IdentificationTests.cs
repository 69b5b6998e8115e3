/*
 * Exercises CheckPhysicalTopology, CheckReference, UpdateTopologyFromPhysical and the
 * UpdateIdentificationResult dialog, each on a fresh Drive. A test edits the simulated drive
 * (registers, reference, version, protocol, CAN objects, lock, UMAS files) or a project attribute,
 * runs the service through Drive.Run, then checks the answer array, journal text through Recorded,
 * model attributes or Topology files. CheckPhysicalTopology answers two booleans and the others
 * one.
 */
using System.Linq;
using System.Windows.Forms;
using ATV71SystemCommonServices.src.CommonIdentification;
using Xunit;

namespace ATV71SystemCommonServices.Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// Current and Temp end in "ATB#Drive_", so an appended "Reference" addresses
        /// Drive_Reference. Modes ends in PRM# and needs "Name|ATB#value".
        /// </summary>
        const string Current = Drive.Topology + "CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_";
        const string Temp = Drive.Topology + "CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        const string Modes = Drive.Environment + "CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#";
        const string States = Drive.Environment + "CFG#States|CFG#ApplicativeStates|ATB#";
        /// <summary>
        /// The option card tests append a bracketed name, such as " (O1CT)", to this prefix.
        /// </summary>
        const string Mismatch = "error Error: The topology of the drive does not match the topology of the project";
        const string CanOpen = "5acf9421-8950-4d76-845d-0dba019a4944";

        static void Text(Drive drive, int address, string text)
        {
            // One character goes into each register from address upward: "FIP301" at 3626 fills
            // 3626 to 3631. No terminator is written, and later registers keep their values.
            for (int i = 0; i < text.Length; i++) drive.Description.Drive.Registers[address + i] = text[i];
        }

        static byte[] File(Drive drive, string name)
        {
            // Reads the file stored in the Topology model under version V1. The tests expect null
            // for a file that was never written.
            return drive.Description.SystemDevice.ParametersManager.GetModel("Topology").GetFileContent(name, "V1");
        }

        // CheckPhysicalTopology

        [Fact]
        public void CheckPhysicalTopology_answers_true_for_a_matching_drive_and_sets_the_compatibility_modes()
        {
            var drive = new Drive();
            // The default drive matches, and NUTRAL is spelled as the model stores it.
            Assert.Equal(new object[] { true, true }, drive.Run("CheckPhysicalTopology"));
            Assert.Equal("True", drive.Get(Modes + "DowngradedCom|ATB#value"));
            Assert.Equal("NONE", drive.Get(Modes + "DowngradedMode|ATB#value"));
            Assert.Equal("NUTRAL", drive.Get(Modes + "CompatibilityMode|ATB#value"));
        }

        [Theory]
        [InlineData(30, 30, "DRIVE_LESS", "DEVICE_INCONSISTENT")]
        [InlineData(36, 30, "DRIVE_SUP", "DRIVE_SUP")]
        [InlineData(36, 35, "DOWNLOAD_ONLY", "DRIVE_INCONSISTENT")]
        public void CheckPhysicalTopology_compares_the_drive_VGP_and_VFD_with_the_project_VGP_33_and_VFD_33(int vgp, int vfd, string mode, string compatibility)
        {
            // Compared with 33 and 33: 30 and 30 give DRIVE_LESS and DEVICE_INCONSISTENT, 36 and
            // 30 give DRIVE_SUP twice, and 36 and 35 give DOWNLOAD_ONLY and DRIVE_INCONSISTENT.
            // The answer stays true, true in all three cases.
            var drive = new Drive();
            drive.Description.Drive.Registers[3050] = (ushort)vgp;
            drive.Description.Drive.Registers[3051] = (ushort)vfd;
            Assert.Equal(new object[] { true, true }, drive.Run("CheckPhysicalTopology"));
            Assert.Equal(mode, drive.Get(Modes + "DowngradedMode|ATB#value"));
            Assert.Equal(compatibility, drive.Get(Modes + "CompatibilityMode|ATB#value"));
        }

        [Fact]
        public void CheckPhysicalTopology_notifies_a_different_option_card_in_brackets()
        {
            var drive = new Drive();
            // Value 5 in register 3601 makes the first flag false, records the O1CT mismatch and
            // turns DowngradedCom to False.
            drive.Description.Drive.Registers[3601] = 5;
            Assert.Equal(new object[] { false, true }, drive.Run("CheckPhysicalTopology"));
            Assert.True(drive.Recorded(Mismatch + " (O1CT)"));
            Assert.Equal("False", drive.Get(Modes + "DowngradedCom|ATB#value"));
        }

        [Theory]
        [InlineData("FIP301", "1010", true)]
        [InlineData("FIP311", "10", true)]
        [InlineData("FIP311", "1010", false)]
        [InlineData("FIP301", "10", false)]
        public void CheckPhysicalTopology_tells_FIP301_from_FIP311_by_the_card_identification(string card, string projectCardType, bool match)
        {
            var drive = new Drive();
            // With 3601 at 10, the card text decides: FIP301 matches project type 1010 and FIP311
            // matches 10. The two crossed pairings record the O1CT mismatch.
            drive.Description.Drive.Registers[3601] = 10;
            Text(drive, 3626, card);
            drive.Set(Drive.Topology + "CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType", projectCardType);
            Assert.Equal(match, drive.Run("CheckPhysicalTopology")[0]);
            Assert.Equal(!match, drive.Recorded(Mismatch + " (O1CT)"));
        }

        [Fact]
        public void CheckPhysicalTopology_compares_the_ATV_IMC_type_of_an_option_board_72_through_the_board()
        {
            var drive = new Drive();
            // After the first run, the project ATVIMC_TYPE reads S from register 62206. With P on
            // the drive, the second run answers false and records the (ATV IMC Type) mismatch.
            drive.Description.Drive.Registers[3601] = 72;
            Text(drive, 3626, "ATVIMC");
            drive.Set(Temp + "O1CT", 72);
            drive.Description.Drive.Registers[62206] = 'S';
            Assert.Equal(new object[] { true, true }, drive.Run("CheckPhysicalTopology"));
            Assert.Equal("S", drive.Get(Drive.Topology + "CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE"));

            drive.Description.Drive.Registers[62206] = 'P';
            Assert.Equal(new object[] { false, true }, drive.Run("CheckPhysicalTopology"));
            Assert.True(drive.Recorded(Mismatch + " (ATV IMC Type)"));
        }

        [Fact]
        public void CheckPhysicalTopology_without_sub_device_wants_a_supported_VGP()
        {
            var drive = new Drive();
            // Without sub devices, the card value 5 that mismatched above no longer counts, and
            // the second flag is false. VGP 34 then makes the first flag false too and records the
            // plain error text.
            drive.Description.SystemDevice.SubDevices.Clear();
            drive.Description.Drive.Registers[3601] = 5;
            Assert.Equal(new object[] { true, false }, drive.Run("CheckPhysicalTopology"));

            drive.Description.Drive.Registers[3050] = 34;
            Assert.Equal(new object[] { false, false }, drive.Run("CheckPhysicalTopology"));
            Assert.True(drive.Recorded(Mismatch));
        }

        [Fact]
        public void CheckPhysicalTopology_answers_false_without_connection()
        {
            var drive = new Drive();
            drive.Description.Drive.Online = false;
            Assert.Equal(new object[] { false, false }, drive.Run("CheckPhysicalTopology"));
        }

        // CheckReference

        [Fact]
        public void CheckReference_answers_true_for_a_supported_reference_and_firmware_and_writes_a_padded_one_trimmed()
        {
            var drive = new Drive();
            Assert.Equal(true, drive.Run("CheckReference")[0]);
            // Trailing spaces and the NUL are cut before the reference is stored, and the padded
            // reference is still accepted.
            drive.Description.Drive.Reference = "ATV71HD15N4  \0";
            Assert.Equal(true, drive.Run("CheckReference")[0]);
            Assert.Equal("ATV71HD15N4", drive.Get(Current + "Reference"));
        }

        [Fact]
        public void CheckReference_answers_false_when_the_drive_cannot_be_connected_or_identified()
        {
            var drive = new Drive();
            drive.Description.Drive.Online = false;
            Assert.Equal(false, drive.Run("CheckReference")[0]);
            drive = new Drive();
            drive.Description.Drive.Reference = null;
            Assert.Equal(false, drive.Run("CheckReference")[0]);
        }

        [Fact]
        public void CheckReference_notifies_a_firmware_outside_the_supported_list()
        {
            var drive = new Drive();
            // Firmware 0401 is refused, with a critical error in the journal.
            drive.Description.Drive.Version = "0401";
            Assert.Equal(false, drive.Run("CheckReference")[0]);
            Assert.True(drive.Recorded("error Critical: The firmware version of the drive is not supported."));
        }

        [Fact]
        public void CheckReference_identifies_a_reference_of_another_domain_in_a_PS3_container_only()
        {
            var drive = new Drive();
            // A VUT reference with its own vendor and 0507 firmware is accepted and copied to
            // Current. XYZ is refused, and so is the same VUT reference once IsPS3Fdt is false.
            drive.Description.Drive.Reference = "VUT81HU22N4";
            drive.Description.Drive.Vendor = "Vendor";
            drive.Description.Drive.Version = "0507";
            Assert.Equal(true, drive.Run("CheckReference")[0]);
            Assert.Equal("VUT81HU22N4", drive.Get(Current + "Reference"));
            Assert.Equal("Vendor", drive.Get(Current + "Vendor Name"));

            drive.Description.Drive.Reference = "XYZ";
            Assert.Equal(false, drive.Run("CheckReference")[0]);
            drive.Description.Drive.Reference = "VUT81HU22N4";
            drive.Set(States + "IsPS3Fdt", false);
            Assert.Equal(false, drive.Run("CheckReference")[0]);
        }

        [Fact]
        public void CheckReference_on_CANopen_wants_the_ATV71_identity_and_the_transparency_object()
        {
            var drive = new Drive();
            // Edits made later through this variable change what the next run reads. With the
            // CANopen protocol, the fresh drive is accepted.
            var canObjects = drive.Description.Drive.CanObjects;
            drive.Description.Drive.PhysicalProtocol = CanOpen;
            Assert.Equal(true, drive.Run("CheckReference")[0]);

            // 4120.2 at 4800 refuses silently. Back at 4700 but with 24573.1 removed, the drive is
            // refused and the transparency message is journaled.
            canObjects["4120.2"] = "4800";
            Assert.Equal(false, drive.Run("CheckReference")[0]);
            Assert.False(drive.Recorded("message"));

            canObjects["4120.2"] = "4700";
            canObjects.Remove("24573.1");
            Assert.Equal(false, drive.Run("CheckReference")[0]);
            Assert.True(drive.Recorded("message Information Connection error: [The drive does not answer the transparency request.]"));
        }

        // UpdateTopologyFromPhysical

        [Fact]
        public void UpdateTopologyFromPhysical_writes_the_Temp_identification_when_the_topology_does_not_match()
        {
            var drive = new Drive();
            // The default drive has no topology match, so the Temp block, the Temp file and the
            // device name are written. The Current serial number stays different from the Temp
            // one.
            Assert.Equal(true, drive.Run("UpdateTopologyFromPhysical")[0]);
            Assert.Equal("ATV71HU22N4", drive.Get(Temp + "DisplayedReference"));
            Assert.Equal("XX X8 9A BCD EF0", drive.Get(Temp + "Internal Card 1 Info.SerialNumber"));
            Assert.Equal("V3.3IEXX", drive.Get(Temp + "Version"));
            Assert.Equal("ATV71*U22N4*", drive.Get(Temp + "Reference"));
            Assert.Equal(new byte[] { 0x41, 0x54, 0x56, 0x37, 0x31 }, File(drive, "16.0.0.0 Temp"));
            Assert.Equal("ATV71 Line 1", drive.Get(Drive.Environment + "CFG#ProjectInformation|ATB#DeviceName"));
            Assert.Equal("XX X1 234 567", drive.Get(Current + "Internal Card 1 Info.SerialNumber"));
        }

        [Theory]
        [InlineData("0209", "ATV71HD90M3X", "V2.9IEXX.VHP", "VHP", "ATV71*M3X*")]
        [InlineData("0309", "ATV71HD90N4WC", "V4.1IEXX.WC", "WaterC", "ATV71*WC*")]
        [InlineData("0306", "ATV71HC11N4", "V3.6IEXX.Size5A", "Size5A", "ATV71*C11N4*")]
        [InlineData("0304", "ATV71HU22N4383", "V3.4IEXX.S383", "S383", "ATV71*383*")]
        [InlineData("0607", "ATV71HU22N4383V67", "V6.7IEXX.S383_V67", "S383_V67", "ATV71*383V67*")]
        public void UpdateTopologyFromPhysical_gives_the_catalog_version_and_reference_of_the_firmware(string firmware, string reference, string version, string path, string pattern)
        {
            // Tracing the first row: firmware 0209 and ATV71HD90M3X give V2.9IEXX.VHP, and
            // ATV71*M3X* in both Reference and Reference_VHP.
            var drive = new Drive();
            drive.Description.Drive.Version = firmware;
            drive.Description.Drive.Reference = reference;
            Assert.Equal(true, drive.Run("UpdateTopologyFromPhysical")[0]);
            Assert.Equal(version, drive.Get(Temp + "Version"));
            Assert.Equal(pattern, drive.Get(Temp + "Reference"));
            Assert.Equal(pattern, drive.Get(Temp + "Reference_" + path));
        }

        [Fact]
        public void UpdateTopologyFromPhysical_writes_the_Current_identification_when_the_topology_matches()
        {
            var drive = new Drive();
            // With IsTopologyMatch set, the Current file is written and no Temp file is. Temp
            // Version still reads V3.3IEXX despite firmware 0209.
            drive.Set(States + "IsTopologyMatch", true);
            drive.Description.Drive.Version = "0209";
            Assert.Equal(true, drive.Run("UpdateTopologyFromPhysical")[0]);
            Assert.Equal("XX X8 9A BCD EF0", drive.Get(Current + "Internal Card 1 Info.SerialNumber"));
            Assert.Equal("V3.3IEXX", drive.Get(Temp + "Version"));
            Assert.NotNull(File(drive, "16.0.0.0 Current"));
            Assert.Null(File(drive, "16.0.0.0 Temp"));
        }

        [Fact]
        public void UpdateTopologyFromPhysical_fails_without_lock_or_one_byte_UMAS_capabilities()
        {
            var drive = new Drive();
            // A lock held by PLC fails the update, and so do the given bytes under 0.0.0.0. After
            // that, neither the Temp file nor DisplayedReference is written.
            drive.Description.Drive.LockedBy = "PLC";
            Assert.Equal(false, drive.Run("UpdateTopologyFromPhysical")[0]);
            drive.Description.Drive.LockedBy = null;
            drive.Description.Drive.UmasFiles["0.0.0.0"] = new byte[] { 240, 0 };
            Assert.Equal(false, drive.Run("UpdateTopologyFromPhysical")[0]);
            Assert.Null(File(drive, "16.0.0.0 Temp"));
            Assert.Equal("", drive.Get(Temp + "DisplayedReference"));
        }

        [Theory]
        [InlineData("O1CT", "RsxOB1")]
        [InlineData("O2CT", "RsxOB2")]
        public void UpdateTopologyFromPhysical_reads_the_ATV_IMC_type_of_an_option_board_72(string cardType, string board)
        {
            var drive = new Drive();
            // With card type 72 in O1CT or O2CT, register 62206 goes to the ATVIMC_TYPE of the
            // matching board's Temp block.
            drive.Set(Temp + cardType, 72);
            drive.Description.Drive.Registers[62206] = 'P';
            drive.Run("UpdateTopologyFromPhysical");
            Assert.Equal("P", drive.Get(Drive.Topology + "CFG#" + board + "_Temp|PRM#" + board + "_Identification|ATB#" + board + "_ATVIMC_TYPE"));
        }

        // UpdateIdentificationResult

        [Fact]
        public void UpdateIdentificationResult_opens_with_its_resources_title_and_Connect_button()
        {
            var drive = new Drive();
            UpdateIdentificationResult shown = null;
            // The cast throws if another dialog type is built. Pressing OK makes
            // DisplayComplexDialogBox answer { 1 }.
            drive.Description.FunctionsManager.OnDialog = dialog =>
            {
                shown = (UpdateIdentificationResult)dialog;
                shown.CommandBar.buttonOK.PerformClick();
            };
            Assert.Equal(new object[] { 1 }, drive.Description.FunctionsManager.DisplayComplexDialogBox("UpdateIdentificationResult"));
            Assert.Equal("Product Identification Result", shown.Title);
            Assert.Equal("Connect", shown.CommandBar.buttonOK.Text);
            // Single fails if the dialog's direct controls hold zero or several labels, and
            // likewise for picture boxes.
            Assert.Equal("The identification of the drive was updated from the connected device.", shown.Controls.OfType<Label>().Single().Text);
            Assert.NotNull(shown.Controls.OfType<PictureBox>().Single().Image);
        }
    }
}
