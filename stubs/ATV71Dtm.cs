// Stand-in for the ATV71 drive DTM's communication tools (ATV71Dtm.Drive.DeviceServices: ServiceTools and its Modbus
// forms, lock states, configuration tools, the synchronized asynchronous loop base, the drive's own Monitoring service),
// the option-board DTM's tools (RsxDtm.OB.DeviceServices) and ATV71CommonMessageBox. They reach the simulated drive only
// through the protocols manager's communication services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Parameters;

namespace ATV71Dtm.Drive.DeviceServices.Common.Tools
{
    public enum LockStates { Read, Write, Locked, TL_LOCK_OPERATION_CRITICAL }

    /// <summary>Connection, lock, register and UMAS file access to the drive of a device.</summary>
    public abstract class ServiceTools
    {
        /// <summary>The kernels (domains) whose last connection failed.</summary>
        static readonly HashSet<IKernel> communicationLoss = new HashSet<IKernel>();
        readonly IDeviceBrick device;

        protected ServiceTools(string serviceId, IDeviceBrick device)
        {
            ServiceId = serviceId;
            this.device = device;
        }

        public string ServiceId { get; }
        public IProtocolsManagerPort ProtocolsManager { get { return ((DeviceBrick)device).ProtocolsManager; } }
        public string ConnectionId { get; private set; }
        public bool IsConnected { get { return ConnectionId != null; } }
        public object UntypedLockId { get; private set; }
        public bool DeviceIsLocked { get { return UntypedLockId != null; } }
        public bool HasGlobalCommunicationLoss { get { lock (communicationLoss) return communicationLoss.Contains(device.Kernel); } }

        public static void _ResetGlobalCommunicationLoss(IKernel kernel) { lock (communicationLoss) communicationLoss.Remove(kernel); }

        /// <summary>Swaps the bytes of a hexadecimal string ("4700" gives "0047").</summary>
        public static string _SwitchEndian(string hexa)
        {
            return string.Concat(Enumerable.Range(0, hexa.Length / 2).Reverse().Select(i => hexa.Substring(2 * i, 2)));
        }

        public bool Connect()
        {
            if (!IsConnected)
            {
                ConnectionId = (string)ProtocolsManager.Connect(false, ProtocolsManager.GetUserConnectionInfoAsObjects())[0];
                lock (communicationLoss)
                {
                    if (IsConnected) communicationLoss.Remove(device.Kernel);
                    else communicationLoss.Add(device.Kernel);
                }
            }
            return IsConnected;
        }

        public void Disconnect()
        {
            if (IsConnected) ProtocolsManager.Disconnect(false, ConnectionId, 30000);
            ConnectionId = null;
        }

        public bool LockDevice(LockStates state)
        {
            object[] answer = ProtocolsManager.ExecuteCommunicationService("LOCK_DEVICE", ConnectionId, state);
            if ((bool)answer[0]) UntypedLockId = answer[1];
            return (bool)answer[0];
        }

        public bool UnlockDevice()
        {
            bool unlocked = (bool)ProtocolsManager.ExecuteCommunicationService("UNLOCK_DEVICE", ConnectionId, UntypedLockId)[0];
            UntypedLockId = null;
            return unlocked;
        }

        public bool UploadUmasFile(UmasFileDescriptor descriptor)
        {
            object[] answer = ProtocolsManager.ExecuteCommunicationService("UMAS_UPLOAD", ConnectionId, UntypedLockId, descriptor.FileId);
            descriptor.Content = answer.Length > 1 ? (byte[])answer[1] : null;
            return (bool)answer[0];
        }

        /// <summary>Reads consecutive registers; null when the drive does not answer.</summary>
        protected ushort[] ReadRegisters(ushort address, int count)
        {
            object[] answer = ProtocolsManager.ExecuteCommunicationService("READ_PARAMETER", ConnectionId, address, count, 30000);
            if (!(bool)answer[0]) return null;
            string hexa = (string)answer[1];
            return Enumerable.Range(0, count).Select(i => ushort.Parse(hexa.Substring(4 * i, 4), NumberStyles.HexNumber)).ToArray();
        }

        static ushort Address(IParameter parameter) { return ushort.Parse(parameter.GetAttribute("mbAddress").AsString(), CultureInfo.InvariantCulture); }

        /// <summary>The drive's value of a parameter (at its mbAddress), null when it cannot be read.</summary>
        public object ReadFunction(IParameter parameter)
        {
            ushort[] value = ReadRegisters(Address(parameter), 1);
            return value == null ? (object)null : value[0];
        }

