/*
 * Loads drive identification data into topology attributes of the owning device. DoExecute first
 * writes "NO" into the standard-mode attribute. It then decodes the CompatibilityData hex string
 * of the DeviceStructure passed as first argument into 16-bit words, reads them as address/value
 * pairs, maps each address to an attribute path through the static compatibility dictionary and
 * writes the value there. While writing, it caches the VGP, SPN and VCAL values, then uses them to
 * set a drive version string and to zero NCVE, and finally copies the reference and version into
 * their displayed counterparts. Any exception inside the try ends the run with false.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Globalization;

namespace ATV71SystemCommonServices.Loader
{
    public class LoaderSetTopology : SynchronousService
    {
       
		#region Private fields

        private const string _Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_";
        /// <summary>
        /// Each path below names one identification attribute; the dictionary pairs it with the
        /// address constant of the same suffix.
        /// </summary>
        private const string _PRT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PRT";
        private const string _NCV_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_NCV";
        private const string _VCAL_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VCAL";
        private const string _VGP_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP";
        private const string _VFD_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VFD";
        private const string _SPN_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN";
        private const string _C1CT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_C1CT";
        private const string _TBHT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_TBHT";
        private const string _EBHT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_EBHT";
        private const string _O1CT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT";
        private const string _O2CT_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O2CT";
        private const string _NCVE_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_NCVE";
        

        /// <summary>
        /// Addresses as they appear at the even positions of the decoded compatibility table; each
        /// must be distinct because the dictionary is filled with Add, which throws on a duplicate
        /// key.
        /// </summary>
        private const int _PRT_Address = 3009;
        private const int _NCV_Address = 3011;
        private const int _VCAL_Address = 3012;
        private const int _VGP_Address = 3050;
        private const int _VFD_Address = 3051;
        private const int _SPN_Address = 3301;
        private const int _C1CT_Address = 3401;
        private const int _TBHT_Address = 3541;
        private const int _EBHT_Address = 3561;
        private const int _O1CT_Address = 3601;
        private const int _O2CT_Address = 3641;
        private const int _NCVE_Address = 3030;
        /// <summary>
        /// Source and target of the reference copy at the end of DoExecute.
        /// </summary>
        private const string _Reference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference";
        private const string _DisplayedReference_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_DisplayedReference";
        
        /// <summary>
        /// Unlike the identification paths above, these two include a System_Temp configuration
        /// level; DoExecute writes a version string to the first and then copies it into the
        /// second.
        /// </summary>
        private const string DRIVE_SIZE5A_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Version";
        private const string DRIVE_PRODUCT_VERSION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Product Version";

        /// <summary>
        /// Value written to the IsStandardMode attribute at the start of every DoExecute.
        /// </summary>
        private const string EXPERT_MODE = "NO";
        private const string MODE_ATB_ATV71 = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

        /// <summary>
        /// Built on the first read of _DicoCompatibilityAttributes and then shared by all
        /// instances.
        /// </summary>
        private static Dictionary<int, string> _dicoCompatibilityAttributes;

        private readonly DD.SysDev.Architecture.IDeviceBrick systemDevice;

        /// <summary>
        /// Text forms of identification values, filled by SaveIdentificationParamter as pairs are
        /// written; the rules after the loop read VGP, SPN and VCAL from here.
        /// </summary>
        private string NCV_Paramter_Value = string.Empty;
        private string VGP_Paramter_Value = string.Empty;
        private string SPN_Paramter_Value = string.Empty;
        private string VCAL_Paramter_Value = string.Empty;


        #endregion


        public LoaderSetTopology(IArchitectureElement serviceOwner) : base("LoaderSetTopology", serviceOwner)
        {
            // A direct cast, so an owner that is not an IDeviceBrick throws here instead of
            // leaving systemDevice null.
            this.systemDevice = (DD.SysDev.Architecture.IDeviceBrick)serviceOwner;
        }


        /// <summary>
        /// Writes EXPERT_MODE into the standard-mode attribute; does nothing when the device or the
        /// attribute is missing.
        /// </summary>
        private void SetExportModeForConversion()
        {
            //Set the default mode to Export As a fault
            if (this.systemDevice != null)
            {
                IAttribute sysAttribute = systemDevice.ParametersManager.GetAttribute(MODE_ATB_ATV71);
                if (sysAttribute != null)
                {
                    sysAttribute.ChangeFrom(this, EXPERT_MODE);
                }
            }
        }
        #region Private Properties

        /// <summary>
        /// Maps each compatibility address to its attribute path, creating the dictionary on first
        /// access.
        /// </summary>
        public static Dictionary<int, string> _DicoCompatibilityAttributes {
            get
            {
                if (_dicoCompatibilityAttributes == null)
                {
                    _dicoCompatibilityAttributes = new Dictionary<int, string>();
                    _dicoCompatibilityAttributes.Add(_PRT_Address, _PRT_Path);
                    _dicoCompatibilityAttributes.Add(_NCV_Address, _NCV_Path);
                    _dicoCompatibilityAttributes.Add(_VCAL_Address, _VCAL_Path);
                    _dicoCompatibilityAttributes.Add(_VGP_Address, _VGP_Path);
                    _dicoCompatibilityAttributes.Add(_VFD_Address, _VFD_Path);
                    _dicoCompatibilityAttributes.Add(_SPN_Address, _SPN_Path);
                    _dicoCompatibilityAttributes.Add(_C1CT_Address, _C1CT_Path);
                    _dicoCompatibilityAttributes.Add(_TBHT_Address, _TBHT_Path);
                    _dicoCompatibilityAttributes.Add(_EBHT_Address, _EBHT_Path);
                    _dicoCompatibilityAttributes.Add(_O1CT_Address, _O1CT_Path);
                    _dicoCompatibilityAttributes.Add(_O2CT_Address, _O2CT_Path);
                    _dicoCompatibilityAttributes.Add(_NCVE_Address, _NCVE_Path);


                }
                return _dicoCompatibilityAttributes;
            } 
        }        

        #endregion

        #region Utility Methods

        /// <summary>
        /// Splits the string into 4-character hex groups, each parsed as one ushort. For "0BC10005"
        /// the length is 8, giving two words: 0x0BC1 = 3009 and 0x0005 = 5. Characters after the
        /// last full group are ignored, so a 5-character string yields one word; a non-hex group
        /// throws FormatException.
        /// </summary>
        public static ushort[] _HexaStringToUInt16Array(string hexaString)
        {
            int lenght = hexaString.Length / 4;

            ushort[] resultat = new ushort[lenght];

            for (int index = 0; index < lenght; index++)
            {
                resultat[index] = ushort.Parse(hexaString.Substring(index * 4, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return resultat;
        }   
        
         /// <summary>
         /// Copies the value of srcPath into dstPath as an object; nothing happens if the device or
         /// either attribute is missing.
         /// </summary>
         public void CopyAttribute(string dstPath, string srcPath)
         {

             if (this.systemDevice != null)
             {
                 IAttribute srcAttribute = systemDevice.ParametersManager.GetAttribute(srcPath);
                 IAttribute dstAttribute = systemDevice.ParametersManager.GetAttribute(dstPath);


                 if (srcAttribute != null && dstAttribute != null)
                 {
                     dstAttribute.ChangeFrom(this, srcAttribute.AsObject());
                 }
             }


         }
        #endregion

        /// <summary>
        /// Executes the synchronous service
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Runs before the try, so a failure here is not turned into a false result.
            this.SetExportModeForConversion();
        
            bool result = true;
            try
            {
                // A missing or non-DeviceStructure argument makes this null, and the next line
                // throws, which the catch turns into false.
                DD.SysDev.System.DeviceStructure deviceStructure = arguments[0] as DD.SysDev.System.DeviceStructure;
                //Transform the CompatibilityData into a compatibility table
                ushort[] compatibilityTable = _HexaStringToUInt16Array(deviceStructure.CompatibilityData);
                //Load the compatibilityTable Into the CompatibilityAttribute
                for (int index = 0; index < compatibilityTable.Length; index = index + 2)
                {
                   // Words are taken two at a time: the even index is the address, the next one
                   // its value. For [3009, 5] the attribute at _PRT_Path receives 5.
                   int componentAddress = compatibilityTable[index];
                   int componentValue = compatibilityTable[index + 1];

                    // An address absent from the dictionary throws KeyNotFoundException, which
                    // stops the load and returns false; pairs written before it stay written.
                    string componentPath = _DicoCompatibilityAttributes[componentAddress];
                    IAttribute componentAttribute = systemDevice.ParametersManager.GetAttribute(componentPath);
                    componentAttribute.ChangeFrom(this, componentValue);

                    //AutomaticTolerance to be used at loading
                    SaveIdentificationParamter(componentAttribute);
  
                }

                // Read before the version rule so that a missing attribute simply skips the rule.
                IAttribute extAttribute = systemDevice.ParametersManager.GetAttribute(DRIVE_SIZE5A_VERSION);
                 
                // Applies only when VGP read as "5" and SPN as "0"; VCAL "10" then selects the
                // Size5A string, any other VCAL the other string. If the data carried none of
                // these addresses, the cached values are still empty and the rule is skipped.
                if (VGP_Paramter_Value == "5" && SPN_Paramter_Value == "0" && extAttribute != null)
                {
                    if (VCAL_Paramter_Value == "10")
                    {
                      extAttribute.ChangeFrom(this, "V3.6IEXX.Size5A");
                    }
                    else
                    {
                      extAttribute.ChangeFrom(this, "V3.3IEXX");
                    }
                }
         
               
                // Workaround for the Jira TEST ATV12 on ATV71 ctrl < V4.3
                // At start the condition for effective display is NCV = 43 and VGP = 11 but there is no info in SPN and we can't distinguish ATV71 and ATV12
                // So we should display the NCVE parameter only if the the SPN parameter has a special value
                if (VGP_Paramter_Value == "11" && SPN_Paramter_Value == "383")
                {
                     // Sets NCVE to 0 through the same dictionary lookup used for the table
                     // entries.
                     string components_NCVE_Path = _DicoCompatibilityAttributes[_NCVE_Address];
                     IAttribute componentAttribute_NCVE = systemDevice.ParametersManager.GetAttribute(components_NCVE_Path);
                     componentAttribute_NCVE.ChangeFrom(this, 0);
                    SaveIdentificationParamter(componentAttribute_NCVE);
                }

                // Runs after the version rule so that the product version copy picks up any string
                // just written.
                CopyAttribute(_DisplayedReference_Path, _Reference_Path);
                CopyAttribute(DRIVE_PRODUCT_VERSION, DRIVE_SIZE5A_VERSION); 


            }
            catch (Exception)
            {
                // Any exception in decoding or writing yields false rather than leaving the
                // method.
                result = false;
            }


            return new Object[] { result };
        }

        /// <summary>
        /// Keeps the text value of the NCV, VCAL, VGP and SPN attributes, chosen by the attribute
        /// Id; any other Id is ignored.
        /// </summary>
        private void SaveIdentificationParamter(IAttribute attribute)
        {
            switch (attribute.Id)
                {
                    case "Drive_NCV":
                        NCV_Paramter_Value = attribute.AsString();
                        break;
                    case "Drive_VCAL":
                        VCAL_Paramter_Value = attribute.AsString();
                        break;
                    case "Drive_VGP":
                        VGP_Paramter_Value = attribute.AsString();
                        break;
                    case "Drive_SPN":
                        SPN_Paramter_Value = attribute.AsString();
                        break;
                    default:
                        break;
                }

        }
    }
}
