/*
 * Tests topology, printing, module loading, channel, monitoring, control-parameter, EDS and
 * parameter-conversion services, and the ServiceTools helpers. Most tests run a fresh Drive. Tests
 * that need a changed device description edit the shipped ATV71.xml and build it through the host
 * the way a real session does. Conversions are driven through the internal
 * ParametersManagerServices service with a resolved attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ATV71SystemCommonServices.Common;
using ATV71SystemCommonServices.ParametersManagerTools;
using DD.SysDev.Architecture;
using ParametersManager.Services;
using ParametersManager.Valorizations;
using Xunit;

namespace ATV71SystemCommonServices.Tests
{
    public class TopologyAndToolsTests
    {
        /// <summary>
        /// Identification attributes of the new-drive topology entry read by TopologyService.
        /// </summary>
        const string NewDrive = Drive.Topology + "CFG#Drive_New|PRM#Drive_Identification|ATB#Drive_";
        /// <summary>
        /// Prefix of the current topology, where GetTopologyTableToPrint reads drive and option
        /// board identification.
        /// </summary>
        const string Current = Drive.Topology + "CFG#System_Current|CFG#Drive_Current|";
        const string Conf0 = Drive.Parameters + "CFG#Conf0|PRM#";

        /// <summary>The shipped description with one text replaced, built as the host builds it.</summary>
        static DeviceDescription Shipped(string text, string replacement)
        {
            // The temp name includes a fresh Guid, so parallel or repeated builds do not collide.
            string xml = File.ReadAllText("ATV71.xml"), path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Asserting the text exists makes a stale replacement fail loudly instead of silently
            // testing the unchanged description.
            Assert.Contains(text, xml);
            File.WriteAllText(path, xml.Replace(text, replacement));
            // The temp file is deleted even when Create throws.
            try { return ATV71Host.Host.Create(path); }
            finally { File.Delete(path); }
        }

        static object Run(DeviceDescription description, string serviceId)
        {
            return description.SystemDevice.ExecuteSynchronousDeviceService(serviceId)[0];
        }

        /// <summary>The internal service ParametersManagerServices, reached as CompareCurrentInstanceData reaches it.</summary>
        static object Pm(DeviceDescription description, PMServicesType type, string path, string value = null)
        {
            // Resolves the path to an attribute object, which the service needs instead of a path
            // string.
            var attribute = ElementPath.GetAttribute(path, description.Kernel);
            Assert.NotNull(attribute);
            // The service takes its arguments in the order type, attribute, value; value is null
            // for modes that read the current value.
            return description.Kernel.ServicesManager.ExecuteInternalService("ParametersManagerServices", new object[] { type, attribute, value })[0];
        }

        static object Pm(Drive drive, PMServicesType type, string path, string value = null) { return Pm(drive.Description, type, path, value); }

        // ATV71TopologyService

        [Theory]
        [InlineData("ATV71HU22N4", "Standard")]
        [InlineData("ATV71WD15N4", "IP54")]
        [InlineData("ATV71PU40N4", "Plate")]
        public void TopologyService_sets_the_hardware_type_from_the_reference_prefix(string reference, string hardwareType)
        {
            // The table covers the H, W and P forms of the ATV71 reference prefix.
            var drive = new Drive();
            drive.Set(NewDrive + "Reference", reference);
            Assert.Equal(true, drive.Run("TopologyService")[0]);
            Assert.Equal(hardwareType, drive.Get(NewDrive + "HardwareType"));
        }

        [Fact]
        public void TopologyService_leaves_the_hardware_type_for_another_prefix_or_an_empty_reference()
        {
            var drive = new Drive();
            // A reference of another family, or an empty one, must leave a preset hardware type
            // untouched.
            foreach (string reference in new[] { "ATV32HU22N4", "" })
            {
                drive.Set(NewDrive + "HardwareType", "Kept");
                drive.Set(NewDrive + "Reference", reference);
                drive.Run("TopologyService");
                Assert.Equal("Kept", drive.Get(NewDrive + "HardwareType"));
            }
        }

        // ATV71GetTopologyTableToPrint

        static List<Tuple<string, string>> Rows(object table)
        {
            // Turns the XML table into ordered name/value pairs so tests can check both content
            // and position.
            return XElement.Parse((string)table).Elements("Row").Select(r => Tuple.Create((string)r.Attribute("name"), (string)r.Attribute("value"))).ToList();
        }

        [Fact]
        public void GetTopologyTableToPrint_lays_out_the_current_topology_without_option_boards()
        {
            var drive = new Drive();
            drive.Set(Drive.Environment + "CFG#ProjectInformation|ATB#DeviceName", "Conveyor 1");
            var rows = Rows(drive.Run("GetTopologyTableToPrint")[0]);
            Assert.Contains(Tuple.Create("Reference", "ATV71HU22N4"), rows);
            Assert.Contains(Tuple.Create("Hardware Type", "Standard"), rows);
            Assert.Contains(Tuple.Create("Control Board", "VX4A71101"), rows);
            // The software release row shows the version of the assembly holding
            // CommonParametersManagerServices.
            Assert.Contains(Tuple.Create("Software Release :", typeof(CommonParametersManagerServices).Assembly.GetName().Version.ToString()), rows);
            // The device name row comes last, and its label ends with a space.
            Assert.Equal(Tuple.Create("Device Name : ", "Conveyor 1"), rows.Last());
            // With no option boards, three Serial Number rows appear.
            Assert.Equal(3, rows.Count(r => r.Item1 == "Serial Number"));
        }

        [Fact]
        public void GetTopologyTableToPrint_adds_the_rows_of_each_option_board_whose_type_is_not_0()
        {
            var drive = new Drive();
            // O1CT 16 and EBHT 8 are non-zero, so the option board and the encoder each add their
            // rows. Each brings a Serial Number row, raising the count from 3 to 5.
            drive.Set(Current + "PRM#Drive_Identification|ATB#Drive_O1CT", "16");
            drive.Set(Current + "CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_Name", "Ethernet");
            drive.Set(Current + "CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_Reference", "VW3A3310");
            drive.Set(Current + "PRM#Drive_Identification|ATB#Drive_EBHT", "8");
            drive.Set(Current + "CFG#RsxEB_Current|PRM#RsxEB_Identification|ATB#RsxEB_Name", "Resolver");
            drive.Set(Current + "CFG#RsxEB_Current|PRM#RsxEB_Identification|ATB#RsxEB_Reference", "VW3A3409");
            var rows = Rows(drive.Run("GetTopologyTableToPrint")[0]);
            Assert.Contains(Tuple.Create("Ethernet", "VW3A3310"), rows);
            Assert.Contains(Tuple.Create("Resolver", "VW3A3409"), rows);
            Assert.Equal(5, rows.Count(r => r.Item1 == "Serial Number"));
        }

        [Fact]
        public void GetTopologyTableToPrint_has_no_device_name_row_without_the_DeviceName_attribute()
        {
            // Removing the DeviceName attribute from the description drops the row instead of
            // printing it empty.
            var description = Shipped("<Attribute id=\"DeviceName\" />", "");
            Assert.DoesNotContain(Rows(Run(description, "GetTopologyTableToPrint")), r => r.Item1.StartsWith("Device Name"));
        }

        // ATV71GetDevicesModulesToLoad

        const string DriveTemp = Drive.Topology + "CFG#System_Temp|CFG#Drive_Temp|";

        /// <summary>
        /// The service must be initialised, executed and ended in this order. Initialisation is
        /// asserted to succeed, and the execute result is kept past the end call.
        /// </summary>
        static object[] ModulesToLoad(Drive drive)
        {
            SystemDeviceBrick device = drive.Description.SystemDevice;
            Assert.True(device.InitSynchronousDeviceService("GetDevicesModulesToLoad"));
            object[] result = device.ExecuteSynchronousDeviceService("GetDevicesModulesToLoad");
            device.EndSynchronousDeviceService("GetDevicesModulesToLoad");
            return result;
        }

        [Fact]
        public void GetDevicesModulesToLoad_answers_the_drive_module_of_the_temporary_topology()
        {
            var drive = new Drive();
            var modules = (List<string>)ModulesToLoad(drive)[0];
            Assert.Contains("Atv71Dtm.Drive.V3.3IEXX", modules);
            // The .Standard module is not loaded while IsStandardMode is set to a value other than
            // YES.
            Assert.DoesNotContain("Atv71Dtm.Drive.V3.3IEXX.Standard", modules);
            Assert.Equal("Atv71Dtm.Drive.V3.3IEXX", drive.Get(DriveTemp + "ATB#DeviceModuleToLoad"));
        }

        [Fact]
        public void GetDevicesModulesToLoad_sets_an_empty_standard_mode_from_the_switch_mode()
        {
            var drive = new Drive();
            drive.Set(DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode", "");
            // An empty IsStandardMode takes its value from the switch mode: STANDARD_AND_EXPERT
            // gives YES and adds the .Standard module.
            drive.Set(Drive.Environment + "CFG#ApplicativeStates|ATB#SwitchMode", "STANDARD_AND_EXPERT");
            Assert.Contains("Atv71Dtm.Drive.V3.3IEXX.Standard", (List<string>)ModulesToLoad(drive)[0]);
            Assert.Equal("YES", drive.Get(DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode"));

            // Once IsStandardMode is set, a later switch mode change does not alter it; only an
            // empty value is derived again.
            drive.Set(Drive.Environment + "CFG#ApplicativeStates|ATB#SwitchMode", "EXPERT_ONLY");
            ModulesToLoad(drive);
            Assert.Equal("YES", drive.Get(DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode"));
            drive.Set(DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode", "");
            ModulesToLoad(drive);
            Assert.Equal("NO", drive.Get(DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode"));
        }

        // GetModbusTCPChannels

        [Fact]
        public void GetModbusTCPChannels_answers_the_channels_of_the_first_gateway()
        {
            // The answer is identifier, reference and address:port, separated by semicolons.
            Assert.Equal("59629A41-285F-11DB-A98B-0800200C9A66;VW3A3310;127.0.0.1:502", new Drive().Run("GetModbusTCPChannels")[0]);
        }

        [Fact]
        public void GetModbusTCPChannels_is_empty_without_a_gateway_or_its_service()
        {
            // Renaming the sub-device service and then removing every sub-device each lead to an
            // empty answer, not an error.
            var description = Shipped("<Service id=\"GetModbusTCPChannelsOnSubDevice\"", "<Service id=\"Other\"");
            Assert.Equal("", Run(description, "GetModbusTCPChannels"));
            description.SystemDevice.SubDevices["Drive"].SubDevices.Clear();
            Assert.Equal("", Run(description, "GetModbusTCPChannels"));
        }

        // Monitoring

        [Fact]
        public void Monitoring_refreshes_the_drive_parameters_from_the_drive_until_stopped()
        {
            var drive = new Drive();
            SystemDeviceBrick device = drive.Description.SystemDevice;
            // A sub-device without the Monitoring service is added so the launch must skip it
            // rather than fail.
            device.SubDevices["Other"] = new DeviceBrick("ATV71#DEV#Other", "Other", device.Kernel, device); // without the service
            // Register 6001 at 7 should surface as RAM ADD "7" once a refresh cycle has run; the
            // wait allows up to 5 seconds.
            drive.Description.Drive.Registers[6001] = 7;
            Assert.True(device.ExecuteAsynchronousDeviceService("Monitoring", null, new object[0]));
            try
            {
                Assert.True(SpinWait.SpinUntil(() => drive.Get(Drive.Parameters + "CFG#RAM|PRM#ADD|ATB#Value") == "7", 5000));
            }
            finally
            {
                // Stopping in finally keeps the background refresh from outliving the test even
                // when the wait fails.
                Assert.True(device.StopAsynchronousDeviceService("Monitoring"));
            }
        }

        [Fact]
        public void Monitoring_does_not_start_when_the_drive_has_no_Monitoring_service()
        {
            var description = Shipped("<Service id=\"Monitoring\" />", "");
            Assert.False(description.SystemDevice.ExecuteAsynchronousDeviceService("Monitoring", null, new object[0]));
        }

        // GetControlParameters

        [Fact]
        public void GetControlParameters_answers_the_CET_XML_with_the_DtmTag_cut_to_16_characters()
        {
            var xml = XElement.Parse((string)new Drive().Run("GetControlParameters")[0]);
            // "ATV71_Conveyor_L" is 16 characters, the cut form of the longer tag. Address and
            // Ethernet modes come back empty.
            Assert.Equal(new[] { "ATV71_Conveyor_L", "", "" }, new[] { "DeviceName", "AddressMode", "EtherNetMode" }
                .Select(id => xml.Descendants("Parameter").Single(p => (string)p.Attribute("id") == id).Attribute("value").Value));
        }

        [Fact]
        public void GetControlParameters_answers_the_extra_data_attribute_else_the_container_service()
        {
            var drive = new Drive();
            // With no container service registered, the extra data attribute is answered as is.
            drive.Set(Drive.Environment + "CFG#ApplicativeStates|ATB#ControlParameters", "<CetControlParameters from='extra data' />");
            Assert.Equal("<CetControlParameters from='extra data' />", drive.Run("GetControlParameters")[0]);
            var services = (ArchitectureLayer.Services.ServicesManager)drive.Description.Kernel.ServicesManager;
            // Once the internal service is registered, its answer replaces the attribute's, even
            // though the attribute is still set.
            services.RegisterInternalService("GetCurrentControlParameters", new AnsweringService("GetCurrentControlParameters", drive.Description.SystemDevice, "<CetControlParameters from='container' />"));
            Assert.Equal("<CetControlParameters from='container' />", drive.Run("GetControlParameters")[0]);
        }

        [Fact]
        public void GetControlParameters_notifies_an_exception_and_answers_empty()
        {
            var drive = new Drive();
            // Removing the extra data manager forces the error path, which journals an information
            // line and answers "".
            drive.Description.SystemDevice.extraDataParametersManager = null;
            Assert.Equal("", drive.Run("GetControlParameters")[0]);
            Assert.True(drive.Recorded("error Information: Error occured while getting control parameters data."));
        }

        // SystemEDSFileProvider

        [Fact]
        public void SystemEDSFileProvider_answers_the_absolute_path_of_the_configured_EDS_file()
        {
            // The configured relative path is resolved against the application base directory.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EDS", "ATV71.eds"), new Drive().Run("SystemEDSFileProvider")[0]);
        }

        // ParametersManagerServices (CommonParametersManagerServices)

        [Fact]
        public void ParametersManagerServices_displays_drive_values_through_the_port_with_their_unit()
        {
            var drive = new Drive();
            // Raw 45 with a scale of 0.1 and unit s displays as "4.5 s". Without a value,
            // DISPLAY_MODE reads the attribute's own value.
            Assert.Equal("4.5 s", Pm(drive, PMServicesType.PARAMETERS_TO_DISPLAY_MODE, Conf0 + "ACC|ATB#Value", "45"));
            Assert.Equal("3.0 s", Pm(drive, PMServicesType.DISPLAY_MODE, Conf0 + "ACC|ATB#Value"));
            Assert.Equal("999.9 s", Pm(drive, PMServicesType.DISPLAY_MODE, Conf0 + "ACC|ATB#MaxValue"));
        }

        [Fact]
        public void ParametersManagerServices_gives_enum_values_no_unit_but_other_values_of_a_mixed_parameter_one()
        {
            // CHA1 gets a unit label. Enum entries such as NO and LI1 still show no unit, while
            // the plain number 7 shows "7 s".
            var description = Shipped("Mnemo=\"CHA1\"", "Mnemo=\"CHA1\" UnitLabel=\"s\"");
            Assert.Equal("No", Pm(description, PMServicesType.DISPLAY_MODE, Conf0 + "CHA1|ATB#Value"));
            Assert.Equal("LI1", Pm(description, PMServicesType.PARAMETERS_TO_DISPLAY_MODE, Conf0 + "CHA1|ATB#Value", "LI1"));
            Assert.Equal("7 s", Pm(description, PMServicesType.PARAMETERS_TO_DISPLAY_MODE, Conf0 + "CHA1|ATB#Value", "7"));
        }

        [Fact]
        public void ParametersManagerServices_shows_fault_words_in_binary()
        {
            // The fault word is shown as binary digits followed by a trailing space.
            Assert.Equal("101 ", Pm(new Drive(), PMServicesType.DISPLAY_MODE, Drive.Parameters + "CFG#RAM|PRM#EP1|ATB#Value"));
        }

        [Fact]
        public void ParametersManagerServices_converts_edit_values_through_the_port_both_ways()
        {
            var drive = new Drive();
            Assert.Equal("3.0", Pm(drive, PMServicesType.EDIT_MODE, Conf0 + "ACC|ATB#Value"));
            // Edit mode is the scaled number without unit. RAW_FROM_DISPLAY_MODE also strips the "
            // s" before scaling 4.5 back to 45.
            Assert.Equal("4.5", Pm(drive, PMServicesType.EDIT_MODE_FROM_RAW, Conf0 + "ACC|ATB#Value", "45"));
            Assert.Equal("45", Pm(drive, PMServicesType.RAW_FROM_EDIT_MODE, Conf0 + "ACC|ATB#Value", "4.5"));
            Assert.Equal("45", Pm(drive, PMServicesType.RAW_FROM_DISPLAY_MODE, Conf0 + "ACC|ATB#Value", "4.5 s"));
        }

        [Fact]
        public void ParametersManagerServices_increments_and_decrements_within_the_range()
        {
            var drive = new Drive();
            // The step is 0.1. Results are clamped to the 0.0 to 500.0 range, so 500.0 stays 500.0
            // and 0.0 stays 0.0.
            Assert.Equal("500.0", Pm(drive, PMServicesType.INCREMENT, Conf0 + "HSP|ATB#Value", "499.9"));
            Assert.Equal("500.0", Pm(drive, PMServicesType.INCREMENT, Conf0 + "HSP|ATB#Value", "500.0"));
            Assert.Equal("2.9", Pm(drive, PMServicesType.DECREMENT, Conf0 + "HSP|ATB#Value", "3.0"));
            Assert.Equal("0.0", Pm(drive, PMServicesType.DECREMENT, Conf0 + "HSP|ATB#Value", "0.0"));
            Assert.Equal(true, Pm(drive, PMServicesType.IS_IN_RANGE, Conf0 + "HSP|ATB#Value", "500.0"));
            Assert.Equal(false, Pm(drive, PMServicesType.IS_IN_RANGE, Conf0 + "HSP|ATB#Value", "500.1"));
        }

        [Fact]
        public void ParametersManagerServices_refuses_CHA1_and_CHA2_the_same_value_but_NO()
        {
            var drive = new Drive();
            // CHA2 already holds LI2, so writing LI2 to CHA1 is refused and CHA1 keeps NO.
            Assert.Equal(false, Pm(drive, PMServicesType.WRITE_EDIT_MODE_VALUE, Conf0 + "CHA1|ATB#Value", "LI2"));
            Assert.Equal("NO", drive.Get(Conf0 + "CHA1|ATB#Value"));
            Assert.Equal(true, Pm(drive, PMServicesType.WRITE_EDIT_MODE_VALUE, Conf0 + "CHA1|ATB#Value", "LI1"));
            Assert.Equal("LI1", drive.Get(Conf0 + "CHA1|ATB#Value"));
            drive.Set(Conf0 + "CHA2|ATB#Value", "NO");
            // NO is the exception: both may hold it. The display text "No" is accepted and stored
            // as "NO".
            Assert.Equal(true, Pm(drive, PMServicesType.WRITE_EDIT_MODE_VALUE, Conf0 + "CHA1|ATB#Value", "No"));
            Assert.Equal("NO", drive.Get(Conf0 + "CHA1|ATB#Value"));
        }

        [Fact]
        public void ParametersManagerServices_gives_an_attribute_of_another_brick_the_base_conversions_only()
        {
            // Adds a scaled TOUT parameter to the option board. Its attribute belongs to another
            // brick, so raw 20 is returned unscaled in every mode.
            var description = Shipped("<Parameter id=\"IPM\"", "<Parameter id=\"TOUT\" type=\"UInt16\" Value=\"20\" Scale=\"0.1\" UnitLabel=\"s\" /><Parameter id=\"IPM\"");
            const string timeout = "ATV71#DEV#Drive$DEV#RsxOB1#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|CFG#Ethernet|PRM#TOUT|ATB#Value";
            Assert.Equal("20", Pm(description, PMServicesType.DISPLAY_MODE, timeout));
            Assert.Equal("20", Pm(description, PMServicesType.EDIT_MODE, timeout));
            Assert.Equal("20", Pm(description, PMServicesType.PARAMETERS_TO_DISPLAY_MODE, timeout, "20"));
        }

        // Common.ServiceTools

        [Fact]
        public void ServiceTools_launch_and_end_answer_true_only_when_every_sub_device_with_the_service_does()
        {
            // Two independent drives supply separate system devices; the second later replaces the
            // one without the service.
            SystemDeviceBrick first = new Drive().Description.SystemDevice, second = new Drive().Description.SystemDevice;
            var parent = new DeviceBrick("Project", "Project", first.Kernel, null);
            parent.SubDevices["First"] = first;
            // The first drive's own sub-device sits directly under the parent next to its system
            // device.
            parent.SubDevices["Drive"] = first.SubDevices["Drive"];
            // This system device lacks the drive Monitoring service, so its launch answers false
            // and the whole launch fails.
            parent.SubDevices["NoDriveMonitoring"] = Shipped("<Service id=\"Monitoring\" />", "").SystemDevice;
            try
            {
                Assert.False(ServiceTools._LaunchSubDevicesAsynchronousService("Monitoring", parent, null));
                // Ending still answers true, so a partly failed launch can be cleaned up.
                Assert.True(ServiceTools._EndSubDevicesAsynchronousService("Monitoring", parent));
                parent.SubDevices["NoDriveMonitoring"] = second;
                // With every sub-device able to monitor, the launch answers true.
                Assert.True(ServiceTools._LaunchSubDevicesAsynchronousService("Monitoring", parent, null));
            }
            finally
            {
                // Monitoring is ended in finally so no launched refresh keeps running after the
                // test.
                Assert.True(ServiceTools._EndSubDevicesAsynchronousService("Monitoring", parent));
            }
        }
    }
}
