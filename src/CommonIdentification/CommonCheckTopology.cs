/*
 * Checks a connected drive against the configuration held by the owning system device and reports
 * a topology mismatch through the kernel's services manager. DoExecute connects through
 * CommunicationServiceTools and reads the firmware identification. It then either compares every
 * topologyTable entry (a register read by ReadParameter against a local attribute) or, when the
 * system device has no sub-devices, only checks that the remote VGP is in the supported list.
 * Loaded values live in the shared sAddressPath entries, so the load methods must run before
 * TestCompatibilityData and SetFirmwareCompatibilityModes read them. Derived classes supply the
 * register reader and identification, and must set CommunicationServiceTools before execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using GUIDeviceLibrary;
using GUILibraryInterfaces;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Parameters;
using RsxDtm.OB.DeviceServices;
using Tools;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Attributes;
using ATV71Dtm.Drive.DeviceServices.Common;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;

namespace ATV71SystemCommonServices.CommonIdentification
{
	/// <summary>
	/// This service checks that the topology of the connected drive matches the topology of the device.
	/// </summary>
	[DefaultService(true)]
	public abstract class CommonCheckTopology : SynchronousService

	{
        #region Constant
        private const string PATH_PARAMETER_MODEL = "MDL#DeviceParameters|CFG#RAM|";
        /// <summary>
        /// The domain id string format for model path.
        /// </summary>
        private const string MODEL_PATH = "{0}#DEV#Drive#DeviceModule.CD.ParameterModel";
        /// <summary>
        /// Model, configuration and attribute names that GetDeviceVFDAttribute chains together to
        /// reach a parameter's Value attribute in the RAM configuration.
        /// </summary>
        private const string DEVICE_MODEL_PATH = "DeviceParameters";
        private const string RAM_CONF_NAME = "RAM";
        private const string VALUE_ATT_NAME = "Value";

        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|";
        private const string PATH_CURRENT_OB1_IDENTIFICATION = "MDL#Topology|CFG#RsxOB1_Current|PRM#RsxOB1_Identification|";
        private const string PATH_CURRENT_OB2_IDENTIFICATION = "MDL#Topology|CFG#RsxOB2_Current|PRM#RsxOB2_Identification|";
        private const string PATH_CURRENT_EB_IDENTIFICATION = "MDL#Topology|CFG#RsxEB_Current|PRM#RsxEB_Identification|";
        /// <summary>
        /// Read by TestListOfVGPSupported, whose cast expects the attribute's object value to be a
        /// List&lt;string&gt; of decimal numbers.
        /// </summary>
        private const string SUPPORTED_VGP = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues";
        private const string SUPPORTED_SPN = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN|PPT#SupportedValues";
        /// <summary>
        /// Additional information format used in mismatch error message.
        /// </summary>
        private const string _ADDITIONAL_INFORMATION_FORMAT = " ({0})";

        /// <summary>
        ///Service Identifier
        /// </summary>
        private const string SERVICE_ID = "CheckPhysicalTopology";
        /// <summary>
        /// Set once in the constructor from the service owner; used for sub-device counting and for
        /// all local attribute lookups except VGP and VFD.
        /// </summary>
        private readonly SystemDeviceBrick systemDevice;
        #endregion Constant
        /// <summary>
        /// Cache filled lazily by GetDeviceVFDAttribute; while the lookup returns null it stays
        /// null and the lookup is retried on the next call.
        /// </summary>
        private ParametersManagerBrick provider;
        /// <summary>
        /// Formatted with the kernel's DomainId to locate the extra-data parameter model that holds
        /// the communication mode attributes.
        /// </summary>
        private const string EXTRADATAPM = "{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        /// <summary>
        /// These three attribute paths are written by SetFirmwareCompatibilityModes once the
        /// topology comparison has passed.
        /// </summary>
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedCom|ATB#value";
        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#DowngradedMode|ATB#value";
        private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#CompatibilityMode|ATB#value";
        /// <summary>
        /// Mode strings written to the DowngradedMode attribute.
        /// </summary>
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";
        /// <summary>
        /// Strings written to the CompatibilityMode attribute; SetFirmwareCompatibilityModes uses
        /// _DRIVE_SUP_MODE for both attributes in its drive-sup case.
        /// </summary>
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE_FUSION = "DEVICE_INCONSISTENT_FUSION";

		#region Contructor

		/// <summary>
		/// The SERVICE_ID parameter hides the constant of the same name, so the base receives the
		/// caller's id. The owner must be a SystemDeviceBrick, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public CommonCheckTopology(string SERVICE_ID, IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = (SystemDeviceBrick)serviceOwner;
        }

		#endregion Contructor

        #region Property
        /// <summary>
        /// Must be assigned by the derived class before DoExecute runs; both the try block and the
        /// finally block dereference it.
        /// </summary>
        protected ServiceTools CommunicationServiceTools { get; set; }
        #endregion
        #region Methods

        /// <summary>
        /// Returns a two-element array: [0] is true when no mismatch or error was found, [1] is
        /// true only when the sub-device comparison path ran to its end. Any exception inside the
        /// try reports DEFAULT_CONNEXION and sets ok false. The finally block disconnects only if
        /// the link is still up.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool ok = true;
            bool connecte = false;
            try
            {

                CommunicationServiceTools.Connect();
                if(CommunicationServiceTools.IsConnected)
                {
                    //read firmware version from device
                    string[] modelRef = ZallanexIdentification();
                    // firmwareVersion is updated only for a three-item identification, for example
                    // {ref, protocol, "0507"}; otherwise the value from an earlier execution is
                    // kept.
                    if (modelRef != null && modelRef.Length == 3)
                    {
                        firmwareVersion = modelRef[2];
                    }

                    // With sub-devices present, the full table is compared; without them, only the
                    // VGP support check and the SPN check below apply.
                    if (systemDevice.SubDevices.Count != 0)
                    {
                        KeyValuePair<TopologyEnum, bool> result = CompareDriveToDeviceTopo();
                        if (!result.Value)
                        {
                            var additionalInformation = string.Empty;
                            // atvImcTypeMatch is set by TestCompatibilityData, so the message
                            // names the ATV IMC type instead of the failing key only when that
                            // check failed.
                            if (!atvImcTypeMatch)
                            {
                                additionalInformation = new StringBuilder(Properties.Resources.TOPO_MISMATCH).AppendFormat(_ADDITIONAL_INFORMATION_FORMAT, "ATV IMC Type").ToString();
                            }
                            else
                            {
                                // The enum name of the failing key, for example "O1CT", is
                                // appended as " (O1CT)" after the mismatch text.
                                additionalInformation = new StringBuilder(Properties.Resources.TOPO_MISMATCH).AppendFormat(_ADDITIONAL_INFORMATION_FORMAT, result.Key.ToString()).ToString();
                            }

                            kernel.ServicesManager.NotifyError(ErrorLevel.Error, additionalInformation);
                            ok = false;
                        }
                        connecte = true;
                    }
                    else
                    {
                        // ok is still true here, so this is simply the VGP support result.
                        ok = ok && TestListOfVGPSupported();

                        // For firmware "0507", a successful SPN read makes ok depend only on the
                        // remote SPN being 0, replacing the VGP outcome above.
                        if ("0507".Equals(firmwareVersion) && LoadParameterFromRemoteDrive(TopologyEnum.SPN))
                        {
                            ok = topologyTable[TopologyEnum.SPN].remoteDriveValue == 0;
                        }
                        if (!ok)
                        {
                            kernel.ServicesManager.NotifyError(ErrorLevel.Error, Properties.Resources.TOPO_MISMATCH);
                        }
                        connecte = false;

                    }
                }
                else
                {
                    ok = false;
                }
            }
            catch (System.Exception )
            {
                ok = false;
                kernel.ServicesManager.NotifyError(ErrorLevel.Error, Properties.Resources.DEFAULT_CONNEXION);

            }
            finally
            {
                if (CommunicationServiceTools.IsConnected)
				    CommunicationServiceTools.Disconnect();
            }
           return new object[] { ok, connecte };
         }
        /// <summary>
        /// Loads the remote and local value of each table entry in order and stops at the first
        /// load that fails. Mode attributes are written only after a passing comparison.
        /// </summary>
        private KeyValuePair<TopologyEnum, bool> CompareDriveToDeviceTopo()
        {
            KeyValuePair<TopologyEnum, bool> result;
            bool allReadOK = true;
            foreach (KeyValuePair<TopologyEnum, sAddressPath> item in topologyTable)
            {
                allReadOK = LoadParameterFromRemoteDrive(item.Key);
                allReadOK = allReadOK && LoadParameterFromLocalDevice(item.Key);
                if (!allReadOK)
                {
                    break;
                }
            }

            if (allReadOK)
            {
                result = TestCompatibilityData();
                if (result.Value)
                {
                    SetFirmwareCompatibilityModes();
                }
            }
            else
            {
                // If any load failed, the result is (NCV, true), so DoExecute reports no mismatch
                // and sets no modes.
                result = new KeyValuePair<TopologyEnum, bool>(TopologyEnum.NCV, true);
            }
            return result;
        }

        /// <summary>
        /// Runs only with a kernel. It first writes DowngradedCom false, mode NONE and
        /// compatibility NUTRAL, then DowngradedCom true, and then picks a mode from the local
        /// (device) and remote (drive) VGP and VFD values. Equal VGP values leave NONE/NUTRAL.
        /// Example: local VGP 5, remote VGP 4 gives DRIVE_LESS, and a local VFD of 6 (&gt; 4) turns
        /// compatibility into DEVICE_INCONSISTENT. Local VGP 4, remote VGP 5, remote VFD 3 gives
        /// DRIVE_SUP for both.
        /// </summary>
        private void SetFirmwareCompatibilityModes()
        {
            if(kernel != null)
            {
                IAttribute com;
                IAttribute mode;
                IAttribute compatMode;
                // This local variable hides the provider field, so the cached device model
                // provider is not touched here.
                var provider = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(EXTRADATAPM, kernel.DomainId));

                com = (IAttribute)provider.GetElement(DOWNGRADEDCOMPATH);
                com.ChangeFrom(this, false);
                mode = (IAttribute)provider.GetElement(DOWNGRADEDMODEPATH);
                mode.ChangeFromString(this, _NONE_MODE);
                compatMode = (IAttribute)provider.GetElement(COMPATIBILITYMODEPATH);
                compatMode.ChangeFromString(this, _NUTRAL_CMPT_MODE);
                com.ChangeFrom(this, true);
                if (topologyTable[TopologyEnum.VGP].localDeviceValue > topologyTable[TopologyEnum.VGP].remoteDriveValue)//VGPD > VGP => Drive less
                {
                    mode.ChangeFromString(this, _DRIVE_LESS_MODE);
                    compatMode.ChangeFromString(this, _DRIVE_LESS_CMPT_MODE);
                    if (topologyTable[TopologyEnum.VFD].localDeviceValue > topologyTable[TopologyEnum.VGP].remoteDriveValue)//VFDD > VGP => inconsistent with drive post
                        compatMode.ChangeFromString(this, _DEVICE_INCONST_CMPT_MODE);
                }
                else if (topologyTable[TopologyEnum.VGP].localDeviceValue < topologyTable[TopologyEnum.VFD].remoteDriveValue)//VGPD < VFDP => Download Only post
                {
                    mode.ChangeFromString(this, _DOWNLOAD_ONLY_MODE);
                    if (topologyTable[TopologyEnum.VGP].remoteDriveValue > topologyTable[TopologyEnum.VGP].localDeviceValue)// VGP > VGPD => inconsistent with device post
                        compatMode.ChangeFromString(this, _DRIVE_INCONST_CMPT_MODE);

                }
                else if (topologyTable[TopologyEnum.VGP].localDeviceValue < topologyTable[TopologyEnum.VGP].remoteDriveValue &&
                        topologyTable[TopologyEnum.VGP].localDeviceValue >= topologyTable[TopologyEnum.VFD].remoteDriveValue)//VGPD < VGP et VGPD => VFDP => Drive supp
                {
                    mode.ChangeFromString(this, _DRIVE_SUP_MODE);
                    compatMode.ChangeFromString(this, _DRIVE_SUP_MODE);
                }
            }
            
        }

        /// <summary>
        /// Walks topologyTable in its declaration order and returns the first failing key with
        /// false, or (NCV, true) when nothing fails. VGP and VFD match no branch and pass unchecked
        /// here. atvImcTypeMatch is reset first so a previous run's result cannot leak into the
        /// message.
        /// </summary>
        private KeyValuePair<TopologyEnum, bool> TestCompatibilityData()
        {
            KeyValuePair<TopologyEnum, bool> result = new KeyValuePair<TopologyEnum, bool>(TopologyEnum.NCV, true);
            atvImcTypeMatch = true;
            foreach (KeyValuePair<TopologyEnum, sAddressPath> item in topologyTable)
            {
                if (item.Key == TopologyEnum.O1CT || item.Key == TopologyEnum.O2CT)
                {
                    // The six option card identification registers are each read as one UTF-16
                    // character. "FIP301" passes only with a local value of 1010, and "FIP311"
                    // only with a local value of 10.
                    if (item.Value.remoteDriveValue == 10) //OPTIO CARD 301 or 311
                    {
                        var buffer = new StringBuilder();
                        foreach (KeyValuePair<OptionCardIdentificationEnum, sAddressPath> item_2 in OptionCardIdentificationTable)
                        {
                            var val = (ushort)ReadParameter(item_2.Value.address);
                            buffer = buffer.Append((char)val);
                        }
                        if (buffer.ToString().Equals("FIP301") && item.Value.localDeviceValue == 1010) //OPTIO CARD 301
                        {
                            continue;
                        }
                        else if (buffer.ToString().Equals("FIP311") && item.Value.localDeviceValue == 10) //OPTIO CARD 311
                        {
                            continue;
                        }
                        else
                        {
                            result = new KeyValuePair<TopologyEnum, bool>(item.Key, false);
                            break;
                        }
                    }
                    else if (item.Value.remoteDriveValue == 72)
                    {
                        var buffer = new StringBuilder();
                        foreach (KeyValuePair<OptionCardIdentificationEnum, sAddressPath> item_2 in OptionCardIdentificationTable)
                        {
                            var val = (ushort)ReadParameter(item_2.Value.address);
                            buffer = buffer.Append((char)val);
                        }
                        if (ComareAtvImcType())
                        {
                            continue;
                        }
                        else
                        {
                            atvImcTypeMatch = false;
                            result = new KeyValuePair<TopologyEnum, bool>(item.Key, false);
                            break;
                        }
                    }
                    else if (item.Value.localDeviceValue == item.Value.remoteDriveValue)
                    {
                        continue;
                    }
                    else
                    {
                        result = new KeyValuePair<TopologyEnum, bool>(item.Key, false);
                        break;
                    }
                }
                else if (item.Key == TopologyEnum.C1CT && !string.Equals(this.firmwareVersion, "0507"))
                {
                    break;
                }
                else if (item.Key != TopologyEnum.VGP && item.Key != TopologyEnum.VFD)
                {
                    if (item.Value.localDeviceValue == item.Value.remoteDriveValue)
                    {
                        continue;
                    }
                    else
                    {
                        // A C1CT mismatch is tolerated when local and remote SPN agree; breaking
                        // keeps the earlier passing result.
                        if (item.Key == TopologyEnum.C1CT && topologyTable[TopologyEnum.SPN].localDeviceValue == topologyTable[TopologyEnum.SPN].remoteDriveValue)
                        {
                            break;
                        }

                        result = new KeyValuePair<TopologyEnum, bool>(item.Key, false);
                        break;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns false when neither ATV IMC type attribute exists. Otherwise it connects an
        /// OBServiceTools instance, reads one word at 0xF2FE, fills an empty type with "S" where
        /// the drive card type reads "72", and matches when either attribute equals the word as a
        /// character. The connection is always closed, and exceptions are rethrown to the caller.
        /// </summary>
        private bool ComareAtvImcType()
        {
            bool isMatch = false;
            IAttribute OB1ATVIMC = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE");
            IAttribute OB2ATVIMC = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|CFG#RsxOB2_Current|PRM#RsxOB2_Identification|ATB#RsxOB2_ATVIMC_TYPE");

            IAttribute driveOB1 = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT");
            IAttribute driveOB2 = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O2CT");

            ushort[] buffer = null;

            RsxDtm.OB.DeviceServices.OBServiceTools oBServiceTools = new RsxDtm.OB.DeviceServices.OBServiceTools((IDeviceBrick)base.Owner);
            try
            {
                //check if OB1 or OB2 is present ?
                if (OB1ATVIMC != null || OB2ATVIMC != null)
                {
                    oBServiceTools.ConnectForATVIMC();
                    buffer  = oBServiceTools.ReadMultipleParameters(0xF2FE, 1);
                    //if OBx present affect default type 'S'
                    if(driveOB1 != null && OB1ATVIMC != null && driveOB1.AsString().CompareTo("72") == 0 && string.IsNullOrEmpty(OB1ATVIMC.AsString()))
                    {
                        OB1ATVIMC.ChangeFromString(this, "S");
                    }
                    if (driveOB2 != null && OB2ATVIMC != null && driveOB2.AsString().CompareTo("72") == 0 && string.IsNullOrEmpty(OB2ATVIMC.AsString()))
                    {
                        OB2ATVIMC.ChangeFromString(this, "S");
                    }
                    if (buffer != null)
                    {
                        // char.ConvertFromUtf32 throws for a word in the surrogate range, and that
                        // exception propagates out through the rethrow.
                        if ((OB1ATVIMC != null && OB1ATVIMC.AsString().CompareTo(char.ConvertFromUtf32(buffer[0])) == 0) || (OB2ATVIMC != null && OB2ATVIMC.AsString().CompareTo(char.ConvertFromUtf32(buffer[0])) == 0))
                        {
                            isMatch = true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                
                throw;
            }
            finally
            {
                oBServiceTools.Disconnect();
            }
            return isMatch;
        }

        /// <summary>
        /// Parses the supported list into UInt16 values and skips entries that do not parse. For
        /// example, {"3","x","70000"} gives {3}, because 70000 overflows. Returns true only if the
        /// remote VGP loads and equals one of them; an empty list gives false.
        /// </summary>
        private bool TestListOfVGPSupported()
        {
            bool result = false;
            IAttribute att = systemDevice.ParametersManager.GetAttribute(SUPPORTED_VGP);
            List<string> list = (List<string>)att.AsObject();
            List<UInt16> listInt16 = new List<ushort>();
            UInt16 value;

            foreach (string itm in list)
            {
                value = 0;
                if (UInt16.TryParse(itm, out value))
                {
                    listInt16.Add(value);
                }
            }

            if (LoadParameterFromRemoteDrive(TopologyEnum.VGP))
            {
                foreach (UInt16 itm in listInt16)
                {
                    if (topologyTable[TopologyEnum.VGP].remoteDriveValue == itm)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false if the key is missing or ReadParameter returns null. The entry is a class
        /// instance, so the stored value updates the shared table. A non-null result must be a
        /// boxed UInt16, or the unboxing throws InvalidCastException.
        /// </summary>
        private bool LoadParameterFromRemoteDrive(TopologyEnum IdParam)
        {
            bool result = false;
            sAddressPath sAddressPath_temp;
            if (topologyTable.TryGetValue(IdParam, out sAddressPath_temp))
            {
                object objTemp = ReadParameter(sAddressPath_temp.address);

                if (objTemp != null)
                {
                    sAddressPath_temp.remoteDriveValue = (UInt16)objTemp;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true whenever the key exists, even when no attribute is found; a missing or
        /// empty value is stored as 0. VGP and VFD come from the device RAM model by enum name, and
        /// the rest come from the entry's path. A value that is not a UInt16 number makes
        /// UInt16.Parse throw.
        /// </summary>
        private bool LoadParameterFromLocalDevice(TopologyEnum IdParam)
        {
            bool result = false;
            sAddressPath sAddressPath_temp;
            if (topologyTable.TryGetValue(IdParam, out sAddressPath_temp))
            {
                IAttribute AttTemp = null;
                if(IdParam == TopologyEnum.VFD || IdParam == TopologyEnum.VGP)
                {
                    AttTemp = GetDeviceVFDAttribute(IdParam);
                }
                else
                {
                    AttTemp = systemDevice.ParametersManager.GetAttribute(topologyTable[IdParam].path);
                }
                string temp = null;
                if (AttTemp != null)
                {
                    temp = AttTemp.AsString();
                }
                if (temp != null && temp.Length > 0)
                {
                    sAddressPath_temp.localDeviceValue = UInt16.Parse(temp);
                }
                else
                {
                    sAddressPath_temp.localDeviceValue = 0;
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Resolves model DeviceParameters, configuration RAM and the parameter named by the enum
        /// (for example "VGP"), then its Value attribute. A null at any step returns null.
        /// </summary>
        private IAttribute GetDeviceVFDAttribute(TopologyEnum IdParam)
        {
            IAttribute attTemp = null;
            if (this.provider == null)
                provider = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format(MODEL_PATH, kernel.DomainId));
            if (provider != null)
            {
                IModel model_DD = provider.GetModel(DEVICE_MODEL_PATH);
                IConfiguration RAM_deviceModel = null;
                if (model_DD != null)
                    RAM_deviceModel = provider.GetModel(DEVICE_MODEL_PATH).GetConfiguration(RAM_CONF_NAME);
                if (RAM_deviceModel != null)
                {
                    IParameter param = RAM_deviceModel.GetParameter(IdParam.ToString());
                    if (param != null)
                    {
                        attTemp = param.GetAttribute(VALUE_ATT_NAME);
                    }
                }
            }
            return attTemp;
        }
        /// <summary>
        /// Shared mutable record: address is the register read remotely, path is the local
        /// attribute, and the two values hold the latest loads, which persist across executions.
        /// </summary>
        private class sAddressPath
        {
            public UInt16 address;
            public string path;
            public UInt16 remoteDriveValue;
            public UInt16 localDeviceValue;
        }

        /// <summary>
        /// Entry order matters: TestCompatibilityData evaluates keys in this order and relies on
        /// C1CT being last. The VGP and VFD paths are not read by LoadParameterFromLocalDevice.
        /// </summary>
        private Dictionary<TopologyEnum, sAddressPath> topologyTable = new Dictionary<TopologyEnum, sAddressPath>()
        {
            {TopologyEnum.NCV ,new sAddressPath(){
                address = 3011,
                path = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_NCV"}},  
            {TopologyEnum.VCAL ,new sAddressPath(){
                address = 3012,
                path = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_VCAL"}}, 
            {TopologyEnum.SPN ,new sAddressPath(){
                address = 3301,
                path = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_SPN"}},
            {TopologyEnum.VGP,new sAddressPath(){
                address = 3050,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#VGP|ATB#Value"}},
            {TopologyEnum.VFD,new sAddressPath(){
                address = 3051,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#VFD|ATB#Value"}},
            {TopologyEnum.O1CT ,new sAddressPath(){
                address = 3601,
                path = "MDL#Topology|CFG#RsxOB1_Current|PRM#RsxOB1_Identification|ATB#RsxOB1_CardType"}}, 
            {TopologyEnum.O2CT ,new sAddressPath(){
                address = 3641,
                path = "MDL#Topology|CFG#RsxOB2_Current|PRM#RsxOB2_Identification|ATB#RsxOB2_CardType"}},
            {TopologyEnum.EBHT ,new sAddressPath(){
                address = 3561,
                path = "MDL#Topology|CFG#RsxEB_Current|PRM#RsxEB_Identification|ATB#RsxEB_HardwareType"}}, 
            {TopologyEnum.C1CT ,new sAddressPath(){
                address = 3401,
                path = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_C1CT"}},

        };
        /// <summary>
        /// Names are used as text: in the mismatch message and as the parameter name in
        /// GetDeviceVFDAttribute, so renaming VGP or VFD changes that lookup.
        /// </summary>
        protected enum TopologyEnum
        {
            NCV = 0,
            VCAL = 1,
            SPN = 2,
            VGP = 3,
            VFD = 4,
            O1CT = 5,
            O2CT = 6,
            EBHT = 7,
            C1CT = 8
        }

        protected enum OptionCardIdentificationEnum
        {
            O1I1 = 0,
            O1I2 = 1,
            O1I3 = 2,
            O1I4 = 3,
            O1I5 = 4,
            O1I6 = 5
        }

        /// <summary>
        /// Read in declaration order, so the resulting characters form the string compared against
        /// "FIP301" and "FIP311".
        /// </summary>
        private Dictionary<OptionCardIdentificationEnum, sAddressPath> OptionCardIdentificationTable = new Dictionary<OptionCardIdentificationEnum, sAddressPath>()
        {
            {OptionCardIdentificationEnum.O1I1 ,new sAddressPath(){
                address = 3626,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I1|ATB#Value"}}, 
            {OptionCardIdentificationEnum.O1I2 ,new sAddressPath(){
                address = 3627,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I2|ATB#Value"}}, 
            {OptionCardIdentificationEnum.O1I3 ,new sAddressPath(){
                address = 3628,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I3|ATB#Value"}}, 
            {OptionCardIdentificationEnum.O1I4 ,new sAddressPath(){
                address = 3629,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I4|ATB#Value"}},
            {OptionCardIdentificationEnum.O1I5 ,new sAddressPath(){
                address = 3630,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I5|ATB#Value"}}, 
            {OptionCardIdentificationEnum.O1I6 ,new sAddressPath(){
                address = 3631,
                path = "MDL#DeviceParameters|CFG#RAM|PRM#O1I6|ATB#Value"}}, 

        };
		#endregion Methods

        /// <summary>
        /// Reads the identification (model reference, communication protocol) of the drive.
        /// </summary>
        /// <returns>
        /// Table  with three firmware items:
        /// - 1st item: model reference,
        /// - 2nd item: communication protocol,
        /// - 3rd item: firmware version.
        /// </returns>
        protected abstract string[] ZallanexIdentification();

        /// <summary>
        /// Implemented by derived classes. Callers treat null as a failed read and unbox any other
        /// result directly as UInt16.
        /// </summary>
        protected abstract object ReadParameter(UInt16 address);
        /// <summary>
        /// Compared against "0507" in DoExecute and TestCompatibilityData; starts empty, so neither
        /// firmware-specific branch applies before an identification succeeds.
        /// </summary>
        private string firmwareVersion = string.Empty;
        /// <summary>
        /// Cleared only in the remote value 72 branch of TestCompatibilityData; DoExecute reads it
        /// to pick the mismatch text.
        /// </summary>
        private bool atvImcTypeMatch = true;
    }

}
