using System;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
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
            object[] answer = CommunicationServiceTools.ProtocolsManager.ExecuteCommunicationService("READ_IDENTIFICATION", CommunicationServiceTools.ConnectionId);
            if (answer == null || answer.Length < 4 || !(bool)answer[0])
            {
                return null;
            }
            return new string[] { (string)answer[1], (string)answer[2], (string)answer[3] };
        }

        /// <summary>
        /// Reads one register of the drive, as a hexadecimal string; null when it fails.
        /// </summary>
        protected override string ReadParameter(UInt16 address)
        {
            object[] answer = CommunicationServiceTools.ProtocolsManager.ExecuteCommunicationService(
                "READ_PARAMETER", new object[] { CommunicationServiceTools.ConnectionId, address, 1, 30000 });
            if (answer == null || answer.Length < 2)
            {
                return null;
            }
            return answer[1] as string;
        }

        #endregion Methods
    }
}
