/*
 * Runs two synchronous device services, CheckOperationAllowed and CheckIsServiceAuthorized, each
 * on a freshly built Drive. Helpers put the drive into a state (fault registers, or synchro mode
 * plus one forbidding state), run the service, and then read the kernel journal, whose lines start
 * with a kind such as dialog, drive:, error, message or event. Click must come before the service
 * so that its handler answers the product dialog boxes as they are built. Allowed runs the init,
 * execute and end steps, while Authorized and Drive.Run skip init and end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using ATV71SystemCommonServices.CommonCheckIsServiceAuthorized;
using ATV71SystemCommonServices.CommonCheckOperationAllowed;
using DD.SysDev.Architecture;
using GUILibraryInterfaces.DialogBox;
using Xunit;

namespace ATV71SystemCommonServices.Tests
{
    public class AuthorizationTests
    {
        /// <summary>
        /// Paths are pipe-joined CFG#, PRM# and ATB# segments resolved by Drive.Attribute. These
        /// two end in ATB#, so a state name is appended, as in DriveStates + "MotorRunning".
        /// </summary>
        const string ApplicativeStates = Drive.Environment + "CFG#States|CFG#ApplicativeStates|ATB#";
        const string DriveStates = Drive.Environment + "CFG#States|CFG#DriveStates|ATB#";
        const string FirmwareInconsistency = Drive.Environment + "CFG#States|CFG#AdditionnalStates|CFG#WarningStates|PRM#InactiveCommandInFirmwareInCompatibleMode|ATB#value";
        /// <summary>
        /// Ends in PRM#, so callers add the parameter and its attribute, as in Ram +
        /// "ADC|ATB#Value".
        /// </summary>
        const string Ram = Drive.Parameters + "CFG#RAM|PRM#";
        const string Hmis = Drive.Parameters + "CFG#CommandPanel|PRM#HMIS|ATB#Value";
        /// <summary>
        /// These are the exact texts a refusal journals; Refused prefixes them with "message
        /// Warning ".
        /// </summary>
        const string NotAllowed = "Operation not allowed: [This operation is not allowed in the current state of the drive.]";
        const string PanelBusy = "Command panel: [The command panel cannot be used while DC injection or fluxing is continuous or the command is on another channel.]";

        /// <summary>
        /// Order matters: the protected-function test pairs the seven states of PanelStates and
        /// OtherStates with Services[3] to Services[9]. A state added to either array needs another
        /// service here, or the index runs past the end.
        /// </summary>
        static readonly string[] Services = { "ConnectCommandService", "DisconnectCommandService", "AutotuneLauncher",
            "ProtectionChangePasswordFunction", "ProtectionCreatePasswordFunction", "ProtectionDeletePasswordFunction",
            "ProtectionSetTransferRightsFunction", "ATV71FactorySettingsFunction", "ATV71MultiConfiguration", "PersonalisationServiceId" };

        // The states that concern the command panel, then the others that forbid the protected functions in synchro mode.
        static readonly Action<Drive>[] PanelStates =
        {
            d => d.Set(DriveStates + "CurrentInjection", true),
            d => d.Set(Ram + "ADC|ATB#Value", "CT"),
            d => d.Description.Drive.Registers[11301] = 1, // FLU continuous, on the drive only
            d => d.Set(Hmis, "FLU"),
        };
        /// <summary>
        /// ConnectCommandService refuses these with NotAllowed rather than PanelBusy.
        /// </summary>
        static readonly Action<Drive>[] OtherStates =
        {
            d => d.Set(DriveStates + "MotorRunning", true),
            d => d.Set(DriveStates + "AutotuneRunning", true),
            d => d.Set(DriveStates + "ForcedLocal", true),
        };

        /// <summary>
        /// Registers 7101 and 7121 get the given DF1 and LFT values. Every other register keeps its
        /// value from the fresh description.
        /// </summary>
        static Drive InFault(ushort df1, ushort lft)
        {
            var drive = new Drive();
            drive.Description.Drive.Registers[7101] = df1;
            drive.Description.Drive.Registers[7121] = lft;
            return drive;
        }

        /// <summary>
        /// The optional state is applied after IsInSynchroMode is set. With null, only synchro mode
        /// is set.
        /// </summary>
        static Drive Synchro(Action<Drive> state = null)
        {
            var drive = new Drive();
            drive.Set(ApplicativeStates + "IsInSynchroMode", true);
            state?.Invoke(drive);
            return drive;
        }

        /// <summary>CheckOperationAllowed as the host runs it: init, execute, end.</summary>
        static object Allowed(Drive drive, string operation = "Download")
        {
            SystemDeviceBrick device = drive.Description.SystemDevice;
            device.InitSynchronousDeviceService("CheckOperationAllowed");
            // The answer is taken before the end step, which clears state such as
            // AddressUsedByDTM.
            object result = device.ExecuteSynchronousDeviceService("CheckOperationAllowed", operation)[0];
            device.EndSynchronousDeviceService("CheckOperationAllowed");
            return result;
        }

        /// <summary>
        /// Skips the init and end steps and returns the first answer element, a ServiceResult such
        /// as Ok or ODT in these tests.
        /// </summary>
        static object Authorized(Drive drive, string serviceId) { return drive.Run("CheckIsServiceAuthorized", serviceId)[0]; }

        /// <summary>Clicks the named button of each product dialog box built; answers the boxes built.</summary>
        static List<PSDialogBoxGeneric> Click(Drive drive, string button)
        {
            // The list is still empty when returned and fills during a later service call. The
            // handler replaces any earlier OnDialog, so the last Click call wins.
            var dialogs = new List<PSDialogBoxGeneric>();
            drive.Description.FunctionsManager.OnDialog = dialog =>
            {
                dialogs.Add(dialog);
                Drive.Click(dialog, button);
            };
            return dialogs;
        }

        /// <summary>
        /// Where is lazy, so the journal is read when an assertion enumerates the result, not when
        /// Lines is called.
        /// </summary>
        static IEnumerable<string> Lines(Drive drive, string start) { return drive.Description.Kernel.Journal.Where(l => l.StartsWith(start)); }

        static void Refused(Drive drive, string serviceId, string message)
        {
            Assert.Equal(ServiceResult.ODT, Authorized(drive, serviceId));
            // Assert.Single fails on zero or several message lines, so a refusal must journal
            // exactly one warning.
            Assert.Equal("message Warning " + message, Assert.Single(Lines(drive, "message ")));
        }

        // CheckOperationAllowed

        [Fact]
        public void CheckOperationAllowed_allows_a_drive_without_CFF_or_INF6_in_DF1()
        {
            // 0xFFBB has every bit set except 4 and 64, the DF1 values that the CFF and INF6 tests
            // use.
            var drive = InFault(0xFFBB, 3);
            Assert.Equal(true, Allowed(drive, "Connect"));
            Assert.Empty(Lines(drive, "dialog"));
        }

        [Fact]
        public void CFF_dialog_OK_allows_without_writing()
        {
            // LFT 3 with DF1 64 builds the dialog. Answering btnOk allows Upload and leaves
            // Functions empty, so nothing is written to the drive.
            var drive = InFault(64, 3);
            List<PSDialogBoxGeneric> dialogs = Click(drive, "btnOk");
            Assert.Equal(true, Allowed(drive, "Upload"));
            Assert.IsType<CommonCheckOperationAllowedDlg>(Assert.Single(dialogs));
            Assert.Empty(drive.Description.Drive.Functions);
        }

        [Fact]
        public void CFF_dialog_factory_settings_writes_FCS_through_WRITE_FUNCTION_under_a_lock()
        {
            // DF1 68 (64 | 4) with LFT 3 leads to the same dialog. The factory-settings button
            // allows the default Download, writes one function, and leaves LockId null afterwards.
            var drive = InFault(64 | 4, 3);
            Click(drive, "btnFactorySettings");
            Assert.Equal(true, Allowed(drive));
            Assert.Equal(new[] { "drive: function 51.1 = 64" }, Lines(drive, "drive:"));
            Assert.Null(drive.Description.Drive.LockId);
            Assert.Empty(Lines(drive, "error"));
        }

        [Fact]
        public void CFF_factory_settings_refused_by_the_drive_notifies_the_reset_error()
        {
            var drive = InFault(64, 3);
            // Because another tool holds the lock, no function is recorded, the answer is false
            // and the reset error is journaled.
            drive.Description.Drive.LockedBy = "another tool";
            Click(drive, "btnFactorySettings");
            Assert.Equal(false, Allowed(drive));
            Assert.Empty(drive.Description.Drive.Functions);
            Assert.Equal(new[] { "error Warning: Resetting the drive to factory settings failed." }, Lines(drive, "error"));
        }

        [Fact]
        public void INF6_warns_and_refuses()
        {
            var drive = InFault(4, 68);
            Assert.Equal(false, Allowed(drive));
            Assert.Equal(new[] { "error Warning: The drive is in option card fault (INF6)." }, Lines(drive, "error"));
            Assert.Empty(Lines(drive, "dialog"));
        }

        [Fact]
        public void Another_fault_allows_the_three_operations_and_refuses_an_unknown_one()
        {
            // With LFT 5 the three known operations answer true and Delete answers false. The
            // whole journal stays empty, so refusing an unknown operation is silent.
            var drive = InFault(64, 5);
            Assert.Equal(new object[] { true, true, true, false }, new[] { "Download", "Upload", "Connect", "Delete" }.Select(o => Allowed(drive, o)));
            Assert.Empty(drive.Description.Kernel.Journal);
        }

        [Fact]
        public void Unreadable_LFT_and_unreachable_drive_are_notified()
        {
            var drive = InFault(64, 3);
            // Without register 7121 the LFT read fails, which gives false and the status warning.
            drive.Description.Drive.Registers.Remove(7121);
            Assert.Equal(false, Allowed(drive));
            Assert.Equal(new[] { "error Warning: Reading the drive status failed." }, Lines(drive, "error"));

            drive = new Drive();
            drive.Description.Drive.Online = false;
            Assert.Equal(false, Allowed(drive));
            Assert.Equal(new[] { "error Warning: Connection to the drive failed." }, Lines(drive, "error"));
        }

        [Fact]
        public void Modbus_address_differing_from_ADD_answered_DTM_takes_the_drive_address_until_EndExecute()
        {
            var drive = new Drive();
            // Address 5 differs from the drive's address. With no Answers entry, the attribute
            // becomes the drive's 1 and the protocolId is kept.
            drive.Description.Drive.ConnectionInfo = XElement.Parse("<MBAddress protocolId='59629a40-285f-11db-a98b-0800200c9a66' address='5' />");
            SystemDeviceBrick device = drive.Description.SystemDevice;
            // This runs without the init step, unlike Allowed, so the end step can be called at
            // the close of the test to show AddressUsedByDTM returning to "".
            Assert.Equal(true, device.ExecuteSynchronousDeviceService("CheckOperationAllowed", "Connect")[0]);
            Assert.Equal(new[] { "dialog AddressMismatchWarningDialog: [" + typeof(AddressMismatchInfo).FullName + "]" }, Lines(drive, "dialog"));
            Assert.Equal("1", (string)drive.Description.Drive.ConnectionInfo.Attribute("address"));
            Assert.Equal("59629a40-285f-11db-a98b-0800200c9a66", (string)drive.Description.Drive.ConnectionInfo.Attribute("protocolId"));
            Assert.Equal(new[] { "event OnParameterChanged: <OnParameterChanged/>" }, Lines(drive, "event"));
            Assert.Equal("1", drive.Get(ApplicativeStates + "AddressUsedByDTM"));
            device.EndSynchronousDeviceService("CheckOperationAllowed");
            Assert.Equal("", drive.Get(ApplicativeStates + "AddressUsedByDTM"));
        }

        [Fact]
        public void Modbus_TCP_and_UMAS_mismatches_answered_DTM_write_IPC_and_ADCO()
        {
            var drive = new Drive();
            drive.Description.Drive.PhysicalProtocol = "59629A41-285F-11DB-A98B-0800200C9A66";
            drive.Description.Drive.ConnectionInfo = XElement.Parse("<MBAddress ipaddress='192.168.0.7' tcpport='502' unitid='248' />");
            ushort[] ip = { 192, 168, 0, 9 };
            for (int i = 0; i < ip.Length; i++) drive.Set(Ram + "IPC" + (i + 1) + "|ATB#Value", ip[i]);
            drive.Run("CheckOperationAllowed", "Connect");
            // protocolId is added as the first attribute, in lowercase, and ToString renders
            // double quotes, so the expected text fixes the attribute order.
            Assert.Equal("<MBAddress protocolId=\"59629a41-285f-11db-a98b-0800200c9a66\" ipaddress=\"192.168.0.9\" tcpport=\"502\" unitid=\"248\" />",
                drive.Description.Drive.ConnectionInfo.ToString());
            Assert.Equal("192.168.0.9", drive.Get(ApplicativeStates + "AddressUsedByDTM"));

            drive = new Drive();
            // For this protocol the ADCO value 7 replaces address 5 and is also what
            // AddressUsedByDTM carries.
            drive.Description.Drive.PhysicalProtocol = "5ACF9421-8950-4D76-845D-0DBA019A4944";
            drive.Description.Drive.ConnectionInfo = XElement.Parse("<MBAddress address='5' />");
            drive.Set(Ram + "ADCO|ATB#Value", 7);
            drive.Run("CheckOperationAllowed", "Connect");
            Assert.Equal("<MBAddress protocolId=\"5acf9421-8950-4d76-845d-0dba019a4944\" address=\"7\" />", drive.Description.Drive.ConnectionInfo.ToString());
            Assert.Equal("7", drive.Get(ApplicativeStates + "AddressUsedByDTM"));
        }

        [Fact]
        public void Address_mismatch_answered_COM_or_broadcast_address_keeps_the_connection_info()
        {
            // Address 5 raises one mismatch dialog and 248 raises none. In both cases the COM
            // answer keeps the address, raises no event and leaves AddressUsedByDTM empty.
            foreach (string address in new[] { "5", "248" })
            {
                var drive = new Drive();
                // This is a canned result array for the dialog of that name.
                drive.Description.FunctionsManager.Answers["AddressMismatchWarningDialog"] = new object[] { "COM" };
                drive.Description.Drive.ConnectionInfo = XElement.Parse("<MBAddress address='" + address + "' />");
                Assert.Equal(true, drive.Run("CheckOperationAllowed", "Connect")[0]);
                Assert.Equal(address == "5" ? 1 : 0, Lines(drive, "dialog AddressMismatchWarningDialog").Count());
                Assert.Equal(address, (string)drive.Description.Drive.ConnectionInfo.Attribute("address"));
                Assert.Empty(Lines(drive, "event"));
                Assert.Equal("", drive.Get(ApplicativeStates + "AddressUsedByDTM"));
            }
        }

        // CheckIsServiceAuthorized

        [Fact]
        public void CheckIsServiceAuthorized_allows_the_ten_services_out_of_synchro_mode_and_when_no_state_forbids()
        {
            var drive = new Drive();
            drive.Set(DriveStates + "MotorRunning", true);
            // Out of synchro mode, even a running motor forbids none of the ten services. In
            // synchro mode with no state, all ten are Ok and no message is journaled.
            Assert.All(Services, id => Assert.Equal(ServiceResult.Ok, Authorized(drive, id)));
            drive = Synchro();
            Assert.All(Services, id => Assert.Equal(ServiceResult.Ok, Authorized(drive, id)));
            Assert.Empty(Lines(drive, "message"));
        }

        [Fact]
        public void Protected_functions_are_refused_in_synchro_mode_by_each_state()
        {
            // Trace of the pairing: i = 0 (CurrentInjection) goes with
            // ProtectionChangePasswordFunction, and i = 6 (ForcedLocal) goes with
            // PersonalisationServiceId.
            Action<Drive>[] states = PanelStates.Concat(OtherStates).ToArray();
            for (int i = 0; i < states.Length; i++)
            {
                Refused(Synchro(states[i]), Services[3 + i], NotAllowed);
            }
            // Only register 11301 is set. After one check, the model's FLU parameter reads FCT.
            var drive = Synchro(PanelStates[2]);
            Authorized(drive, "ATV71MultiConfiguration");
            Assert.Equal("FCT", drive.Get(Ram + "FLU|ATB#Value"));
        }

        [Fact]
        public void ConnectCommandService_in_synchro_mode_tells_the_command_panel_states_apart()
        {
            // The four panel states plus register 8442 at 1 get PanelBusy, while the other states
            // get NotAllowed.
            foreach (Action<Drive> state in PanelStates.Append(d => d.Description.Drive.Registers[8442] = 1)) // CMDC: graphic terminal
            {
                Refused(Synchro(state), "ConnectCommandService", PanelBusy);
            }
            foreach (Action<Drive> state in OtherStates)
            {
                Refused(Synchro(state), "ConnectCommandService", NotAllowed);
            }
        }

        [Fact]
        public void AutotuneLauncher_needs_the_control_panel_and_no_fault_freewheel_or_fast_stop()
        {
            // Each of the six states alone, on an otherwise fresh synchro drive, refuses
            // AutotuneLauncher.
            var states = new Action<Drive>[]
            {
                d => d.Set(DriveStates + "ControlPanelActive", false),
                d => d.Set(DriveStates + "InFault", true),
                d => d.Set(Hmis, "NST"),
                d => d.Set(Hmis, "FST"),
                OtherStates[0],
                PanelStates[2],
            };
            foreach (Action<Drive> state in states)
            {
                Refused(Synchro(state), "AutotuneLauncher", NotAllowed);
            }
        }

        [Fact]
        public void DisconnectCommandService_confirms_FLU_continuous_and_writes_its_factory_value()
        {
            // Clicking button1 sets the dialog Result to 1. The service then answers Ok, writes
            // register 11301 and then 8001, and FLU reads NO afterwards.
            var drive = Synchro(PanelStates[2]);
            List<PSDialogBoxGeneric> dialogs = Click(drive, "button1");
            Assert.Equal(ServiceResult.Ok, Authorized(drive, "DisconnectCommandService"));
            var dialog = Assert.IsType<ConfirmDialogBoxADC>(Assert.Single(dialogs));
            Assert.Equal("Command panel", dialog.Controls["confirmationLabel"].Text);
            Assert.Equal("Motor fluxing (FLU) is set back to its factory value.", dialog.Controls["question"].Text);
            Assert.Equal(1, dialog.Result);
            Assert.Equal(new[] { "drive: register 11301 = 2", "drive: register 8001 = 2" }, Lines(drive, "drive:"));
            Assert.Equal("NO", drive.Get(Ram + "FLU|ATB#Value"));
        }

        [Fact]
        public void DisconnectCommandService_with_inconsistent_firmware_confirms_ADC_continuous_and_writes_its_factory_value()
        {
            // ADC is at CT and the panel is connected first, then the firmware warning is raised.
            // No handler is set, so the dialog is checked through its journal line with title and
            // question; 10401 and then 8001 are written, and ADC ends at YES.
            var drive = Synchro(PanelStates[1]);
            Authorized(drive, "ConnectCommandService");
            drive.Set(FirmwareInconsistency, true);
            Assert.Equal(ServiceResult.Ok, Authorized(drive, "DisconnectCommandService"));
            Assert.Equal(new[] { "dialog ConfirmDialogBoxADC: [[Command panel, Automatic DC injection (ADC) is set back to its factory value.]]" }, Lines(drive, "dialog"));
            Assert.Equal(new[] { "drive: register 10401 = 1", "drive: register 8001 = 2" }, Lines(drive, "drive:"));
            Assert.Equal("YES", drive.Get(Ram + "ADC|ATB#Value"));
        }

        [Fact]
        public void DisconnectCommandService_keeps_the_panel_connected_while_ADC_is_continuous()
        {
            // Same ADC state and connection, but out of synchro mode and without the firmware
            // warning. The result is ODT, a "stays connected" dialog, and no drive writes.
            var drive = new Drive();
            PanelStates[1](drive);
            Authorized(drive, "ConnectCommandService");
            Assert.Equal(ServiceResult.ODT, Authorized(drive, "DisconnectCommandService"));
            Assert.Equal(new[] { "dialog ConfirmDialogBoxADC: [[Command panel, Automatic DC injection or fluxing is continuous: the command panel stays connected.]]" }, Lines(drive, "dialog"));
            Assert.Empty(Lines(drive, "drive:"));
        }

        [Fact]
        public void DisconnectCommandService_warns_once_when_TCT_is_at_level()
        {
            // With TCT at LEL, two disconnects in a row both answer Ok but journal one
            // InactiveSafetyWarningForcedLocal dialog, whether the panel is active or not.
            foreach (bool panelActive in new[] { true, false })
            {
                var drive = new Drive();
                drive.Set(Ram + "TCT|ATB#Value", "LEL");
                drive.Set(DriveStates + "ControlPanelActive", panelActive);
                Assert.Equal(ServiceResult.Ok, Authorized(drive, "DisconnectCommandService"));
                Assert.Equal(ServiceResult.Ok, Authorized(drive, "DisconnectCommandService"));
                Assert.Equal(new[] { "dialog InactiveSafetyWarningForcedLocal: []" }, Lines(drive, "dialog"));
            }
            // With TCT at PFO and the panel connected, the disconnect is refused with ODT after an
            // InactiveSafetyWarning dialog.
            var connected = new Drive();
            connected.Set(Ram + "TCT|ATB#Value", "PFO");
            Authorized(connected, "ConnectCommandService");
            Assert.Equal(ServiceResult.ODT, Authorized(connected, "DisconnectCommandService"));
            Assert.Equal(new[] { "dialog InactiveSafetyWarning: []" }, Lines(connected, "dialog"));
        }
    }
}
