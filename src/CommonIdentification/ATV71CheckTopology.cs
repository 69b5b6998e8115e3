using System;
using System.Globalization;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Checks the topology of the ATV71 connected through Modbus against the topology of the device.
    /// </summary>
    public class ATV71CheckTopology : CommonCheckTopology
    {
        #region Constants

        private const string SERVICE_ID = "CheckPhysicalTopology";

        #endregion Constants

        #region Constructor

        public ATV71CheckTopology(IDeviceBrick serviceOwner)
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
            // Shares the Modbus identification read of ATV71CheckReference, so the same
            // four-element answer rule applies.
            return ATV71CheckReference.ReadIdentification(CommunicationServiceTools);
        }

        /// <summary>
        /// Reads one register of the drive, as a UInt16; null when it fails.
        /// </summary>
        protected override object ReadParameter(UInt16 address)
        {
            string value = ATV71UpdateFromPhysical.ReadRegister(CommunicationServiceTools, address);
            // The register text is hexadecimal, e.g. "00FF" gives 255. The UInt16 is boxed so that
            // null can signal a failed read.
            return value == null ? null : (object)UInt16.Parse(value, NumberStyles.HexNumber);
        }

        #endregion Methods
    }
}
