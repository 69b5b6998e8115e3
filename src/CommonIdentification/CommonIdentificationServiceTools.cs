using System;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// Wraps ServiceTools for UMAS file upload and device locking for one SystemDeviceBrick.
    /// </summary>
    internal class CommonIdentificationServiceTools
    {
        #region "Constants definition"

        /// <summary>
        /// Default Umas File Name. 
        /// File may be different depending on services.
        /// </summary>
        private const string _UmasFileDefaultName = "UmasFile";
        /// <summary>
        /// Lock service identifier.
        /// </summary>
        private const string _LockDeviceServiceId = "LOCK_DEVICE";
        /// <summary>
        /// Timeout for the Modbus communication in milliseconds.
        /// </summary>
        public const int _CommunicationRequestTimeOut = 30000;
        /// <summary>
        /// Fill modbus connexion data out indexes. slave address index.
        /// </summary>
        private const int _ModbusConnectionDataSlaveAddressIndex = 0;
        /// <summary>
        /// Fill modbus connexion data out slave address default value.
        /// </summary>
        private const byte _ModbusConnectionDataSlaveAddressDefault = 0xF8;
        /// <summary>
        /// Connexion modbus result connexion id index.
        /// </summary>
        private const int _ModbusConnectionResultConnectionIdIndex = 0;
        /// <summary>
        /// Disconnection Modbus result connexion id index.
        /// </summary>
        private const int _ModbusDisconnectionResultIdIndex = 0;
        /// <summary>
        /// Obtain lock result sender id index.
        /// </summary>
        private const int _ModbusLockResultSenderIdIndex = 1;
        /// <summary>
        /// Obtain lock result result index.
        /// </summary>
        private const int _ModbusLockResultResultIndex = 0;
        /// <summary>
        /// Null lock identifier.
        /// </summary>
        private const ushort _ModbusNullLockId = 0;
        /// <summary>
        /// Configuration Id.
        /// </summary>
        private const ushort _ModbusConfigurationId = 0x0000;
        /// <summary>
        /// UNITE IDENTIFICATION. Read parameter service result read bytes index.
        /// </summary>
        private const int _ReadParameterServiceResultValueIndex = 1;
        /// <summary>
        /// Umas upload service identifier.
        /// </summary>
        private const string _UmasUploadServiceId = "UmasUpload";
        private const byte _UmasDownloadServiceIdentity1 = 0x53;
        private const byte _UmasDownloadServiceIdentity2 = 0x54;
        /// <summary>
        /// Zallanex identification return: Umas result return index.
        /// </summary>
        private const int _UmasUploadReturnResultIndex = 0;
        /// <summary>
        /// Zallanex identification return: Umas data return index.
        /// </summary>
        private const int _UmasUploadReturnDataIndex = 1;
        /// <summary>
        /// Zallanex identification return table length.
        /// </summary>
        private const int _zallanexIdentificationReturnTableLength = 3;
        /// <summary>
        /// Umas file packet size by default.
        /// </summary>
        /// <value>0x76</value>
        protected const ushort _DefaultUmasFilePacketSize = 0x76;

        #endregion

        #region Capabilities
        /// <summary>
        /// Identification of the requested UMAS Capability
        /// </summary>
        public const byte UMASCapabilities_idType = 0x00;
        /// <summary>
        /// Identification of the requested UMAS Capability
        /// </summary>
        public const byte UMASCapabilities_idSubType = 0x00;
        /// <summary>
        /// Identification of the requested UMAS Capability
        /// </summary>
        public const byte UMASCapabilities_idVersion = 0x00;
        /// <summary>
        /// Identification of the requested UMAS Capability
        /// </summary>
        public const byte UMASCapabilities_idSubVersion = 0x00;
        
        /// <summary>
        /// The capabilities reply must be exactly one byte, and that byte is read as the packet
        /// size.
        /// </summary>
        public const UInt16 UMASCapabilities_ResponseLength = 0x01;
        public const UInt16 UMASCapabilities_ResponseIndex = 0x00;
        #endregion

        #region "Class attribute definition"

        /// <summary>
        /// Com service tools.
        /// </summary>
        private readonly ServiceTools communicationServiceTools;
        /// <summary>
        /// Device that use this object
        /// </summary>
        private readonly SystemDeviceBrick device;

        public IProtocolsManagerPort ProtocolsManager { get { return device.ProtocolManager; } }

        /// <summary>
        /// Lock identifier.
        /// </summary>
        public virtual object LockId
        {
            get { return CommunicationServiceTools.UntypedLockId; }
        }

        /// <summary>
        /// Umas file packet size.
        /// </summary>
        /// <value>umasFilePacketSize</value>
        public virtual ushort UmasFilePacketSize
        {
            get { return umasFilePacketSize;}
            protected set { umasFilePacketSize = value; }
        }

        /// <summary>
        /// ZallanexIdentificationReturn length for inheritance.
        /// </summary>
        public static int _ZallanexIdentificationReturnTableLength
        {
            // Exposes the expected identification length. CommonCheckTopology only accepts a
            // three-item result from ZallanexIdentification.
            get { return _zallanexIdentificationReturnTableLength; }
        }
        #endregion

        /// <summary>
        /// Umas file packet size default value.
        /// </summary>
        /// <value>packet size = 118 bytes.</value>
        protected ushort umasFilePacketSize = _DefaultUmasFilePacketSize;
        protected ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommonIdentificationServiceTools(IDeviceBrick serviceOwner,
                                    ServiceTools communicationServiceTools)
        {
            // The cast throws if the owner is not a SystemDeviceBrick.
            device = (SystemDeviceBrick)serviceOwner;

            this.communicationServiceTools = communicationServiceTools;
        }

        #region Capabilities
        /// <summary>
        /// On a failed upload or a reply of any other length, the packet size keeps its current
        /// value, which is 0x76 (118) by default.
        /// </summary>
        internal bool RetrieveUmasCapabilities()
        {
            bool result = false;
            byte[] content;

            if(UploadUmasFile(UMASCapabilities_idType, UMASCapabilities_idSubType, UMASCapabilities_idVersion, UMASCapabilities_idSubVersion, out content))
            {
                if(content.Length == UMASCapabilities_ResponseLength)
                {
                    // The size comes from a single byte, so a value obtained here is never above
                    // 255.
                    UmasFilePacketSize = content[UMASCapabilities_ResponseIndex];
                    result = true;
                }
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Upload a Umas file.
        /// </summary>
        internal bool UploadUmasFile(byte idType, byte idSubType, byte idVersion, byte idSubVersion, out byte[] content)
        {
            ServiceTools.UmasFileDescriptor descriptorReference = new ServiceTools.UmasFileDescriptor(_UmasFileDefaultName, idType, idSubType, idVersion, idSubVersion);

            bool result = CommunicationServiceTools.UploadUmasFile(descriptorReference);
            //parameters affection with exit of method:
            content = descriptorReference.Content;

            return result;
        }

        /// <summary>
        /// Lock the device.
        /// </summary>
        internal bool LockDevice()
        {
            return CommunicationServiceTools.LockDevice(LockStates.Locked);
        }

        /// <summary>
        /// Unlock the device.
        /// </summary>
        internal bool UnlockDevice()
        {
            bool result = true;

            // Returns true without a call when nothing is locked, so calling this twice is
            // harmless.
            if (CommunicationServiceTools.DeviceIsLocked)
            {
                result = CommunicationServiceTools.UnlockDevice();
            }

            return result;
        }
    }
}
