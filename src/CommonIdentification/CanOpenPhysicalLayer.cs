using System;
using DD.SysDev.Architecture;
using DD.ProtMgr.Architecture;
using System.Globalization;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Short-lived CANopen SDO link: Connect, upload one or more 16-bit values, then Disconnect.
    /// Uploads through the object overload use the connection id stored by Connect.
    /// </summary>
    public class CanOpenPhysicalLayer
    {
        #region Const

        private const string _UploadServiceId = "CAN_SDO_UPLOAD";
        private const string _CanOpenTransferType = "segment";

        private const int _CommunicationRequestTimeOut = 30000;   // ms
        private const bool _IsPhysicalRequest = true;

        #endregion

        #region Members

        readonly DD.SysDev.Architecture.DeviceBrick device;

        private string connectionId;

        #endregion


        #region Constructor
        public CanOpenPhysicalLayer(IDeviceBrick serviceOwner)
        {
            device = (DD.SysDev.Architecture.DeviceBrick)serviceOwner;
        }
        #endregion

        #region Public Functions


        /// <summary>
        /// This function will connect device to protocol manager.
        /// If connect is failed then connectionId will be null. Otherwise will contain valid connectionid.
        /// </summary>
        /// <returns>True if connection is established. Else returns False</returns>
        public bool Connect()
        {
            try
            {
                // Only the first user connection info is used. An empty list or any failure in
                // Connect is caught and leaves connectionId null.
                object userconnectionInfo = device.ProtocolsManager.GetUserConnectionInfoAsObjects()[0];
                object[] returnValues = device.ProtocolsManager.Connect(_IsPhysicalRequest, userconnectionInfo, null, null, null, _CommunicationRequestTimeOut);
                connectionId = (string)returnValues[0];
            }
            catch (Exception )
            {
                connectionId = null;
            }

            return (connectionId != null);
        }

        /// <summary>
        /// Disconnect function will disconnect established connection to protocol manager.
        /// </summary>
        /// <returns>True if disconnection is success</returns>
        public bool Disconnect()
        {
            bool success = true;
            // Without an open connection nothing is sent and the result is true. connectionId is
            // cleared even when the disconnect fails, so a later Connect starts fresh.
            if (connectionId != null)
            {
                try
                {
                    object[] returnValues = device.ProtocolsManager.Disconnect(_IsPhysicalRequest, connectionId, _CommunicationRequestTimeOut);
                    // ensures correct disconnection
                    success = ((string)returnValues[0] == connectionId);
                }
                catch (Exception )
                {
                    success = false;
                }

                connectionId = null;
            }

            return success;
        }

        /// <summary>
        /// This API will upload only unsigned 16 bit parameter
        /// This API accepts ushort and uint address which contains 16 bit index(high word) and 8bit subindex (lower word)
        /// For ushort parameter address value for drive holds three digit modbus address. index and sub index are
        /// is internally calculated. 
        /// </summary>
        /// <param name="parameterAddress"> 3 digit modbus address or 32 bit address containing index and subindex</param>
        /// <returns>Null if any exception occure otherwise valid unsigned 16 bit value</returns>
        public ushort? UploadUInt16Parameter(object parameterAddress)
        {
            int index;
            int subindex;

            // Only a boxed uint or ushort is accepted; any other type, such as an int, returns
            // null without a request.
            if (parameterAddress is uint)
            {
                uint tempValue = (uint)parameterAddress;
                // The high 16 bits are the index and the low 16 bits the subindex, e.g. 0x10180002
                // gives index 0x1018 and subindex 2.
                index = (int)(tempValue >> 16);
                subindex = ((int)tempValue) & 0xFFFF;
            }
            else if (parameterAddress is ushort)
            {
                ushort tempValue = (ushort)parameterAddress;
                // Example: 3011 gives index (11 / 100) + 8192 = 8192 and subindex 11 + 1 = 12;
                // 3105 gives index 8193 and subindex 6.
                index = ((tempValue - 3000) / 100) + 8192;
                subindex = (tempValue % 100) + 1;
            }
            else
            {
                return null;
            }

            return UploadUInt16Parameter(connectionId, index, subindex);
        }

        /// <summary>
        /// This function can be used to upload unsigned 16 bit valid data from provided address.
        /// This API assumes that connection id is valid
        /// </summary>
        /// <param name="connectionId">connection id</param>
        /// <param name="index">index value of parameter</param>
        /// <param name="subindex">sub index value of parameter</param>
        /// <returns>null incase of error otherwise parameter uploaded unsigned 16bit value</returns>
        public ushort? UploadUInt16Parameter(string connectionId, int index, int subindex)
        {
            ushort? returnValue = null;

            try
            {
                object[] uploadReturnValues = device.ProtocolsManager.ExecutePhysicalRequest(_UploadServiceId, connectionId, index, subindex, _CanOpenTransferType, _CommunicationRequestTimeOut);
                // Element 2 of the upload answer holds the value as hex, and its byte order is
                // switched before parsing. Any failure, including a short answer or non-hex text,
                // gives null.
                string hexValueOfParameter = ATV71Dtm.Drive.DeviceServices.Common.Tools.ServiceTools._SwitchEndian((string)uploadReturnValues[2]);
                returnValue = UInt16.Parse(hexValueOfParameter, NumberStyles.AllowHexSpecifier);
            }
            catch (Exception)
            {
                returnValue = null;
            }

            return returnValue;
        }

        #endregion
    }
}
