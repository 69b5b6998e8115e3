// Stand-in for the DTM framework's protocols manager (DD.ProtMgr) and for the ATV71 drive itself: the simulated
// drive keeps registers by Modbus address, its identification, UMAS files, CANopen objects, lock state, physical
// protocol and connection info, all from the device description; the communication services read and write it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;

namespace DD.ProtMgr.Architecture
{
    public interface IProtocolsManagerPort
    {
        string GetWorkingPhysicalProtocol();
        object[] GetUserConnectionInfoAsObjects();
        void SetUserConnectionInfo(string connectionInfo);
        object[] Connect(bool isPhysical, params object[] arguments);
        object[] Disconnect(bool isPhysical, string connectionId, int timeOut);
        bool IsInTimeout();
        object[] ExecutePhysicalRequest(string serviceId, params object[] arguments);
        object[] ExecuteCommunicationService(string serviceId, params object[] arguments);
    }

    public class SimulatedDrive
    {
        public bool Online = true;
        public string Vendor, Reference, Version, PhysicalProtocol, LockedBy, LockId;
        public XElement ConnectionInfo = new XElement("MBAddress");
        public readonly Dictionary<int, ushort> Registers = new Dictionary<int, ushort>();
        public readonly Dictionary<string, byte[]> UmasFiles = new Dictionary<string, byte[]>();
        /// <summary>CANopen objects by "index.subindex", as the hexadecimal string the SDO upload answers.</summary>
        public readonly Dictionary<string, string> CanObjects = new Dictionary<string, string>();
        /// <summary>Written functions by "function.index".</summary>
        public readonly Dictionary<string, ushort> Functions = new Dictionary<string, ushort>();
    }

    /// <summary>
    /// The communication services, each answering an array whose first item tells success:
    /// READ_PARAMETER (connection, address, length) -> the registers as hexadecimal;
    /// WRITE_PARAMETER (connection, lock, address, length, values) and WRITE_FUNCTION (connection, lock, function, index, length, values);
    /// LOCK_DEVICE (connection, state) -> the lock id; UNLOCK_DEVICE (connection, lock);
    /// UMAS_UPLOAD (connection, lock, "id1.id2.id3.id4") -> the content; READ_IDENTIFICATION (connection) -> vendor, reference, version (fails without a reference).
    /// </summary>
    public class ProtocolsManager : IProtocolsManagerPort
    {
        readonly SimulatedDrive drive;
        readonly Kernel kernel;
        int connections, locks;

        public ProtocolsManager(SimulatedDrive drive, Kernel kernel)
        {
            this.drive = drive;
            this.kernel = kernel;
        }

        public string GetWorkingPhysicalProtocol() { return drive.PhysicalProtocol; }

        public object[] GetUserConnectionInfoAsObjects()
        {
            return drive.ConnectionInfo.Attributes().Where(a => a.Name != "protocolId").Select(a => (object)a.Value).ToArray();
        }

        public void SetUserConnectionInfo(string connectionInfo)
        {
            drive.ConnectionInfo = XElement.Parse(connectionInfo);
            kernel.Record("connection info: " + connectionInfo);
        }

        public object[] Connect(bool isPhysical, params object[] arguments) { return new object[] { drive.Online ? "connection" + ++connections : null }; }
        public object[] Disconnect(bool isPhysical, string connectionId, int timeOut) { return new object[] { connectionId }; }
        public bool IsInTimeout() { return !drive.Online; }

        public object[] ExecutePhysicalRequest(string serviceId, params object[] arguments)
        {
            string value = null;
            bool found = serviceId == "CAN_SDO_UPLOAD" && arguments[0] != null && drive.CanObjects.TryGetValue(arguments[1] + "." + arguments[2], out value);
            return found ? new object[] { true, arguments[0], value } : new object[] { false };
        }

        public object[] ExecuteCommunicationService(string serviceId, params object[] arguments)
        {
            if (arguments[0] == null || !drive.Online) return new object[] { false };
            bool locked = arguments.Length > 1 && drive.LockId != null && Equals(arguments[1], drive.LockId);
            switch (serviceId)
            {
                case "READ_PARAMETER":
                    var hexa = new StringBuilder();
                    for (int address = Convert.ToInt32(arguments[1]), end = address + Convert.ToInt32(arguments[2]); address < end; address++)
                    {
                        ushort value;
                        if (!drive.Registers.TryGetValue(address, out value)) return new object[] { false };
                        hexa.Append(value.ToString("X4"));
                    }
                    return new object[] { true, hexa.ToString() };
                case "WRITE_PARAMETER":
                    if (locked) Write(drive.Registers, Convert.ToInt32(arguments[2]), (ushort[])arguments[4], "register ");
                    return new object[] { locked };
                case "WRITE_FUNCTION":
                    if (locked) drive.Functions[arguments[2] + "." + arguments[3]] = ((ushort[])arguments[5])[0];
                    if (locked) kernel.Record("drive: function " + arguments[2] + "." + arguments[3] + " = " + ((ushort[])arguments[5])[0]);
                    return new object[] { locked };
                case "LOCK_DEVICE":
                    bool free = string.IsNullOrEmpty(drive.LockedBy);
                    if (free) drive.LockId = "lock" + ++locks;
                    return new object[] { free, free ? drive.LockId : null };
                case "UNLOCK_DEVICE":
                    if (locked) drive.LockId = null;
                    return new object[] { locked };
                case "UMAS_UPLOAD":
                    byte[] content = null;
                    bool uploaded = locked && drive.UmasFiles.TryGetValue((string)arguments[2], out content);
                    return new object[] { uploaded, content };
                case "READ_IDENTIFICATION":
                    return drive.Reference == null ? new object[] { false } : new object[] { true, drive.Vendor, drive.Reference, drive.Version };
                default:
                    return new object[] { false };
            }
        }

        void Write(Dictionary<int, ushort> registers, int address, ushort[] values, string what)
        {
            for (int i = 0; i < values.Length; i++) registers[address + i] = values[i];
            kernel.Record("drive: " + what + address + " = " + string.Join(" ", values));
        }
    }
}