        public bool WriteFunction(IParameter parameter, ushort value)
        {
            return (bool)ProtocolsManager.ExecuteCommunicationService("WRITE_PARAMETER", ConnectionId, UntypedLockId, Address(parameter), 1, new[] { value }, 30000)[0];
        }

        public class UmasFileDescriptor
        {
            public UmasFileDescriptor(string name, byte idType, byte idSubType, byte idVersion, byte idSubVersion)
            {
                Name = name;
                FileId = idType + "." + idSubType + "." + idVersion + "." + idSubVersion;
            }

            public string Name { get; }
            public string FileId { get; }
            public byte[] Content { get; set; }
        }
    }

    public static class ConfigurationTools
    {
        public enum ConfigurationId { Conf0, Conf1, Conf2 }

        /// <summary>The configuration the drive runs: its CNFS parameter.</summary>
        public static ConfigurationId _GetDriveActiveConfiguration(ServiceTools tools, IParametersManagerPort parametersManager)
        {
            bool wasConnected = tools.IsConnected;
            try
            {
                object value = tools.Connect() ? tools.ReadFunction((IParameter)parametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#CNFS")) : null;
                return value == null ? ConfigurationId.Conf0 : (ConfigurationId)(ushort)value;
            }
            finally
            {
                if (!wasConnected) tools.Disconnect();
            }
        }

        /// <summary>Saves the drive's configuration in its EEPROM (CMI = 2).</summary>
        public static bool _SaveCurrentConfigurationInEeprom(ServiceTools tools, IParametersManagerPort parametersManager)
        {
            return tools.WriteFunction((IParameter)parametersManager.GetElement("MDL#DeviceParameters|CFG#RAM|PRM#CMI"), 2);
        }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools
{
    using ATV71Dtm.Drive.DeviceServices.Common.Tools;

    public class ServiceToolsModbus : ServiceTools
    {
        public ServiceToolsModbus(string serviceId, IDeviceBrick device) : base(serviceId, device) { }
    }

    public class ServiceToolsModbusATV71 : ServiceToolsModbus
    {
        public ServiceToolsModbusATV71(string serviceId, IDeviceBrick device) : base(serviceId, device) { }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Common.Connect
{
    public abstract class SynchronizedModeAsynchronousServiceLoopBase : AsynchronousService
    {
        protected SynchronizedModeAsynchronousServiceLoopBase(string serviceId, IDeviceBrick serviceOwner) : base(serviceId, serviceOwner) { }
    }
}

namespace ATV71Dtm.Drive.DeviceServices.Monitoring
{
    using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;

    /// <summary>The drive's own Monitoring service: refreshes the values of the RAM parameters from the drive.</summary>
    public class DriveMonitoring : SynchronousService
    {
        readonly ServiceToolsModbusATV71 tools;
        readonly IDeviceBrick drive;

        public DriveMonitoring(IDeviceBrick drive) : base("Monitoring", drive)
        {
            this.drive = drive;
            tools = new ServiceToolsModbusATV71("Monitoring", drive);
        }

        public override bool BeforeExecute() { return tools.Connect(); }
        public override void EndExecute() { tools.Disconnect(); }

        protected override object[] DoExecute(params object[] arguments)
        {
            int refreshed = 0;
            foreach (IParameter parameter in drive.ParametersManager.GetModel("DeviceParameters").GetConfiguration("RAM").GetParameters())
            {
                object value = parameter.GetAttribute("mbAddress") == null ? null : tools.ReadFunction(parameter);
                if (value != null && parameter.GetAttribute("Value").ChangeFrom(this, value)) refreshed++;
            }
            return new object[] { refreshed };
        }
    }
}

namespace RsxDtm.OB.DeviceServices
{
    using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;

    public class OBServiceTools : ServiceToolsModbus
    {
        public OBServiceTools(IServiceOwner owner) : base("OBServiceTools", (IDeviceBrick)owner) { }

        public bool ConnectForATVIMC() { return Connect(); }
        public ushort[] ReadMultipleParameters(ushort address, ushort count) { return ReadRegisters(address, count); }
    }
}

namespace ATV71CommonMessageBox
{
    public static class CommonMessageBox
    {
        public static void ShowInformation(string title, string text, IKernel kernel)
        {
            kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(kernel.DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions")
                .DisplayMessageDialogBox(new MsgConf(MsgIco.Information, MsgStyle.Message, MsgBt.Ok, title), new List<string> { text });
        }
    }
}
