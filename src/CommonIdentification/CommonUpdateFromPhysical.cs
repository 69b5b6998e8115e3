using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using log4net;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using RsxDtm.OB.DeviceServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Architecture = ParametersManager.Architecture;
using Model = ParametersManager.Valorizations.Model;
using ATV71SystemCommonServices.CommonIdentification;
namespace ATV71SystemCommonServices.CommonIdentification
{
    [DefaultServiceAttribute(true)]
    public abstract class CommonUpdateFromPhysical : UpdateTopologyFromPhysical
    {
        /// <summary>
        /// Every parameter in path contained as attribute of Drive_Identification Parameter section, aready decribed by the anchor variable path
        /// </summary>
        string pathOfDriveIdentification;
        /// <summary>
        /// Current Topology ParameterManager Module.
        /// </summary>
        protected readonly Model.IModel topologyModel;
        private ServiceTools communicationServiceTools;
        Architecture.ParametersManagerBrick envPM;
        public log4net.ILog CommunicationDebugLogger
        {
            get { return communicationDebugLogger; }
        }
        private readonly ILog communicationDebugLogger = LogManager.GetLogger("Dtm.Drive.Communication");
        public CommonUpdateFromPhysical(string SERVICE_ID,IDeviceBrick serviceOwner) :
            base(SERVICE_ID, serviceOwner)
        {
            // If ParametersManager is null, topologyModel stays null and GetUMASIdentification
            // cannot store the uploaded file.
            if (systemDevice.ParametersManager != null)
            {
                topologyModel = systemDevice.ParametersManager.GetModel(TOPOLOGY_MODEL);
            }
        }
        #region file to be downloaded from UMAS

        private const string TOPOLOGY_MODEL = "Topology";
        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#Drive_Current|PRM#Drive_Identification|";
        private const string PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|";
        // Attributes path
        private const string ATTRIBUTE_DRIVE_VERSION = "ATB#Drive_Version";
        private const string ATTRIBUTE_DRIVE_CONTROLBOARD_SERIAL_NUMBER = "ATB#Drive_Internal Card 1 Info.SerialNumber";
        private const string ATTRIBUTE_DRIVE_REFERENCE = "ATB#Drive_Reference";
        private const string ATTRIBUTE_DRIVE_DISPLAYED_REFERENCE = "ATB#Drive_DisplayedReference";
        private const string ATTRIBUTE_DRIVE_VENDOR_NAME = "ATB#Drive_Vendor Name";
        private const byte IDENTIFICATION_ID1 = 0x10;
        private const byte IDENTIFICATION_ID2 = 0x00;
        private const byte IDENTIFICATION_ID3 = 0x00;
        private const byte IDENTIFICATION_ID4 = 0x00;
        static readonly string _IDENTIFICATION_FILENAME_BASE = IDENTIFICATION_ID1 + "." + IDENTIFICATION_ID2 + "." + IDENTIFICATION_ID3 + "." + IDENTIFICATION_ID4;
        static readonly string _IDENTIFICATION_FILENAME_TEMP = _IDENTIFICATION_FILENAME_BASE + " Temp";
        static readonly string _IDENTIFICATION_FILENAME_CURRENT = _IDENTIFICATION_FILENAME_BASE + " Current";
        private string UMASIdenficationFilename;

        #endregion file to be downloaded from UMAS


        #region Common Modbus reads
        /// <summary>
        ///Read parameters are used to form Drive Serial numbers at 3404,3405 and 3406 address
        /// </summary>
        private readonly UInt16[] PARAMETER_ADDRESS_S1Nx = new UInt16[] { 1703, 1704, 1705, 1706 };
        #endregion Common Modbus reads

        /// <summary>
        /// method ZallanexIdentification protocol specific identification routine
        /// </summary>
        /// <returns>
        ///	index = 0x00 : Version cata ;
        /// index = 0x01 : Displayed drive Reference ;
        /// index = 0x02 : Product Mask (MS byte & LS byte are inverted in fact, e.g. V1.1 - 3=11)
        /// </returns>
        protected abstract string[] ZallanexIdentification();
        #region Product Specific Serial Number address computation

