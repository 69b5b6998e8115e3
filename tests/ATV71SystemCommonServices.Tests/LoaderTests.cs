/*
 * Tests the loader services that exchange compatibility data with the drive. Compatibility data is
 * a string of 8-hex-digit blocks, each holding a 4-digit address and a 4-digit value.
 * GetCompatibilityData writes the identification attributes in this form, and LoaderSetTopology
 * reads it back into them and derives the version fields.
 */
using DD.SysDev.System;
using Xunit;

namespace ATV71SystemCommonServices.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// Path prefix of the drive identification attributes in the temporary topology.
        /// </summary>
        const string Identification = Drive.Topology + "CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";

        [Fact]
        public void CheckCompatibilityData_answers_compatible()
        {
            // Compatibility is answered OK without any input.
            Assert.Equal(CompatibilityTestResult.eCompatibilityOK, new Drive().Run("CheckCompatibilityData")[0]);
        }

        [Fact]
        public void LoaderGetProtocolID_answers_the_UMAS_protocol()
        {
            Assert.Equal("MB_UMAS", new Drive().Run("LoaderGetProtocolID")[0]);
        }

        [Fact]
        public void GetCompatibilityData_gives_address_and_value_of_each_identification_attribute_but_NCVE()
        {
            var drive = new Drive();
            // NCV 7 appears as block 0BC30007. NCVE is set to "9" to show it is left out of the
            // data.
            drive.Set(Identification + "NCV", 7);
            drive.Set(Identification + "NCVE", "9");
            string data = (string)drive.Run("GetCompatibilityData")[0];
            // One block per identification attribute, in a fixed address order.
            Assert.Equal("0BC10001" + "0BC30007" + "0BC40004" + "0BEA0021" + "0BEB0021" + "0CE50000" + "0D490000" + "0DD50001" + "0DE90000" + "0E110000" + "0E390000", data);
        }

        [Fact]
        public void GetCompatibilityData_is_empty_when_an_attribute_has_no_value()
        {
            var drive = new Drive();
            // A single empty attribute makes the whole answer empty rather than partial.
            drive.Set(Identification + "PRT", "");
            Assert.Equal("", drive.Run("GetCompatibilityData")[0]);
        }

        /// <summary>
        /// Only CompatibilityData is filled; the loader tests need nothing else in the structure.
        /// </summary>
        static DeviceStructure Structure(string compatibilityData)
        {
            return new DeviceStructure { CompatibilityData = compatibilityData };
        }

        [Fact]
        public void LoaderSetTopology_writes_the_compatibility_data_and_copies_reference_and_version()
        {
            var drive = new Drive();
            drive.Set(Identification + "Reference", "ATV71HU40N4");
            // Block 0BC30009 sets NCV to 9, and 0BEA000C sets VGP to 12, since hex 000C is 12.
            Assert.Equal(true, drive.Run("LoaderSetTopology", Structure("0BC30009" + "0BEA000C" + "0CE50000"))[0]);
            Assert.Equal("9", drive.Get(Identification + "NCV"));
            Assert.Equal("12", drive.Get(Identification + "VGP"));
            Assert.Equal("NO", drive.Get(Identification + "IsStandardMode"));
            // The displayed reference is copied from Reference, and the product version is derived
            // as V3.3IEXX.
            Assert.Equal("ATV71HU40N4", drive.Get(Identification + "DisplayedReference"));
            Assert.Equal("V3.3IEXX", drive.Get(Identification + "Product Version"));
        }

        [Fact]
        public void LoaderSetTopology_sets_the_Size5A_version_from_VCAL_when_VGP_is_5_and_SPN_0()
        {
            var drive = new Drive();
            // VGP 5, SPN 0 and VCAL 10 (hex 000A) give the Size5A version V3.6IEXX.Size5A.
            drive.Run("LoaderSetTopology", Structure("0BEA0005" + "0CE50000" + "0BC4000A"));
            Assert.Equal("V3.6IEXX.Size5A", drive.Get(Identification + "Version"));
            // With VCAL 4 instead, the product version falls back to V3.3IEXX.
            drive.Run("LoaderSetTopology", Structure("0BEA0005" + "0CE50000" + "0BC40004"));
            Assert.Equal("V3.3IEXX", drive.Get(Identification + "Product Version"));
        }

        [Fact]
        public void LoaderSetTopology_clears_NCVE_of_an_ATV12_with_VGP_11_and_SPN_383()
        {
            var drive = new Drive();
            drive.Set(Identification + "NCVE", "43");
            // VGP 11 (000B) and SPN 383 (hex 017F is 1·256 + 7·16 + 15) clear NCVE to "0".
            drive.Run("LoaderSetTopology", Structure("0BEA000B" + "0CE5017F"));
            Assert.Equal("0", drive.Get(Identification + "NCVE"));
        }

        [Fact]
        public void LoaderSetTopology_fails_on_an_unknown_address()
        {
            // Address 0001 belongs to no identification attribute, so the load answers false.
            Assert.Equal(false, new Drive().Run("LoaderSetTopology", Structure("0001000B"))[0]);
        }
    }
}
