/*
 * Imports a drive configuration from PS2 XML text into the project's temporary topology attributes
 * and returns success as a one-element object array. DoExecute first writes the mode attribute,
 * then reads the XML: each Device element updates the version, reference and VGP attributes, and
 * each Module element is collected in document order. Exactly five modules are required, mapped in
 * order to the control board, the power board, two option-board slots and the encoder slot, each
 * checked against built-in tables of supported card types, encoder references and versions. An
 * unsupported entry raises an unblocking error and fails the import; on success the
 * version-specific reference and the version are copied to their display and product attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

namespace ATV71SystemCommonServices.Loader
{
    public class PS2ImportSetTopology : SynchronousService
    {
        #region Private Const

        /// <summary
        /// identify parameters for respecitve attributes to be set 
        /// based on PS2 file content
        /// </summary>
        private const string _Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        /// <summary>
        /// Slot prefixes end in the attribute name stem, so UpdateOptionBoardBoardInformation
        /// appends "Reference", "Name" or "CardType"; the third prefix addresses the encoder-board
        /// configuration used for the fifth module.
        /// </summary>
        private const string _OB1_Path = "MDL#Topology|CFG#RsxOB1_Temp|PRM#RsxOB1_Identification|ATB#RsxOB1_";
        private const string _OB2_Path = "MDL#Topology|CFG#RsxOB2_Temp|PRM#RsxOB2_Identification|ATB#RsxOB2_";
        private const string _OB3_Path = "MDL#Topology|CFG#RsxEB_Temp|PRM#RsxEB_Identification|ATB#RsxEB_";
        /// <summary>
        /// Reference path for the plain IEXX version group; the other version groups get their own
        /// reference paths from GetDeviceReferencePath.
        /// </summary>
        private const string _Reference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference";
        private const string _DisplayedReference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_DisplayedReference";
        private const string _VGP_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP";
        /// <summary>
        /// Drive version path under Drive_Temp, written with the catalog version during the Device
        /// update, read back by the encoder-slot check and copied to DRIVE_PRODUCT_VERSION after a
        /// successful import.
        /// </summary>
        private const string _Version_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";

        private const string DRIVE_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";
        private const string DRIVE_PRODUCT_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Product Version";
        /// <summary>
        /// Value that SetExportModeForConversion writes into the IsStandardMode attribute at
        /// MODE_ATB_ATV71.
        /// </summary>
        private const string EXPERT_MODE = "NO";

        private const string MODE_ATB_ATV71 = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

        /// <summary>
        /// Number of Module elements DoExecute requires before any board is written; any other
        /// count makes the import fail.
        /// </summary>
        private const int optionBoardNo = 5;
        #endregion

        #region Private readonly
       
        /// <summary>
        /// The service owner seen as a device brick; every attribute read and write in this class
        /// goes through its ParametersManager.
        /// </summary>
        readonly DD.SysDev.Architecture.IDeviceBrick systemDevice;

        #endregion

        #region Private Member
        /// <summary>
        /// These tables are built on first use by the matching IsXxxSupported method and then kept
        /// for the life of the instance.
        /// </summary>
        Dictionary<int, string> dictionaryOfSupportedOptionCardTypesAndNames;   // key as integer value of cardType specified in PS2 file, value holds user friendly option board name.
        Dictionary<string, string> dictionaryOfSupportedEncoderTypesAndNames;   // key holds encoder type specified in PS2 file, value holds user friendly name

        List<string> listOfSupportedVersions;  // a list having all device versions supported by current build.

        #endregion
                
        #region Constructor
        /// <summary>
        /// The owner is cast both to IServiceOwner for the base class and to IDeviceBrick, so an
        /// owner that implements neither fails with InvalidCastException here.
        /// </summary>
        public PS2ImportSetTopology(IArchitectureElement serviceOwner) : base("PS2ImportSetTopology", (IServiceOwner)serviceOwner)
        {
            systemDevice = (DD.SysDev.Architecture.IDeviceBrick)serviceOwner;
        }
        #endregion

        #region Private Functions

        bool IsOptionBoardSupported(int cardType)
        {
            bool isSupported = false;
            if (dictionaryOfSupportedOptionCardTypesAndNames == null)
            {
                dictionaryOfSupportedOptionCardTypesAndNames = new Dictionary<int, string>();
                dictionaryOfSupportedOptionCardTypesAndNames.Add(0, "None"); // None is also part of dictionary as IO Boards can be set as NONE while configuration process.
                dictionaryOfSupportedOptionCardTypesAndNames.Add(5, "IO basic");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(21, "CC-Link");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(18, "Devicenet");  
                dictionaryOfSupportedOptionCardTypesAndNames.Add(16, "Ethernet");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(20, "Ethernet/IP");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(6, "IO extended");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(1010, "FIPIO 301");   // defect 8160 fix.
                dictionaryOfSupportedOptionCardTypesAndNames.Add(10, "FIPIO 311");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(14, "Interbus-S");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(12, "ModbusPlus");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(71, "Controller Inside");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(72, "ATV IMC");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(15, "Profibus DP");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(105, "Multi Pump");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(106, "Water Solution");
                dictionaryOfSupportedOptionCardTypesAndNames.Add(11, "Uni-Telway/Modbus");                
            }

            isSupported = dictionaryOfSupportedOptionCardTypesAndNames.ContainsKey(cardType);
            return isSupported;
        }

        /// <summary>
        /// Same lazy pattern keyed by the encoder reference. The empty key maps to "None", which is
        /// the name written when the encoder reference is cleared in
        /// UpdateOptionBoardBoardInformation.
        /// </summary>
        bool IsEncoderTypeSupported(string encoderType)
        {
            bool isSupported = false;
            if (null == dictionaryOfSupportedEncoderTypesAndNames)
            {
                dictionaryOfSupportedEncoderTypesAndNames = new Dictionary<string, string>();
                dictionaryOfSupportedEncoderTypesAndNames.Add("", "None"); // None is also part of dictionary as Encoder can be set as NONE while configuration process.
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3403", "Open Collector 12 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3404", "Open Collector 15 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3405", "Push-pull 12 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3406", "Push-pull 15 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3407", "Push-pull 24 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3401", "RS422 5 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3411", "RS422 Esim");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3402", "RS422 15 Volts");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3408", "Resolver");
                dictionaryOfSupportedEncoderTypesAndNames.Add("VW3A3409", "Universal");
            }
            isSupported = dictionaryOfSupportedEncoderTypesAndNames.ContainsKey(encoderType);
            return isSupported;
        }

        /// <summary>
        /// Compares only the leading "V&lt;digits&gt;.&lt;digits&gt;" part of both sides, ignoring
        /// case. For example, "V2.9IEXX" trims to "V2.9" and matches the listed "V2.9IEXX.VHP".
        /// Input without that pattern trims to an empty string and matches nothing, because every
        /// listed entry trims to a non-empty value.
        /// </summary>
        bool IsVersionSupported(string version)
        {
            bool isSupported = false;
            if (null == listOfSupportedVersions)
            {
                listOfSupportedVersions = new List<string>();
                listOfSupportedVersions.Add("V1.1IEXX");
                listOfSupportedVersions.Add("V1.2IEXX");
                listOfSupportedVersions.Add("V1.6IEXX");
                listOfSupportedVersions.Add("V2.5IEXX");
                listOfSupportedVersions.Add("V2.7IEXX");
                listOfSupportedVersions.Add("V3.3IEXX");
                listOfSupportedVersions.Add("V2.9IEXX.VHP"); //this device version is only for VHP devices.
                listOfSupportedVersions.Add("V4.1IEXX.WC"); //this device version is only for Water Control devices. 
                listOfSupportedVersions.Add("V3.6IEXX.Size5A");  //this device version is only for 5A devices.
                listOfSupportedVersions.Add("V1.3IEXX.S383");  
                listOfSupportedVersions.Add("V1.7IEXX.S383");
                listOfSupportedVersions.Add("V1.9IEXX.S383");
                listOfSupportedVersions.Add("V2.4IEXX.S383");
                listOfSupportedVersions.Add("V2.8IEXX.S383");
                listOfSupportedVersions.Add("V3.4IEXX.S383");
            }
            string version_truncatedTo3digitsAfterDecimal = GetTrimmedDeviceVersion(version);

            string trimmedListedVersion;
            
            foreach (string listedVersion in listOfSupportedVersions)
            {
                trimmedListedVersion = GetTrimmedDeviceVersion(listedVersion);
                if (string.Equals(version_truncatedTo3digitsAfterDecimal, trimmedListedVersion, StringComparison.InvariantCultureIgnoreCase))
                {
                    isSupported = true;
                    break;
                }
            }
            return isSupported;
        }

        /// <summary>
        /// Runs at the start of DoExecute, before any XML is read. If the device or the attribute
        /// is missing, it does nothing.
        /// </summary>
        void SetExportModeForConversion()
        {
            if (systemDevice != null)
            {
                IAttribute modeIdentifierAtb = systemDevice.ParametersManager.GetAttribute(MODE_ATB_ATV71);
                if (modeIdentifierAtb != null)
                {
                    modeIdentifierAtb.ChangeFrom(this, EXPERT_MODE);
                }
            }
        }
        #endregion

        #region functions specific to Firmware
        /// <summary>
        /// Reads four hex characters per element; any trailing group shorter than four is ignored.
        /// For example, "00FF1234" gives {255, 4660}, and a ten-character string also gives two
        /// elements.
        /// </summary>
        public static UInt16[] _HexaStringToUInt16Array(string hexaString)
        {
            int stringLength = (hexaString.Length / 4);
            UInt16[] returnArray = new UInt16[stringLength];

            for (int i = 0; i < stringLength; ++i)
            {
                returnArray[i] = UInt16.Parse(hexaString.Substring(i * 4, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            return returnArray;
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Copies the raw object value from one attribute to another, and writes nothing unless
        /// both paths resolve.
        /// </summary>
        public void CopyAttribute(string srcPath, string dstPath)
        {
            IAttribute src = systemDevice.ParametersManager.GetAttribute(srcPath);
            IAttribute dst = systemDevice.ParametersManager.GetAttribute(dstPath);
            if (src != null && dst != null)
            {
                dst.ChangeFrom(this, src.AsObject());
            }
        }
        #endregion

        #region Service functions
        /// <summary>
        /// arguments[0] is expected to hold the PS2 XML text; the result array holds one bool.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            SetExportModeForConversion();
            bool success = true;
            string strFileContent = string.Empty;
            // A non-string argument gives null here, StringReader then throws, and the catch block
            // reports it and sets the result to false.
            if (arguments[0] != null)
            {
                strFileContent = arguments[0] as string;
            }

            string deviceVersion = string.Empty;
            try
            {
                StringReader sreader = new StringReader(strFileContent);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ProhibitDtd = false;
                settings.XmlResolver = null;
                XmlReader reader = XmlReader.Create(sreader, settings);
                List<OptionBoardModule> optionBoardModules = new List<OptionBoardModule>();

                while (reader.Read())
                {
                    if (reader.IsStartElement() && reader.LocalName == "Device")
                    {
                        // Holds the release of the last Device element read; after parsing it
                        // selects the reference path that is copied to the displayed reference.
                        deviceVersion = reader.GetAttribute("ConfSoftRelease") ?? string.Empty;

                        // A Device failure stops reading, so later modules are not collected.
                        success = UpdateDeviceInformationInProject(reader);
                        if (success == false)
                        {
                            break;
                        }
                    }
                    else if (reader.IsStartElement() && reader.LocalName == "Module")
                    {
                        // Missing XML attributes leave properties null; the update methods treat
                        // null or empty values as nothing to write.
                        OptionBoardModule optionboardModule = new OptionBoardModule();
                        optionboardModule.ModuleSubType = reader.GetAttribute("ModuleSubType");
                        optionboardModule.ConfSoftRelease = reader.GetAttribute("ConfSoftRelease");
                        optionboardModule.Reference = reader.GetAttribute("Reference");
                        optionboardModule.Name = reader.GetAttribute("Name");
                        optionBoardModules.Add(optionboardModule);
                    }
                }
                // Module order is fixed: index 0 is the control board, 1 the power board, 2 and 3
                // the option slots, and 4 the encoder slot. The control and power updates always
                // return true.
                if (optionBoardModules.Count == optionBoardNo)
                {
                    UpdateControlBoardInformation(optionBoardModules[0]);
                    UpdatePowerBoardInformation(optionBoardModules[1]);
                    // Each later slot is processed only if the earlier ones succeeded, so the
                    // first unsupported board stops the rest.
                    success = UpdateOptionBoardBoardInformation(optionBoardModules[2], _OB1_Path, false);
                    if (success == true)
                    {
                        success = success && UpdateOptionBoardBoardInformation(optionBoardModules[3], _OB2_Path, false);
                    }
                    if (success == true)
                    {
                        success = success && UpdateOptionBoardBoardInformation(optionBoardModules[4], _OB3_Path, true);
                    }
                }
                else
                {
                    success = false;
                }

            }
            catch (Exception e)
            {
                // Any exception raised while parsing or updating is reported as an unblocking
                // error and fails the import.
                success = false;
                kernel.ServicesManager.NotifyError(ErrorLevel.Unblocking, e.Message);
            }

            // Runs only on success. It copies the value at the version-specific reference path to
            // the displayed reference, and the Drive_Temp version to the product version under
            // System_Temp.
            if (success)
            {
                string trimmedDeviceVersion = GetTrimmedDeviceVersion(deviceVersion);
                string referencePath = GetDeviceReferencePath(trimmedDeviceVersion);
                CopyAttribute(referencePath, _DisplayedReference_Path);
                CopyAttribute(_Version_Path, DRIVE_PRODUCT_VERSION);
            }

            return new object[] { success };
        }

        /// <summary>
        /// Maps a trimmed version to its catalog name in the supported list. For example, "V2.9"
        /// gives "V2.9IEXX.VHP" and "V3.4" gives "V3.4IEXX.S383"; an unknown version gives an empty
        /// string, which IsVersionSupported then rejects. The groups must stay in step with
        /// GetDeviceReferencePath and listOfSupportedVersions.
        /// </summary>
        private string GetDeviceCatalogVersion(string productVersion)
        {
            string deviceCatalogVersion = string.Empty;
            switch (productVersion)
            {
                case "V3.3":
                case "V1.6":
                case "V2.5":
                case "V2.7":
                case "V1.1":
                case "V1.2":
                    {
                        deviceCatalogVersion = productVersion + "IEXX";
                        break;
                    }
                case "V2.9":
                    {
                        deviceCatalogVersion = productVersion + "IEXX.VHP";
                        break;
                    }

                case "V4.1":
                    {
                        deviceCatalogVersion = productVersion + "IEXX.WC";
                        break;
                    }
                case "V3.6":
                    {
                        deviceCatalogVersion = productVersion + "IEXX.Size5A";
                        break;
                    }
                case "V1.3":
                case "V1.7":
                case "V1.9":
                case "V2.4":
                case "V2.8":
                case "V3.4":
                    {
                        deviceCatalogVersion = productVersion + "IEXX.S383";
                        break;
                    }
                default:
                    break;
            }
            return deviceCatalogVersion;
        }

        /// <summary>
        /// Uses the same version groups as GetDeviceCatalogVersion but returns the reference
        /// attribute path for each group. An unknown version gives an empty path.
        /// </summary>
        private string GetDeviceReferencePath(string productVersion)
        {
            string deviceReferencePath = string.Empty;

            switch (productVersion)
            {
                case "V3.3":
                case "V1.6":
                case "V2.5":
                case "V2.7":
                case "V1.1":
                case "V1.2":
                    {
                        deviceReferencePath = _Reference_Path;
                        break;
                    }
                case "V2.9":
                    {
                        deviceReferencePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_VHP";
                        break;
                    }

                case "V4.1":
                    {
                        deviceReferencePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_WaterC";
                        break;
                    }
                case "V3.6":
                    {
                        deviceReferencePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_Size5A";
                        break;
                    }
                case "V1.3":
                case "V1.7":
                case "V1.9":
                case "V2.4":
                case "V2.8":
                case "V3.4":
                    {
                        deviceReferencePath = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference_S383";
                        break;
                    }
                default:
                    break;
            }
            return deviceReferencePath;
        }
        /// <summary>
        /// Returns the first "V&lt;digits&gt;.&lt;digits&gt;" match or an empty string. For
        /// example, "V3.3IE12" gives "V3.3".
        /// </summary>
        private string GetTrimmedDeviceVersion(string version)
        {
            Regex reg = new Regex(@"(?<Version>V\d+\.\d+)", RegexOptions.Compiled);
            string trimmedVersion = reg.Match(version).Groups["Version"].Value;
            return trimmedVersion;
        }

        /// <summary>
        /// Updates the version, the reference and the VGP from the current Device element. It
        /// returns false only when the version is not supported, and in that case it returns before
        /// the reference or the VGP is written.
        /// </summary>
        private bool UpdateDeviceInformationInProject(XmlReader reader)
        {
            bool returnValue = true;
            string matchedReference = string.Empty;

            // A null reader or an element without attributes writes nothing and counts as success.
            if (reader != null && reader.AttributeCount != 0)
            {
                string deviceReference = reader.GetAttribute("Reference");
                string deviceVersion = reader.GetAttribute("ConfSoftRelease");
                string deviceVGPreference = reader.GetAttribute("ConfVGP");

                IAttribute version = systemDevice.ParametersManager.GetAttribute(_Version_Path);
                IAttribute vgp = systemDevice.ParametersManager.GetAttribute(_VGP_Path);
                IAttribute reference = null;

                // The reference attribute is looked up only inside this branch, so without a
                // version attribute and a ConfSoftRelease no reference is written, while the VGP
                // still can be.
                if (version != null && !string.IsNullOrEmpty(deviceVersion))
                {
                    string trimmedDeviceVersion = GetTrimmedDeviceVersion(deviceVersion);
                    string deviceCatalogVersion = GetDeviceCatalogVersion(trimmedDeviceVersion);
                    string referencePath = GetDeviceReferencePath(trimmedDeviceVersion);

                    // The version attribute gets the catalog form, such as "V3.3IEXX", rather than
                    // the release text from the file.
                    if (IsVersionSupported(deviceCatalogVersion))
                    {
                        version.ChangeFrom(this, deviceCatalogVersion);
                    }
                    else
                    {
                        string dialogMessage = string.Format(Properties.Resources.DeviceVersionNotSupported, deviceVersion);
                        kernel.ServicesManager.NotifyError(ErrorLevel.Unblocking, dialogMessage);
                        // if device version is not supported. Exit device configuration process.    
                        returnValue = false;
                        return returnValue;
                    }
                    reference = systemDevice.ParametersManager.GetAttribute(referencePath);
                    if (!string.IsNullOrEmpty(referencePath))
                    {
                        IAttribute supportedValuesAttribute = systemDevice.ParametersManager.GetAttribute(referencePath + "|PPT#SupportedValues");
                        // The SupportedValues property is expected to hold a List<string>; any
                        // other type makes this cast throw, and DoExecute catches it.
                        List<string> supportedDeviceRefrences = (List<string>)supportedValuesAttribute.AsObject();
                        // In firmware IPR is "Steady" and Reference from Device file is "Steady_H","Steady_W" and Steady_P etc
                        // In order to convert, need to search correct reference
                        // Split API doesnt work in this case.
                        matchedReference = deviceReference;
                        // Each supported value becomes a regex with "*" turned into ".*", and the
                        // regex is matched anywhere in the file's reference. For example, the
                        // supported value "Steady" matches "Steady_H", so "Steady" is written. The
                        // first match in list order wins; with no match, the file's reference is
                        // written unchanged.
                        foreach (string supportedRef in supportedDeviceRefrences)
                        {
                            string regxPTtemp = supportedRef.Replace("*", ".*");
                            System.Text.RegularExpressions.Regex regularExpression = new System.Text.RegularExpressions.Regex(regxPTtemp);
                            System.Text.RegularExpressions.Match matchExpression = regularExpression.Match(deviceReference);
                            if (matchExpression.Success)
                            {
                                matchedReference = supportedRef;
                                break;
                            }
                        }
                    }
                }
                // Writes the matched reference only when the file gives a reference and a
                // reference attribute was found.
                if (reference != null && !string.IsNullOrEmpty(deviceReference))
                {
                    reference.ChangeFrom(this, matchedReference);
                }
                // VGP is written on its own, whatever happened with the version.
                if (vgp != null && !string.IsNullOrEmpty(deviceVGPreference))
                {
                    vgp.ChangeFrom(this, deviceVGPreference);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the module reference into the first internal card's reference attribute when both
        /// are present. It always returns true.
        /// </summary>
        private bool UpdateControlBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool returnValue = true;

            if (optionBoardModule != null)
            {
                IAttribute sCCBReference = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Internal Card 1 Info.Reference");
                if (sCCBReference != null && !string.IsNullOrEmpty(optionBoardModule.Reference))
                {
                    sCCBReference.ChangeFrom(this, optionBoardModule.Reference);
                }

            }

            return returnValue;
        }

        /// <summary>
        /// Same as the control-board update, for the second internal card's reference. It always
        /// returns true.
        /// </summary>
        private bool UpdatePowerBoardInformation(OptionBoardModule optionBoardModule)
        {
            bool returnValue = true;

            if (optionBoardModule != null)
            {
                IAttribute powerStageReference = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Internal Card 2 Info.Reference");
                if (powerStageReference != null && !string.IsNullOrEmpty(optionBoardModule.Reference))
                {
                    powerStageReference.ChangeFrom(this, optionBoardModule.Reference);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns false after raising an error for an unsupported or non-numeric card type, or for
        /// an unsupported encoder reference. Missing attributes or empty values write nothing and
        /// return true.
        /// </summary>
        private bool UpdateOptionBoardBoardInformation(OptionBoardModule optionBoardModule, string OptionBoardCardTypePath, bool isEncoderBoardType)
        {
            bool returnValue = true;

            if (optionBoardModule != null)
            {
                string cardReference = OptionBoardCardTypePath + "Reference";
                IAttribute lOBReference = systemDevice.ParametersManager.GetAttribute(cardReference);

                string cardName = OptionBoardCardTypePath + "Name";
                IAttribute lOBName = systemDevice.ParametersManager.GetAttribute(cardName);

                if (isEncoderBoardType == false)
                {
                    string cardType = OptionBoardCardTypePath + "CardType";
                    IAttribute lOBCardType = systemDevice.ParametersManager.GetAttribute(cardType);
                    // With no CardType attribute or an empty ModuleSubType, this slot writes
                    // neither the reference nor the name.
                    if (lOBCardType != null && !string.IsNullOrEmpty(optionBoardModule.ModuleSubType))
                    {
                        int cardTypeNumber;
                        // A non-numeric sub type gets the same "not supported" error as an unknown
                        // card type.
                        if (Int32.TryParse(optionBoardModule.ModuleSubType, out cardTypeNumber))
                        {
                            if (IsOptionBoardSupported(cardTypeNumber))
                            {
                                lOBCardType.ChangeFrom(this, optionBoardModule.ModuleSubType);
                            }
                            else
                            {
                                string dialogMessage = string.Format(Properties.Resources.OptionBoardVersionNotSupported, optionBoardModule.Name);
                                kernel.ServicesManager.NotifyError(ErrorLevel.Unblocking, dialogMessage);
                                returnValue = false;
                                return returnValue;
                            }
                        }
                        else
                        {
                            kernel.ServicesManager.NotifyError(ErrorLevel.Unblocking, string.Format(Properties.Resources.OptionBoardVersionNotSupported, optionBoardModule.Name));
                            return false;
                        }
                        if (lOBReference != null && !string.IsNullOrEmpty(optionBoardModule.Reference))
                        {
                            lOBReference.ChangeFrom(this, optionBoardModule.Reference);
                        }
                        if (lOBName != null && !string.IsNullOrEmpty(optionBoardModule.Name))
                        {
                            // The name written comes from the card-type table, not from the
                            // module's Name. For example, sub type "15" writes "Profibus DP"; the
                            // module's Name only has to be non-empty and appears in error
                            // messages.
                            lOBName.ChangeFrom(this, dictionaryOfSupportedOptionCardTypesAndNames[cardTypeNumber]);
                        }
                    }
                }
                else
                {
                    // An encoder module with an empty reference writes nothing and counts as
                    // success.
                    if (lOBReference != null && !string.IsNullOrEmpty(optionBoardModule.Reference))
                    {
                        if (IsEncoderTypeSupported(optionBoardModule.Reference))
                        {
                            // Reads the version already written by
                            // UpdateDeviceInformationInProject, so it depends on the Device
                            // element coming before the modules. With "V1.3IEXX.S383" and
                            // reference "VW3A3409", the reference is cleared before it is written.
                            IAttribute version = systemDevice.ParametersManager.GetAttribute(_Version_Path);
                            if(version!=null)
                            {
                                if (string.Equals(version.AsString(), "V1.3IEXX.S383") && string.Equals(optionBoardModule.Reference, "VW3A3409"))
                                {
                                    optionBoardModule.Reference = string.Empty;
                                }
                            }
                            lOBReference.ChangeFrom(this, optionBoardModule.Reference);
                        }
                        else
                        {
                            string dialogMessage = string.Format(Properties.Resources.EncoderSlotVersionNotSupported, optionBoardModule.Name);
                            kernel.ServicesManager.NotifyError(ErrorLevel.Unblocking, dialogMessage);
                            returnValue = false;
                            return returnValue;
                        }
                        if (lOBName != null && !string.IsNullOrEmpty(optionBoardModule.Name))
                        {
                            // Looks up the name by the possibly cleared reference. For example,
                            // "VW3A3408" gives "Resolver", and a cleared reference gives "None".
                            lOBName.ChangeFrom(this, dictionaryOfSupportedEncoderTypesAndNames[optionBoardModule.Reference]);
                        }
                    }
                }
            }
            return returnValue;
        }
        #endregion


        /// <summary>
        /// Raw attribute strings of one PS2 Module element, filled in DoExecute and passed to the
        /// board update methods by position.
        /// </summary>
        internal class OptionBoardModule
        {
            public string ModuleSubType { get; set; }
            public string ConfSoftRelease { get; set; }
            public string Reference { get; set; }
            public string Name { get; set; }

        }
    }
}