        /// <summary>
        /// Reads the drive parameter at the given address using the protocol specific read routine.
        /// </summary>
        protected abstract string ReadParameter(UInt16 address);
        #endregion Product Specific Serial Number address computation

        /// <summary>
        /// This method is called during updating the topology data. It reads the identification of the connected device
        /// and stores it in the topology data.
        /// </summary>
        /// <returns> True if the Update of Topology Data did take place correctly. </returns>
        public override bool UpdateTopologyData(object[] updateTopoArguments)
        {
            bool result = false;
            communicationServiceTools.Connect();
            if (communicationServiceTools.IsConnected)
            {
                try
                {
                    // A topology mismatch routes everything to the Drive_Temp configuration. The
                    // path and file name set here must be assigned before any
                    // UpdateInformationToProject call, because that method prefixes every
                    // attribute with pathOfDriveIdentification.
                    bool isTmpIdentification = !IsTopologyMatch;
                    if (isTmpIdentification)
                    {
                        this.pathOfDriveIdentification = PATH_TEMP_DRIVE_IDENTIFICATION;
                        this.UMASIdenficationFilename = _IDENTIFICATION_FILENAME_TEMP;
                    }
                    else
                    {
                        this.pathOfDriveIdentification = PATH_CURRENT_DRIVE_IDENTIFICATION;
                        this.UMASIdenficationFilename = _IDENTIFICATION_FILENAME_CURRENT;
                    }
                    result = true;
                    // The && chain short-circuits. If the UMAS upload or its storage fails, device
                    // information is not read at all. SetAtvImcType still runs in either case.
                    result = result && GetUMASIdentification(isTmpIdentification);
                    Trace.WriteLine("Identification GetUMASIdentification." + result);
                    result = result && GetDeviceInformation(isTmpIdentification);
                    Trace.WriteLine("Identification GetDeviceInformation." + result);
                    SetAtvImcType();
                }
                finally
                {
                    // Connect can leave the link down, in which case this block is skipped
                    // entirely. The check here avoids disconnecting a link that a callee already
                    // closed.
                    if (communicationServiceTools.IsConnected)
                    {
                        communicationServiceTools.Disconnect();
                    }
                }
            }
            Trace.WriteLine("Identification ended." + result);
            return result;
        }

