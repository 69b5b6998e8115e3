/*
 * Decides whether a Download, Upload or Connect operation may go ahead on the drive and returns
 * the answer as a one-element bool array. When IsPS3FDT is true and the topology exists, DoExecute
 * first compares the drive's address parameters with the user's connection settings and lets the
 * user keep either one. It then connects and reads DF1 for the CFF or INF6 fault bits. If one is
 * set, or DF1 is unreadable, it reads LFT into m_ValueLFT to choose between a CFF dialog (continue
 * or factory reset), an INF6 refusal, or allowing. Parameter reads and writes use the connection
 * id of CommunicationServiceTools, so they run between Connect and the Disconnect in DoExecute's
 * finally block.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using DD.SysDev.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.System;
using ParametersManager.Architecture;
using DD.ProtMgr.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using ParametersManager.Valorizations.Model;
using ATV71Dtm.Drive.DeviceServices.Common;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using Tools.Xml;

namespace ATV71SystemCommonServices.CommonCheckOperationAllowed
{
    /// <summary>
    /// The owner passed to the constructor must be a SystemDeviceBrick; the cast there throws
    /// InvalidCastException for any other IDeviceBrick.
    /// </summary>
    public class CommonCheckOperationAllowed : SynchronousService
    {
        #region Constants

        /// <summary>
        /// Id of the service
        /// </summary>
        protected const string SERVICE_ID = "CheckOperationAllowed";

        /// <summary>
        /// INPUT ouput function
        /// </summary>
        private const string DOWNLOAD_OPERATION = "Download";
        /// <summary>
        /// These operation names are compared case-sensitively with arguments[0] in DoExecute. Any
        /// other name is refused only when the drive is found in fault, since a drive without fault
        /// bits is allowed whatever the name.
        /// </summary>
        private const string UPLOAD_OPERATION = "Upload";
        private const string CONNECT_OPERATION = "Connect";

        /// <summary>
        /// Default Fault bit for CFF
        /// </summary>
        private const ushort FAULT_CFF = 3;

        /// <summary>
        /// Default Fault bit for INF6
        /// </summary>
        private const ushort FAULT_INF6 = 68;

        /// <summary>
        /// Mask to detection CFF default
        /// </summary>
        private const ushort FAULT_CFF_MASK = 64;

        /// <summary>
        /// Mask to detection INF6 optionnal card default
        /// </summary>
        private const ushort FAULT_INF6_MASK = 4;


        /// <summary>
        /// Value after reseting to factory setting
        /// </summary>
        private const ushort FCS_INIT_VALUE = 64;

        /// <summary>
        /// DF1 parameter
        /// </summary>
        private const ushort DF1_PARAMETER = 7101;

        /// <summary>
        /// LFT parameter
        /// </summary>
        private const ushort LFT_PARAMETER = 7121;

        /// <summary>
        /// Functionnal configuration swith
        /// </summary>
        private const ushort FCS_PARAMETER = 8002;
        /// <summary>
        /// Function number and index sent, together with FCS_INIT_VALUE, in the WRITE_FUNCTION
        /// request that ResetFCSParameter builds when the user asks for factory settings.
        /// </summary>
        private const ushort FCS_FUNCTION = 51;
        private const ushort FCS_FUNCTION_INDEX = 1;

        #endregion

        #region Members

        /// <summary>
        /// System device
        /// </summary>
        protected SystemDeviceBrick m_SystemDevice;

        /// <summary>
        /// Stocks the lft value of the connected drive when in fault.
        /// </summary>
        private ushort m_ValueLFT = 0;

        /// <summary>
        /// Tools to read/write the drive before launching rpm.
        /// </summary>
        private ServiceTools communicationServiceTools;

        /// <summary>
        /// Timeout
        /// </summary>
        protected const int TIME_OUT = 30000;

        /// <summary>
        /// Protocols manager.
        /// </summary>
        protected readonly IProtocolsManagerPort m_protocolsManager;

        #endregion

        #region Properties

        /// <summary>
        /// Communication services wrapper.
        /// </summary>
        protected ServiceTools CommunicationServiceTools
        {
            get { return this.communicationServiceTools; }
            set { this.communicationServiceTools = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public CommonCheckOperationAllowed(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // Set system device member
            m_SystemDevice = (SystemDeviceBrick)serviceOwner;
            // Captured once from the owner. ReadParameterValue and WriteParameterValue send every
            // request through this reference, while CheckComSettings goes through the
            // ProtocolsManager of the service tools instead.
            this.m_protocolsManager = m_SystemDevice.ProtocolsManager;

            // Modbus tools that share this service's id and owner. DoExecute opens and closes the
            // connection through them and WriteParameterValue takes the device lock through them,
            // so reads and writes depend on their ConnectionId and UntypedLockId.
            CommunicationServiceTools =
                new ServiceToolsModbusATV71(SERVICE_ID, serviceOwner);
        }

        #endregion

        #region Service Execution methods

        /// <summary>
        /// DoExecute
        /// </summary>
        /// <param name="arguments">Arguments</param>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Stays false unless a branch sets it. A failed connection, an unreadable LFT, an INF6
            // last fault, an unknown operation name while in fault, or a CFF dialog without
            // approval all return false.
            bool returnValue = false;
            // Cleared on each call so the field never carries a previous execution's last fault
            // into this one; ReadParameterValue leaves it untouched when the read fails.
            this.m_ValueLFT  = 0;

            // An empty argument array throws IndexOutOfRangeException here. A non-string first
            // argument becomes null, which matches no case below and is therefore refused if the
            // drive is in fault.
            string function = arguments[0] as string;

            // The address check runs before Connect, so connection info rewritten there after a
            // DTM choice is already set when the connection is opened below.
            if (m_SystemDevice.IsPS3FDT() && m_SystemDevice.TopologyCreated)
            {
                CheckComSettings();
            }
            // When Connect fails nothing is read and Disconnect is not called; a connection
            // warning is raised and false is returned.
            if (this.CommunicationServiceTools.Connect() == true)
            {
                try
                {
                    // IsDriveInFault also answers true when DF1 cannot be read, leaving the
                    // decision to LFT. A drive with neither mask bit set skips straight to
                    // allowing the operation.
                    if (this.IsDriveInFault() == true)
                    {
                        // If LFT cannot be read, a drive-status warning is raised and the result
                        // stays false.
                        if (this.ReadLFTParameter() == true)
                        {
                            switch (function)
                            {
                                case DOWNLOAD_OPERATION:
                                case UPLOAD_OPERATION:
                                case CONNECT_OPERATION:
                                    {
                                        // Example: LFT 3 opens the CFF dialog, LFT 68 refuses with
                                        // an optional-card warning, and any other value allows the
                                        // operation even though a DF1 bit was set.
                                        switch (this.m_ValueLFT)
                                        {
                                            case FAULT_CFF:
                                                {
                                                    returnValue = DefaultCFFTreatment();
                                                }
                                                break;

                                            case FAULT_INF6:
                                                {
                                                    // Refused with a warning only; unlike CFF, no dialog
                                                    // offers a way to continue.
                                                    m_SystemDevice.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, ATV71SystemCommonServices.Properties.Resources.ERROR_DRIVE_IS_IN_OPTIONNAL_DEFAULT);
                                                    returnValue = false;
                                                }
                                                break;

                                            default:
                                                {
                                                    returnValue = true;
                                                }
                                                break;
                                        }
                                    }
                                    break;

                                // Unknown operation names are refused without any notification.
                                default:
                                    {
                                        returnValue = false;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Notify the error
                            m_SystemDevice.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, ATV71SystemCommonServices.Properties.Resources.ERROR_READING_DRIVE_STATUS_FAILED);
                        }
                    }
                    else
                    {
                        // No fault bit is set in DF1, so the operation is allowed for any
                        // operation name, because the name is only checked on the fault path.
                        returnValue = true;
                    }
                }
                finally
                {
                    // Runs even if a read, the dialog or the factory-reset write throws, so the
                    // connection opened above is released; the exception still propagates to the
                    // caller.
                    this.CommunicationServiceTools.Disconnect();
                }
            }
            else
            {
                // Notify the error
                m_SystemDevice.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, ATV71SystemCommonServices.Properties.Resources.DEFAULT_CONNEXION);
            }

            return new object[] { returnValue };
        }

        /// <summary>
        /// Clears the AddressUsedByDTM attribute once the service has run, undoing any address that
        /// CheckComSettings stored there after a DTM choice.
        /// </summary>
        public override void EndExecute()
        {
            this.UpdateAddressInfoToFdt(string.Empty);
        }

        /// <summary>
        /// Sets the ip address to the fdt instance.
        /// </summary>
        /// <param name="addressValue">The addess value, it can be blank.</param>
        private void UpdateAddressInfoToFdt(string addressValue)
        {
            // Paramter
            IAttribute addressAttribute =
                this.m_SystemDevice.
                extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#"
                                                    + "ApplicativeStates|ATB#AddressUsedByDTM");
            // When the extra-data model has no such attribute, the method does nothing.
            if (addressAttribute != null)
            {
                // Writing empty first makes the second write a change from empty to addressValue,
                // even when addressValue equals the value already held. With an empty
                // addressValue, both writes store empty.
                addressAttribute.ChangeFrom(this, string.Empty);
                addressAttribute.ChangeFrom(this, addressValue);
            }
        }

        /// <summary>
        /// Réalise la cohérence des paramétrages COM en les comparants aux paramètres du DTM.
        /// </summary>
        private void CheckComSettings()
        {
            // Without service tools, or without their protocols manager, no comparison is made and
            // no dialog is shown.
            if (this.communicationServiceTools != null && this.communicationServiceTools.ProtocolsManager!=null)
            {
                // Upper-cased with the invariant culture so the protocol id matches the upper-case
                // case labels below, whatever case the manager returns.
                string progId = this.communicationServiceTools.ProtocolsManager.GetWorkingPhysicalProtocol().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                // Element 0 of this array is read as the address the user configured for the
                // connection: a number for the serial and UMAS branches, a string for TCP.
                object[] connectionInfoArray = this.communicationServiceTools.ProtocolsManager.GetUserConnectionInfoAsObjects();

                // Looks up the drive's parameter model by an id built from the kernel's DomainId,
                // then takes the RAM configuration of DeviceParameters, which holds the address
                // parameters compared below.
                ParametersManager.Architecture.ParametersManagerBrick parametersManager = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(this.kernel.DomainId+"#DEV#Drive#DeviceModule.CD.ParameterModel");
                IModel configParameters = parametersManager.GetModel("DeviceParameters");
                IConfiguration ramConfig = configParameters.GetConfiguration("RAM");

                // Only three protocol ids are compared; any other working protocol leaves the
                // settings untouched.
                switch (progId)
                {
                    case "59629A40-285F-11DB-A98B-0800200C9A66": //ModbusSerialDriver class
                        {
                            // This is an unboxing cast, so the ADD value must be boxed as UInt16
                            // exactly. Otherwise InvalidCastException leaves DoExecute before
                            // Connect is ever called.
                            UInt16 dtmAddresValue = (UInt16)(ramConfig.GetParameter("ADD").GetAttribute("Value").AsObject());
                            // An empty connection info array skips the comparison.
                            if( connectionInfoArray.Length>0)
                            {
                                UInt16 comDeviceAddresValue = Convert.ToUInt16(connectionInfoArray[0]);
                                // Example: DTM address 5 and COM address 3 raise the dialog, while
                                // a DTM address of 0, a COM address of 248, or equal addresses
                                // raise nothing.
                                if (dtmAddresValue != 0 && comDeviceAddresValue!=248 && dtmAddresValue != comDeviceAddresValue)
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName,out dtmDeviceName);
                                    AddressMismatchInfo info = new AddressMismatchInfo() { ComAddress = comDeviceAddresValue.ToString(), DtmAddress = dtmAddresValue.ToString(), ComDeviceReference = comDeviceName, DtmDeviceReference = dtmDeviceName };
                                    // Defaults to keeping the COM settings when the dialog returns
                                    // null, an empty array or a non-string first element.
                                    string returnedDialogValue = "COM";
                                    object[] response = this.m_SystemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", new object[] { info });
                                    if (response != null && response.Length > 0 && response[0] is string)
                                    {
                                        returnedDialogValue = response[0] as string;
                                    }
                                    // Only the exact string DTM rewrites the connection; any other
                                    // answer keeps the COM address.
                                    if ("DTM".Equals(returnedDialogValue))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // Builds an MBAddress element carrying the serial protocol
                                        // id and the DTM address, for example an address attribute
                                        // of 5 when ADD is 5.
                                        XmlWriter xWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xWriter, "MBAddress");
                                        xWriter.WriteAttributeString("protocolId", "59629a40-285f-11db-a98b-0800200c9a66");
                                        xWriter.WriteAttributeString("address", dtmAddresValue.ToString());
                                        Tools.Xml.Writing.CloseBuffer(xWriter);
                                        string buffer = sb.ToString();
                                        // The new connection info is applied first.
                                        // OnParameterChanged is raised next, and then the address
                                        // is written to the FDT attribute that EndExecute later
                                        // clears.
                                        this.communicationServiceTools.ProtocolsManager.SetUserConnectionInfo(buffer);
                                        this.kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        UpdateAddressInfoToFdt(dtmAddresValue.ToString());
                                    }
                                }
                            }
                        }
                        break;
                    case "59629A41-285F-11DB-A98B-0800200C9A66": // ModbusTCPIPDriver class
                        {
                            string dtmAddresValue = (((ramConfig.GetParameter("IPC1").GetAttribute("Value").AsObject()).ToString() + "."
                                                       + (ramConfig.GetParameter("IPC2").GetAttribute("Value").AsObject()).ToString()) + "."
                                                       + (ramConfig.GetParameter("IPC3").GetAttribute("Value").AsObject()).ToString()) + "."
                                                       + (ramConfig.GetParameter("IPC4").GetAttribute("Value").AsObject()).ToString();
                            // The TCP branch compares only when element 0 is a string; a
                            // non-string element or an empty array skips the check.
                            if (connectionInfoArray.Length>0 && connectionInfoArray[0] is string)
                            {
                                string comDeviceAddresValue = (connectionInfoArray[0]).ToString();
                                // An unset DTM address (all four parts zero) or a case-insensitive
                                // match leaves the settings alone, and break leaves the protocol
                                // switch.
                                if ("0.0.0.0".Equals(dtmAddresValue) || string.Equals(dtmAddresValue, comDeviceAddresValue, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    break;
                                }
                                else
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName,out dtmDeviceName);
                                    AddressMismatchInfo info = new AddressMismatchInfo() { ComAddress = comDeviceAddresValue, DtmAddress = dtmAddresValue, ComDeviceReference = comDeviceName, DtmDeviceReference = dtmDeviceName };
                                    string returnedDialogValue = "COM";
                                    object[] response = this.m_SystemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", new object[] { info });
                                    if (response != null && response.Length > 0 && response[0] is string)
                                    {
                                        returnedDialogValue = response[0] as string;
                                    }
                                    if ("DTM".Equals(returnedDialogValue))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        XmlWriter xWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xWriter, "MBAddress");
                                        xWriter.WriteAttributeString("protocolId", "59629a41-285f-11db-a98b-0800200c9a66");
                                        xWriter.WriteAttributeString("ipaddress", dtmAddresValue);
                                        // Port and unit id are written as fixed values rather than
                                        // taken from the drive parameters.
                                        xWriter.WriteAttributeString("tcpport", "502");
                                        xWriter.WriteAttributeString("unitid", "248");
                                        Tools.Xml.Writing.CloseBuffer(xWriter);
                                        string buffer = sb.ToString();
                                        this.communicationServiceTools.ProtocolsManager.SetUserConnectionInfo(buffer);
                                        this.kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        UpdateAddressInfoToFdt(dtmAddresValue.ToString());
                                    }
                                }
                            }
                        }
                        break;
                    case "5ACF9421-8950-4D76-845D-0DBA019A4944": //ModbusTCPUMAS class
                        {
                            // UMAS takes its address from ADCO and follows the same unboxing, zero
                            // and 248 rules as the serial branch.
                            UInt16 dtmAddresValue = (UInt16)(ramConfig.GetParameter("ADCO").GetAttribute("Value").AsObject());
                            if (connectionInfoArray.Length > 0)
                            {
                                UInt16 comDeviceAddresValue = Convert.ToUInt16(connectionInfoArray[0]);
                                if (dtmAddresValue != 0 && comDeviceAddresValue!=248 && dtmAddresValue != comDeviceAddresValue)
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName,out dtmDeviceName);
                                    AddressMismatchInfo info = new AddressMismatchInfo() { ComAddress = comDeviceAddresValue.ToString(), DtmAddress = dtmAddresValue.ToString(), ComDeviceReference = comDeviceName, DtmDeviceReference = dtmDeviceName };
                                    string returnedDialogValue = "COM";
                                    object[] response = this.m_SystemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", new object[] { info });
                                    if (response != null && response.Length > 0 && response[0] is string)
                                    {
                                        returnedDialogValue = response[0] as string;
                                    }
                                    if ("DTM".Equals(returnedDialogValue))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        XmlWriter xWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xWriter, "MBAddress");
                                        xWriter.WriteAttributeString("protocolId", "5acf9421-8950-4d76-845d-0dba019a4944");
                                        xWriter.WriteAttributeString("address", dtmAddresValue.ToString());
                                        Tools.Xml.Writing.CloseBuffer(xWriter);
                                        string buffer = sb.ToString();
                                        this.communicationServiceTools.ProtocolsManager.SetUserConnectionInfo(buffer);
                                        this.kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        UpdateAddressInfoToFdt(dtmAddresValue.ToString());
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Both outputs start empty and are filled independently, so a missing attribute leaves
        /// only its own name empty in the mismatch dialog.
        /// </summary>
        private void GetDeviceName(out string comDeviceName,out string dtmDeviceName)
        {
            comDeviceName = string.Empty;
            dtmDeviceName=string.Empty;
            //DTM
            IAttribute dtmDeviceNameAttribute = this.m_SystemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Reference");
            if (dtmDeviceNameAttribute != null)
            {
                dtmDeviceName = dtmDeviceNameAttribute.AsString();
            } 
            //COM
            IAttribute comDeviceNameAttribute = this.m_SystemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#DtmScanInfo");
            if (comDeviceNameAttribute != null)
            {
                comDeviceName = comDeviceNameAttribute.AsString();
            }
        }

        #endregion

        #region External user interaction

        /// <summary>
        /// Default CFF user interaction
        /// </summary>
        private bool DefaultCFFTreatment()
        {
            // Returned value
            bool returnedValue = false;

            // Blocks on a modal dialog: mrOk allows the operation, mrFactorySettings attempts a
            // reset, and any other result refuses.
            CommonCheckOperationAllowedDlg.ModalResult userDialogResult =
                CommonCheckOperationAllowedDlg.ShowModal(this.m_SystemDevice);

            if (userDialogResult == CommonCheckOperationAllowedDlg.ModalResult.mrOk)
            {
                returnedValue = true;
            }
            else if (userDialogResult == CommonCheckOperationAllowedDlg.ModalResult.mrFactorySettings)
            {
                // The operation is allowed only if the FCS write succeeds; a failed write raises a
                // factory-reset warning and refuses.
                returnedValue = this.ResetFCSParameter();

                if (returnedValue == false)
                {
                    this.m_SystemDevice.Kernel.ServicesManager.NotifyError(ErrorLevel.Warning, ATV71SystemCommonServices.Properties.Resources.ERROR_RESET_TO_FACTORY_SETTINGS);
                }
            }

            return returnedValue;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Detects a default in drive
        /// </summary>
        private bool IsDriveInFault()
        {
            // Return value
            ushort currentValue = 0;
            bool returnedValue = false;

            // Read DF1 value
            if (this.ReadParameterValue(DF1_PARAMETER, ref currentValue) == true)
            {
                // Tests two bits of DF1, mask 64 for CFF and mask 4 for INF6. DF1 = 68 sets both
                // and yields true, while 16 sets neither and yields false.
                returnedValue = ((currentValue & FAULT_CFF_MASK) == FAULT_CFF_MASK) ||
                                ((currentValue & FAULT_INF6_MASK) == FAULT_INF6_MASK);
            }
            else
            {
                // DF1 unreadable: the last fault (LFT) decides
                returnedValue = true;
            }

            return returnedValue;
        }

        /// <summary>
        /// Reads the parameter LFT
        /// </summary>
        private bool ReadLFTParameter()
        {
            // Return value
            bool returnedValue = this.ReadParameterValue(LFT_PARAMETER, ref this.m_ValueLFT);

            // Writes straight into m_ValueLFT by reference, so DoExecute reads the field after
            // this call. On failure the field keeps the zero set at the start of DoExecute.
            return returnedValue;
        }

        /// <summary>
        /// Resets the parameter FCS
        /// </summary>
        private bool ResetFCSParameter()
        {
            // Writes FCS
            bool returnedValue = this.WriteParameterValue(FCS_PARAMETER,
                                                          FCS_FUNCTION,
                                                          FCS_FUNCTION_INDEX,
                                                          FCS_INIT_VALUE);

            // True only when the write reports success, which DefaultCFFTreatment turns into
            // allowing the operation.
            return returnedValue;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Reads the value of the specified parameter.
        /// </summary>
        /// <param name="modbusAddress">The modbus addredd of the parameter.</param>
        /// <param name="value">The read value.</param>
        /// <returns><c>True</c> if it succeeds, <c>False</c> otherwise.</returns>
        protected bool ReadParameterValue(ushort modbusAddress, ref ushort value)
        {
            bool returnedValue = false;

            try
            {
                // While the protocols manager reports a timeout, no request is sent and false is
                // returned.
                if (m_protocolsManager.IsInTimeout() == false)
                {
                    // READ_PARAMETER takes the connection id, the Modbus address, a length of one
                    // and TIME_OUT. A usable reply carries the value as a hexadecimal string at
                    // index 1.
                    object[] msgRec = m_protocolsManager.ExecuteCommunicationService(
                        "READ_PARAMETER",
                        new object[]{
								this.CommunicationServiceTools.ConnectionId,
								modbusAddress, // Address
								1, // Length
								TIME_OUT});

                    if (msgRec != null &&
                        msgRec.Length > 1 &&
                        msgRec[1] is string)
                    {
                        // Parsed as hexadecimal, so 0044 gives 68 and FFFF gives 65535. A larger
                        // value overflows, and that exception is caught below.
                        value =
                            ushort.Parse((string)msgRec[1], System.Globalization.NumberStyles.HexNumber);
                        returnedValue = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the request or the parse is reported as false, and value is
                // not assigned in that case.
                returnedValue = false;
            }

            return returnedValue;
        }

        /// <summary>
        /// Writes the value of the specified parameter.
        /// </summary>
        /// <param name="modbusAddress">The modbus address of the parameter.</param>
        /// <param name="function">The function.</param>
        /// <param name="functionIndex">The function index.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>True</c> if succeeds, <c>False</c> otherwise.</returns>
        protected bool WriteParameterValue(ushort modbusAddress, ushort function, ushort functionIndex, ushort value)
        {
            // Return value
            bool returnedValue = false;

            // The critical-operation lock must be obtained first; if it is refused, no write is
            // sent and false is returned.
            if (CommunicationServiceTools.LockDevice(LockStates.TL_LOCK_OPERATION_CRITICAL) == true)
            {
                try
                {
                    object[] sendServicesResponse;

                    // WRITE_FUNCTION carries the connection id, the lock id, the function and
                    // index, a length of one, the single value and TIME_OUT. Success requires
                    // element 0 of the reply to be the boolean true, so a null, empty or non-bool
                    // reply counts as failure.
                    sendServicesResponse = m_protocolsManager.ExecuteCommunicationService(
                                                             "WRITE_FUNCTION",
                                                             new object[] {
																this.CommunicationServiceTools.ConnectionId,
																this.CommunicationServiceTools.UntypedLockId,
																function,
																functionIndex,
																1, // Length
																new ushort[] { value },
																TIME_OUT });

                    // Test if write was Ok
                    returnedValue = (sendServicesResponse != null &&
                                        sendServicesResponse.Length > 0 &&
                                        sendServicesResponse[0] is bool &&
                                        ((bool)sendServicesResponse[0]) == true);
                }
                finally
                {
                    // Unlocked in finally so the device is released even when the request throws;
                    // the exception then continues up to DoExecute, whose finally disconnects.
                    this.CommunicationServiceTools.UnlockDevice();
                }
            }

            return returnedValue;
        }

        #endregion
    }

    /// <summary>
    /// Class for serialization of address mismatch component.
    /// </summary>
    public class AddressMismatchInfo
    {
        /// <summary>
        /// Gets the com address.
        /// </summary>
        /// <value>The address in com project.</value>
        public string ComAddress { get; internal set; }
        /// <summary>
        /// Gets the com device reference.
        /// </summary>
        /// <value>The name of the device in com project.</value>
        public string ComDeviceReference { get; internal set; }

        /// <summary>
        /// Gets the dtm address.
        /// </summary>
        /// <value>The address in the dtm instance.</value>
        public string DtmAddress { get; internal set; }
        /// <summary>
        /// Gets the dtm device reference.
        /// </summary>
        /// <value>The name of the drive in the dtm instance.</value>
        public string DtmDeviceReference { get; internal set; }
    }
}
