using System;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Updates the topology data from the ATV71 connected through Modbus.
    /// </summary>
    public class ATV71UpdateFromPhysical : CommonUpdateFromPhysical
    {
        #region Constants

        private const string SERVICE_ID = "UpdateTopologyFromPhysical";

        #endregion Constants

        #region Constructor

        public ATV71UpdateFromPhysical(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            CommunicationServiceTools = new ServiceToolsModbusATV71(SERVICE_ID, serviceOwner);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Reads the identification of the drive: vendor, displayed reference and product version ("0303"); null when it fails.
        /// </summary>
        protected override string[] ZallanexIdentification()
        {
            return ATV71CheckReference.ReadIdentification(CommunicationServiceTools);
        }

        /// <summary>
        /// Reads one register of the drive, as a hexadecimal string; null when it fails.
        /// </summary>
        protected override string ReadParameter(UInt16 address)
        {
            // Returns the raw hex text; ATV71CheckTopology parses the same text into a UInt16.
            return ReadRegister(CommunicationServiceTools, address);
        }

        /// <summary>
        /// Reads one register as CommonCheckOperationAllowed does (READ_PARAMETER): its hexadecimal value; null when it fails.
        /// </summary>
        internal static string ReadRegister(ServiceTools tools, UInt16 address)
        {
            // Arguments are the connection id, the register address, a count of 1 register and the
            // common request timeout.
            object[] answer = tools.ProtocolsManager.ExecuteCommunicationService(
                "READ_PARAMETER", new object[] { tools.ConnectionId, address, 1, CommonIdentificationServiceTools._CommunicationRequestTimeOut });
            // Only element 1 carries the value. An answer shorter than two elements gives null,
            // and so does a value that is not a string, because of the "as" cast.
            if (answer == null || answer.Length < 2)
            {
                return null;
            }
            return answer[1] as string;
        }

        #endregion Methods
    }
}