        private void SetAtvImcType()
        {
            IAttribute o1ConfigType = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT");
            IAttribute o2ConfigType = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O2CT");
            ushort[] atvImcType = null;
            RsxDtm.OB.DeviceServices.OBServiceTools OBServiceTools = new RsxDtm.OB.DeviceServices.OBServiceTools(base.Owner);
            try
            {
                // The extra register read is done only when an option slot reports config type
                // "72". When both slots match, only OB1 is updated.
                if ((o1ConfigType != null && (o1ConfigType.AsString().CompareTo("72") == 0)) || (o2ConfigType != null && o2ConfigType.AsString().CompareTo("72") == 0))
                {
                    OBServiceTools.ConnectForATVIMC();
                    //read server type
                    atvImcType = OBServiceTools.ReadMultipleParameters(62206, 1);//ATVIMCTYPE
                    if (o1ConfigType != null && o1ConfigType.AsString().CompareTo("72") == 0)
                    {
                        UpdateOBInformationToProject("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_ATVIMC_TYPE", char.ConvertFromUtf32(atvImcType[0]));
                    }
                    else
                    {
                        UpdateOBInformationToProject("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_ATVIMC_TYPE", char.ConvertFromUtf32(atvImcType[0]));
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This runs even when ConnectForATVIMC was never called, so Disconnect must
                // tolerate an unopened connection.
                OBServiceTools.Disconnect();
            }

        }

        protected ServiceTools CommunicationServiceTools { get => communicationServiceTools; set => communicationServiceTools = value; }

        /// <summary>
        /// Get the information and update them in dataserver
        /// </summary>
        /// <param name="refreshTopologyData">Identify that whether the topology data need to be refreshed or not</param>
        /// <returns></returns>
        private bool GetUMASIdentification(bool refreshTopologyData)
        {
            bool result;
            byte[] identificationFileContent = null;
            bool isContentUpdated = false;
            CommonIdentificationServiceTools commonIndentificationServiceTools = new CommonIdentificationServiceTools(systemDevice, CommunicationServiceTools);
            // The device is unlocked only if the lock succeeded. Unlock happens before the result
            // is checked, so a failed capability query or upload still releases the device.
            result = commonIndentificationServiceTools.LockDevice();
            Trace.WriteLine("Content of file  LockDevice " + result);

            if (result)
            {
                result = commonIndentificationServiceTools.RetrieveUmasCapabilities();
                Trace.WriteLine("Content of file  RetrieveUmasCapabilities " + result);
                if (result)
                {

                    result = commonIndentificationServiceTools.UploadUmasFile(IDENTIFICATION_ID1, IDENTIFICATION_ID2, IDENTIFICATION_ID3, IDENTIFICATION_ID4, out identificationFileContent);
                }
                commonIndentificationServiceTools.UnlockDevice();
                Trace.WriteLine("Content of file  UploadUmasFile " + result);
                if (result)
                {
                    //update to topology data server only when upload succeed.
                    isContentUpdated = topologyModel.SetFileContent(UMASIdenficationFilename, "V1", identificationFileContent);
                    if (isContentUpdated)
                    {
                        Trace.WriteLine("Content of file " + UMASIdenficationFilename + "/V1 accepted.");
                    }
                    else
                    {
                        Trace.WriteLine("Content of file " + UMASIdenficationFilename + " not accepted.");

                    }
                }
            }
            return isContentUpdated;
        }
        /// <summary>
        /// Get the information and update them in dataserver
        /// </summary>
        /// <param name="refreshTopologyData">Identify that whether the topology data need to be refreshed or not</param>
        /// <returns></returns>
        private bool GetDeviceInformation(bool refreshTopologyData)
        {
            bool result = false;
            string[] AlDataTable = ZallanexIdentification();

            // The length must equal the shared table length. Index 0 is ignored here, index 1 is
            // the displayed reference and index 2 is the four-character product version.
            if ((AlDataTable != null) && (AlDataTable.Length == CommonIdentificationServiceTools._ZallanexIdentificationReturnTableLength))//array returned from CommonIdentificationServiceTools.ZallanexIdentification
            {
                string displayDriveReference = AlDataTable[1];
                string productVersion = AlDataTable[2];
                // "0309" is handled as "0401" from here on, which affects both the catalog suffix
                // and the reference path chosen below.
                if (!string.IsNullOrEmpty(productVersion) && "0309".Equals(productVersion))
                {
                    productVersion = "0401";
                }
                this.UpdateInformationToProject(ATTRIBUTE_DRIVE_DISPLAYED_REFERENCE, displayDriveReference);
                StringBuilder sb = new StringBuilder();
                for (UInt16 i = 0; i < PARAMETER_ADDRESS_S1Nx.Length; i++)
                {
                    string deviceData = ReadParameter(PARAMETER_ADDRESS_S1Nx[i]);
                    Trace.WriteLine("GHD::ReadParameter(" + PARAMETER_ADDRESS_S1Nx[i] + ") =" + deviceData);
                    // Each of the four reads contributes its first four characters. A null or
                    // short value stops the loop, so a complete 16-character buffer requires all
                    // four reads to succeed.
                    if (deviceData != null && deviceData.Length >= 4)
                        sb.Append(deviceData.Substring(0, 4));
                    else
                        break;
                }
                // Form the serial number of device
                string serialNumber;
                if (sb.Length >= 16)
                {
                    // Only characters 7 to 15 are used. For example, a buffer of
                    // "ABCDEFGHIJKLMNOP" gives "XX XH IJ KLM NOP". With fewer than 16 characters
                    // the serial number attribute is left unchanged.
                    serialNumber = string.Format(System.Globalization.CultureInfo.InvariantCulture, "XX X{0} {1}{2} {3}{4}{5} {6}{7}{8}",
                        sb[7], sb[8], sb[9], sb[10], sb[11], sb[12], sb[13], sb[14], sb[15]);
                    Trace.WriteLine("GHD::serialNumber=" + serialNumber);
                    this.UpdateInformationToProject(ATTRIBUTE_DRIVE_CONTROLBOARD_SERIAL_NUMBER, serialNumber);
                }

                GetDeviceNameRelatedParameterValues();
                if (refreshTopologyData)
                {
                    // A leading '0' in each two-digit half is dropped. For example, "0401" becomes
                    // "V4.1IEXX" and "1203" becomes "V12.3IEXX". This assumes productVersion has
                    // at least four characters.
                    StringBuilder Version = new StringBuilder("V");
                    if ('0' != productVersion[0])
                    {
                        Version.Append(productVersion[0]);
                    }
                    Version.Append(productVersion[1])
                           .Append(".");

                    if ('0' != productVersion[2])
                    {
                        Version.Append(productVersion[2]);
                    }
                    Version.Append(productVersion[3]).Append("IEXX");
                    //replace with Supported values, set default string to unmatched
                    String parameterVersion = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version|PPT#SupportedValues";

                    IAttribute supportedValues = systemDevice.ParametersManager.GetAttribute(parameterVersion);
                    List<String> listSupportedValues = (List<String>)supportedValues.AsObject();
                    string versionResult = Version.ToString();
                    // Each supported value is used as a regular expression against the built
                    // version, and the first match replaces it. If nothing matches, the built
                    // string is kept as is.
                    foreach (string lineSupportedValues in listSupportedValues)
                    {
                        Regex regex = new Regex(lineSupportedValues);
                        Match match = regex.Match(Version.ToString());
                        if (match.Success)
                        {
                            versionResult = lineSupportedValues;
                            break;
                        }
                    }

                    // Set the Catalog information in the data bank according to Protocol
                    this.UpdateCatalogVersion(productVersion, ref versionResult);
                    this.UpdateInformationToProject(ATTRIBUTE_DRIVE_VERSION, versionResult);
                    string pathOfHardwareReference = GetReferencePath(productVersion);
                    //Module CFG parameter PRM##pathOfHardwareReference# has ppt #supportedValues
                    string parameterDriveRef = PATH_TEMP_DRIVE_IDENTIFICATION + pathOfHardwareReference + "|PPT#SupportedValues";
                    IAttribute supportedDriveRef = systemDevice.ParametersManager.GetAttribute(parameterDriveRef);
                    List<String> listSupportedDriveRef = (List<String>)supportedDriveRef.AsObject();
                    string driveRefResult = displayDriveReference;
                    foreach (string lineSupportedDriveRef in listSupportedDriveRef)
                    {
                        // Only '*' is turned into a wildcard, and any other regex characters in
                        // the entry keep their meaning. The match is unanchored, so an entry
                        // matches anywhere within the displayed reference.
                        string regexString = lineSupportedDriveRef.Replace("*", ".*");
                        Regex regex = new Regex(regexString);
                        Match match = regex.Match(displayDriveReference);
                        if (match.Success)
                        {
                            driveRefResult = lineSupportedDriveRef;
                            break;
                        }
                    }
                    this.UpdateInformationToProject(ATTRIBUTE_DRIVE_REFERENCE, driveRefResult);
                    // update ATVRef with filtered Drive Reference.
                    this.UpdateInformationToProject(pathOfHardwareReference, driveRefResult);
                }

                result = true;
            }

            return result;
        }

        private void GetDeviceNameRelatedParameterValues()
        {
            StringBuilder deviceNameValues = new StringBuilder();
            // Eight registers from 3340 to 3347 give at most 16 name characters. A null read stops
            // the loop, but the partial name is still written.
            for (UInt16 i = 3340; i <= 3347; i++)
            {
                string deviceNameFromValues = ReadParameter(i);
                Trace.WriteLine("GHD::ReadParameter(" + i + ") =" + deviceNameFromValues);
                if (deviceNameFromValues == null)
                {
                    break;
                }
                uint deviceNameFromValuesInNumeric = Utils.GetUInt16(deviceNameFromValues);
                string deviceNameString = "";
                // The value occupies the low two bytes. GetBytes returns them little-endian and
                // prepending reverses them back. For example, "4142" gives 0x4142, the bytes are
                // 0x42, 0x41, 0, 0, and the result is "AB". NUL bytes fail the filter.
                byte[] bytes = BitConverter.GetBytes(deviceNameFromValuesInNumeric);
                deviceNameFromValues = System.Text.Encoding.ASCII.GetString(bytes);
                foreach (char deviceName in deviceNameFromValues)
                {
                    if (char.IsLetterOrDigit(deviceName) || keyCharacters.Contains(deviceName.ToString()))
                    {
                        deviceNameString = deviceName + deviceNameString;
                    }
                }

                deviceNameValues.Append(deviceNameString);
            }
            UpdateDeviceNameInLocal(deviceNameValues.ToString());
        }


        private void UpdateDeviceNameInLocal(string deviceNameField)
        {
            // The environment model is looked up on every call. If the DeviceName attribute is
            // missing, the call does nothing.
            string environmentModelID = this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
            envPM = this.kernel.ElementsProvider.GetElement<Architecture.ParametersManagerBrick>(environmentModelID);

            string devicePath = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";

            IModelElement deviceElement = this.envPM.GetElement(devicePath);
            IAttribute deviceAttribute = deviceElement as IAttribute;
            if (deviceAttribute != null)
            {
                deviceAttribute.ChangeFromString(this, deviceNameField);
            }
        }
        /// <summary>
		/// Here we need to maintain Catalog version in data bank so that we can determine the
		/// Catalog and thus the file to download during connection with UMAS.
		/// Catalog is read from Firmware Version.
		/// According to Firmware Version, we need to check if mechanism is :
		/// ATB#Drive_Reference_S383
		/// ATB#Drive_Reference_Fusion
		/// ATB#Drive_Reference
		/// ATB#Drive_Reference_RSX
		/// ATB#Drive_Reference_Size5A
		/// ATB#Drive_Reference_VHP
        /// ATB#Drive_Reference_S383_V*
		/// </summary>
		/// <param name="productVersion"> This parameter is the Product Version which we get from the Slave</param>
		/// <param name="cataLogVersion"> This parameter is the Catalog Version extracted from Product Version</param>
        private void UpdateCatalogVersion(string productVersion, ref string cataLogVersion)
        {
            // These case lists must stay in step with GetReferencePath. "0507", "0601" and "0605"
            // get no catalog suffix even though they select the Fusion and RSX reference paths.
            switch (productVersion)
            {
                case "0303":
                case "0106":
                case "0205":
                case "0207":
                case "0101":
                case "0102":
                    break;

                case "0209":
                    {
                        cataLogVersion = cataLogVersion + ".VHP";
                        break;
                    }

                case "0401":
                    {
                        cataLogVersion = cataLogVersion + ".WC";
                        break;
                    }

                case "0306":
                    {
                        cataLogVersion = cataLogVersion + ".Size5A";
                        break;
                    }

                case "0103":
                case "0107":
                case "0109":
                case "0204":
                case "0208":
                case "0304":
                case "0509":
                case "0602":
                    {
                        cataLogVersion = cataLogVersion + ".S383";
                        break;
                    }

                case "0607":
                    {
                        cataLogVersion = cataLogVersion + ".S383_V67";
                        break;
                    }
                    //kept for backward compatibility
                case "0507":
                case "0601":
                case "0605":
                default:
                    break;
            }
        }
        /// <summary>
		/// Here we need to check the Drive Reference according to the Firmware Version
		/// The Drive Reference can be:
		/// S383 Ref
		/// Fusion Ref
		/// Standard Drive Ref
		/// RSX Ref
		/// Size 5A Ref
		/// 
		/// So in all cases the Displayed Drive Reference will be "Drive_Reference".
		/// According To the Drive_Reference value we need to get the actual Drive Reference.
		/// For S383 Drive Reference = Drive_Reference_S383
		/// For Fusion Drive Reference = Drive_Reference_Fusion
		/// For Standard Drive Reference = Drive_Reference
		/// For RSX Drive Reference = Drive_Reference_RSX
		/// For Size 5A Drive Reference = Drive_Reference_Size5A
        /// For S383_V67 Drive Reference = Drive_Reference_S383_V67
		/// </summary>
		/// <param name="productVersion">This parameter is the Product Version which we get from the Slave</param>
        private string GetReferencePath(string productVersion)
        {
            string driveRef = string.Empty;
            // Any unknown version falls back to the standard Drive_Reference attribute. The
            // returned name is appended to the Drive_Temp identification path by the caller.
            switch (productVersion)
            {
                case "0303":
                case "0106":
                case "0205":
                case "0207":
                case "0101":
                case "0102":
                    driveRef = ATTRIBUTE_DRIVE_REFERENCE;
                    break;

                case "0209":
                    {
                        driveRef = "ATB#Drive_Reference_VHP";
                        break;
                    }

                case "0401":
                    {
                        driveRef = "ATB#Drive_Reference_WaterC";
                        break;
                    }

                case "0306":
                    {
                        driveRef = "ATB#Drive_Reference_Size5A";
                        break;
                    }

                case "0103":
                case "0107":
                case "0109":
                case "0204":
                case "0208":
                case "0304":
                case "0509":
                case "0602":
                    {
                        driveRef = "ATB#Drive_Reference_S383";
                        break;
                    }
                case "0507":
                    {
                        driveRef = "ATB#Drive_Reference_Fusion";
                        break;
                    }
                case "0601":
                case "0605":
                    {
                        driveRef = "ATB#Drive_Reference_RSX";
                        break;
                    }

                case "0607":
                    {
                        driveRef = "ATB#Drive_Reference_S383_V67";
                        break;
                    }
                default:
                    driveRef = ATTRIBUTE_DRIVE_REFERENCE;
                    break;
            }
            return driveRef;
        }
        /// <summary>
        /// Update the information to data server. 
        /// Updation pattern is :
        ///  pathOfDriveIdentification + attributeName
        /// </summary>
        /// <param name="attributeName">Identify the attribute name of the identification. It should be unique.</param>
        /// <param name="value">Identify the value that will be set in data server</param>
        private void UpdateInformationToProject(string attributeName, object value)
        {
            string attributePath =
                new StringBuilder(pathOfDriveIdentification).Append(attributeName).ToString();
            // Missing attributes are skipped silently, so a wrong path produces no error.
            IAttribute info = parametersManager.GetAttribute(attributePath);
            if (info != null)
            {
                info.ChangeFrom(this, value);
            }
        }
        // Update OB Information To Project
        private void UpdateOBInformationToProject(string path, object value)
        {
            IAttribute attribute = parametersManager.GetAttribute(path);
            if (attribute != null)
            {
                attribute.ChangeFrom(this, value);
            }
        }

        //Serial Number can be alphabet, digit or one of these 21 special characters.
        public readonly List<String> keyCharacters = new List<String> { " ", ".", ",", ":", ";", "!", "?", "%", "/", "=", "+", "-", "_", "(", ")","#","\"", "&", "*","$","@"};
    }

    internal static class Utils
    {
        public static uint GetUInt16(string deviceNameValue)
        {
            Trace.WriteLine("GHD::GetUInt16() In=" + deviceNameValue);
            uint asciiValue = 0;
            if (!String.IsNullOrEmpty(deviceNameValue) && deviceNameValue.Length >= 4)
            {
                string subString = deviceNameValue.Substring(0, 4);
                // A non-hex prefix throws a FormatException. Null or values shorter than four
                // characters yield 0, which GetDeviceNameRelatedParameterValues reduces to an
                // empty contribution.
                asciiValue = uint.Parse(subString, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            Trace.WriteLine("GHD::GetUInt16() Out=" + asciiValue);
            return asciiValue;
        }
    }
}
