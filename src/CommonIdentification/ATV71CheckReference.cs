using System.Collections.Generic;
using System.Text.RegularExpressions;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Identifies the ATV71 connected through Modbus and checks it against the supported references and firmwares.
    /// </summary>
    public class ATV71CheckReference : CommonCheckReference
    {
        #region Constants

        private const string SERVICE_ID = "CheckReference";
        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|";

        #endregion Constants

        #region Constructor

        public ATV71CheckReference(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            CommunicationServiceTools = new ServiceToolsModbusATV71(SERVICE_ID, serviceOwner);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Reads the identification of the drive: vendor, reference and product version ("0303"); null when it fails.
        /// </summary>
        protected override string[] ZallanexIdentification()
        {
            return ReadIdentification(CommunicationServiceTools);
        }

        /// <summary>
        /// Reads the identification of the drive through the protocols manager; null when it fails.
        /// </summary>
        internal static string[] ReadIdentification(ServiceTools tools)
        {
            object[] answer = tools.ProtocolsManager.ExecuteCommunicationService("READ_IDENTIFICATION", tools.ConnectionId);
            // The answer is a success flag followed by vendor, reference and version. A shorter
            // answer or a false flag yields null, which DoExecute treats as a failed
            // identification.
            if (answer == null || answer.Length < 4 || !(bool)answer[0])
            {
                return null;
            }
            return new string[] { (string)answer[1], (string)answer[2], (string)answer[3] };
        }

        /// <summary>
        /// Whether the reference read from the drive matches a supported reference ('*' as wildcard); when it does,
        /// the reference, without its trailing spaces and NULs, and the vendor name are written into the Drive_Current identification.
        /// </summary>
        protected override bool CheckForIdentParameters(string vendorName, string reference, List<string> supportedReferencesList)
        {
            foreach (string supported in supportedReferencesList)
            {
                // Only '*' becomes ".*"; other regex characters in a supported entry keep their
                // regex meaning. Matching uses the untrimmed reference, so padding must be
                // absorbed by the pattern, e.g. "AB*" matches "ABC  ".
                if (new Regex("^" + supported.Replace("*", ".*") + "$").Match(reference).Success)
                {
                    IAttribute driveReference = ((IDeviceBrick)Owner).ParametersManager.GetAttribute(PATH_CURRENT_DRIVE_IDENTIFICATION + "ATB#Drive_Reference");
                    IAttribute driveVendor = ((IDeviceBrick)Owner).ParametersManager.GetAttribute(PATH_CURRENT_DRIVE_IDENTIFICATION + "ATB#Drive_Vendor Name");
                    // Trimmed only for storage. An empty list or no match leaves both attributes
                    // unchanged and returns false.
                    driveReference.ChangeFromString(this, reference.TrimEnd(' ', '\0'));
                    driveVendor.ChangeFromString(this, vendorName);
                    return true;
                }
            }
            return false;
        }

        #endregion Methods
    }
}
