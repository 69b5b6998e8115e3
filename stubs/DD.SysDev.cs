// Stand-in for the DTM framework's DD.SysDev: device bricks (system device, drive and option sub-devices, run their
// services by id) and the framework service bases the product fills (topology, printing, modules to load, channels,
// authorization, identification update, input services), plus the loader's DeviceStructure. Plain, computed from the
// device description and from what was written to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using GUIManager.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;

namespace DD.SysDev.Architecture
{
    public interface IDeviceBrick : IServiceOwner
    {
        string DeviceId { get; }
        IParametersManagerPort ParametersManager { get; }
        Dictionary<string, IDeviceBrick> SubDevices { get; }
        IDeviceBrick ParentDevice { get; }
        bool SynchronousServiceExists(string serviceId);
        bool AsynchronousServiceExists(string serviceId);
        bool InitSynchronousDeviceService(string serviceId);
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
        void EndSynchronousDeviceService(string serviceId);
        bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] arguments);
        bool StopAsynchronousDeviceService(string serviceId);
    }

    public class DeviceBrick : IDeviceBrick
    {
        readonly Dictionary<string, Service> services = new Dictionary<string, Service>();

        public DeviceBrick(string id, string deviceId, IKernel kernel, IDeviceBrick parent)
        {
            Id = id;
            DeviceId = deviceId;
            Kernel = kernel;
            ParentDevice = parent;
        }

        public string Id { get; }
        public string DeviceId { get; }
        public IKernel Kernel { get; }
        public IDeviceBrick ParentDevice { get; }
        public Dictionary<string, IDeviceBrick> SubDevices { get; } = new Dictionary<string, IDeviceBrick>();
        public ParametersManagerBrick ParametersManagerBrick { get; set; }
        public IParametersManagerPort ParametersManager { get { return ParametersManagerBrick == null ? null : ParametersManagerBrick.parameterManagerPort; } }
        public ParametersManagerBrick extraDataParametersManager;
        public ParametersManagerBrick ExtraDataParametersManager { get { return extraDataParametersManager; } }
        public FunctionsManagerBrick functionManager;
        public GUIManagerBrick guiManager;
        public IProtocolsManagerPort ProtocolsManager { get; set; }
        public IProtocolsManagerPort ProtocolManager { get { return ProtocolsManager; } }
        public IEnumerable<Service> Services { get { return services.Values; } }
        public bool IsInSynchroMode { get { return ApplicativeState("IsInSynchroMode"); } }

        /// <summary>A Boolean of the extra data's ApplicativeStates (false when absent).</summary>
        public bool ApplicativeState(string name)
        {
            IAttribute state = extraDataParametersManager == null ? null : extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#" + name);
            return state != null && state.AsBoolean();
        }

        public void RegisterService(Service service) { services[service.Id] = service; }
        T Get<T>(string serviceId) where T : Service { Service service; return services.TryGetValue(serviceId, out service) ? service as T : null; }
        public bool SynchronousServiceExists(string serviceId) { return Get<SynchronousService>(serviceId) != null; }
        public bool AsynchronousServiceExists(string serviceId) { return Get<AsynchronousService>(serviceId) != null; }
        public bool InitSynchronousDeviceService(string serviceId) { return Get<SynchronousService>(serviceId).BeforeExecute(); }
        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments) { return Get<SynchronousService>(serviceId).Execute(arguments); }
        public void EndSynchronousDeviceService(string serviceId) { Get<SynchronousService>(serviceId).EndExecute(); }
        public bool ExecuteAsynchronousDeviceService(string serviceId, IAsynchronousServiceLauncher launcher, object[] arguments) { return Get<AsynchronousService>(serviceId).Start(launcher, arguments); }
        public bool StopAsynchronousDeviceService(string serviceId) { return Get<AsynchronousService>(serviceId).Stop(); }
    }

    public class SystemDeviceBrick : DeviceBrick
    {
        public SystemDeviceBrick(string id, IKernel kernel) : base(id, kernel.DomainId, kernel, null) { }

        public bool TopologyCreated { get { return ApplicativeState("TopologyCreated"); } }
        public bool IsPS3FDT() { return ApplicativeState("IsPS3Fdt"); }
    }
}

namespace DD.SysDev.System
{
    using DD.SysDev.Architecture;
    using global::System.Globalization;

    public enum CompatibilityTestResult { eCompatibilityOK, eCompatibilityKO }

    public class LoaderConfigWrapper
    {
        public string ConfigName { get; set; }
        public Dictionary<string, string> ConfigFiles { get; } = new Dictionary<string, string>();
    }

    public class DeviceStructure
    {
        public List<LoaderConfigWrapper> Configuration { get; } = new List<LoaderConfigWrapper>();
        public string DeviceID { get; set; }
        public string Slot { get; set; }
        public string CompatibilityData { get; set; }
    }

    public static class HexaTool
    {
        public static string ByteArrayToHexaString(byte[] content) { return string.Concat(content.Select(b => b.ToString("X2"))); }

        public static byte[] HexaStringToByteArray(string hexa)
        {
            return Enumerable.Range(0, hexa.Length / 2).Select(i => byte.Parse(hexa.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
        }
    }

    /// <summary>Runs the product's hooks around a topology update (arguments: unloaded, then loaded devices).</summary>
    public abstract class TopologyService : SynchronousService
    {
        protected TopologyService(IServiceOwner serviceOwner) : base("TopologyService", serviceOwner) { }

        protected abstract void BeforeTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices);
        protected abstract void AfterTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices);

        protected override object[] DoExecute(params object[] arguments)
        {
            var unloaded = arguments.ElementAtOrDefault(0) as Dictionary<string, string> ?? new Dictionary<string, string>();
            var loaded = arguments.ElementAtOrDefault(1) as Dictionary<string, string> ?? new Dictionary<string, string>();
            BeforeTopologyUpdate(unloaded, loaded);
            AfterTopologyUpdate(unloaded, loaded);
            return new object[] { true };
        }
    }

    public class TopologyDescriptor
    {
        public TopologyDescriptor(string name, string value, string color = null)
        {
            Name = name;
            Value = value;
            Color = color;
        }

        public string Name { get; }
        public string Value { get; }
        public string Color { get; }
    }

    /// <summary>Lays the product's topology descriptors and images out as an XML table to print.</summary>
    public abstract class GetTopologyTableToPrint : SynchronousService
    {
        protected IConfiguration m_topologyConfig;

        protected GetTopologyTableToPrint(IDeviceBrick serviceOwner) : base("GetTopologyTableToPrint", serviceOwner)
        {
            m_topologyConfig = serviceOwner.ParametersManager.GetModel("Topology").GetConfiguration("System_Current");
        }

        protected abstract IList<TopologyDescriptor> TopologyDescriptors { get; }
        protected abstract string BrandImagePath { get; }
        protected abstract string DriveImagePath { get; }

        protected virtual string GetXmlDataTable()
        {
            return new XElement("TopologyTable", new XAttribute("brandImage", BrandImagePath), new XAttribute("driveImage", DriveImagePath),
                TopologyDescriptors.Select(d => new XElement("Row", new XAttribute("name", d.Name), new XAttribute("value", d.Value ?? string.Empty),
                    new XAttribute("color", d.Color ?? string.Empty)))).ToString();
        }

        protected override object[] DoExecute(params object[] arguments) { return new object[] { GetXmlDataTable() }; }
    }

    public abstract class GetModbusTCPChannels : SynchronousService
    {
        protected GetModbusTCPChannels(IServiceOwner serviceOwner) : base("GetModbusTCPChannels", serviceOwner) { }
    }

    public class TopologyParameter
    {
        public TopologyParameter(string path, List<string> values) { Path = path; Values = values; }

        public string Path { get; }
        public List<string> Values { get; }
    }

    public class TopologyConfiguration
    {
        public TopologyConfiguration(IEnumerable parameters) { Parameters = parameters.Cast<TopologyParameter>().ToList(); }

        public List<TopologyParameter> Parameters { get; }
    }

    public class TopologyModule
    {
        public TopologyModule(string id, string moduleToLoadPath, TopologyConfiguration configuration)
        {
            Id = id;
            ModuleToLoadPath = moduleToLoadPath;
            Configuration = configuration;
        }

        public string Id { get; }
        public string ModuleToLoadPath { get; }
        public TopologyConfiguration Configuration { get; }
    }

    /// <summary>
    /// Answers the registered modules whose parameters match the temporary topology (each value against its patterns,
    /// '*' as wildcard) and writes each one's id to its DeviceModuleToLoad attribute.
    /// </summary>
    public abstract class GetDevicesModulesToLoad : SynchronousService
    {
        protected readonly IDeviceBrick systemDevice;
        protected readonly List<TopologyModule> topologyModulesList = new List<TopologyModule>();

        protected GetDevicesModulesToLoad(IDeviceBrick serviceOwner) : base("GetDevicesModulesToLoad", serviceOwner)
        {
            systemDevice = serviceOwner;
            RegisterTopologyData();
        }

        protected abstract void RegisterTopologyData();

        protected override object[] DoExecute(params object[] arguments)
        {
            var modules = new List<string>();
            foreach (TopologyModule module in topologyModulesList)
            {
                if (module.Configuration.Parameters.All(p => Matches(systemDevice.ParametersManager.GetAttribute(p.Path), p.Values)))
                {
                    modules.Add(module.Id);
                    IAttribute moduleToLoad = systemDevice.ParametersManager.GetAttribute(module.ModuleToLoadPath);
                    if (moduleToLoad != null) moduleToLoad.ChangeFrom(this, module.Id);
                }
            }
            return new object[] { modules };
        }

        static bool Matches(IAttribute attribute, List<string> patterns)
        {
            return attribute != null && patterns.Any(p => Regex.IsMatch(attribute.AsString(), "^" + Regex.Escape(p).Replace("\\*", ".*") + "$"));
        }
    }

    public delegate ServiceResult AddCustomizedServiceAutorization(string serviceId, params object[] serviceArgs);

    /// <summary>
    /// Answers whether the service whose id is the first argument may run: Ok unless the product registered a check for it.
    /// The drive states come from the extra data (Environment, States, DriveStates).
    /// </summary>
    public abstract class CheckIsServiceAuthorized : SynchronousService
    {
        readonly Dictionary<string, AddCustomizedServiceAutorization> checks = new Dictionary<string, AddCustomizedServiceAutorization>();
        protected readonly SystemDeviceBrick systemDevice;
        protected IAttribute motorRunning, currentInjection, autotuneRunning, forcedLocal, inFault, isControlPanelActive, deviceControledByPS3, localModeForced;

        protected CheckIsServiceAuthorized(IArchitectureElement serviceOwner) : base("CheckIsServiceAuthorized", serviceOwner)
        {
            systemDevice = (SystemDeviceBrick)serviceOwner;
            Func<string, IAttribute> state = name => systemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#DriveStates|ATB#" + name);
            motorRunning = state("MotorRunning");
            currentInjection = state("CurrentInjection");
            autotuneRunning = state("AutotuneRunning");
            forcedLocal = state("ForcedLocal");
            inFault = state("InFault");
            isControlPanelActive = state("ControlPanelActive");
            deviceControledByPS3 = state("ControledByPS3");
            localModeForced = state("LocalModeForced");
        }

        protected void AddCustomizedServiceAutorization(string serviceId, AddCustomizedServiceAutorization check) { checks[serviceId] = check; }

        protected override object[] DoExecute(params object[] arguments)
        {
            string serviceId = (string)arguments[0];
            AddCustomizedServiceAutorization check;
            return new object[] { checks.TryGetValue(serviceId, out check) ? check(serviceId, arguments.Skip(1).ToArray()) : ServiceResult.Ok };
        }
    }

    /// <summary>A service that decodes its parameters, executes and encodes its result.</summary>
    public abstract class InputService : SynchronousService
    {
        protected InputService(string serviceId, DeviceBrick serviceOwner) : base(serviceId, serviceOwner) { }

        protected abstract object[] DecodeParameters(object[] parameters);
        protected abstract object[] ExecuteService(object[] parameters);
        protected abstract object[] EncodeResult(object[] parameters);
        protected override object[] DoExecute(params object[] arguments) { return EncodeResult(ExecuteService(DecodeParameters(arguments))); }
    }

    /// <summary>Updates the topology data from the connected device; whether the topology matches comes from the extra data.</summary>
    public abstract class UpdateTopologyFromPhysical : SynchronousService
    {
        protected readonly DeviceBrick systemDevice;
        protected readonly IParametersManagerPort parametersManager;

        protected UpdateTopologyFromPhysical(string serviceId, IDeviceBrick serviceOwner) : base(serviceId, serviceOwner)
        {
            systemDevice = (DeviceBrick)serviceOwner;
            parametersManager = serviceOwner.ParametersManager;
        }

        protected bool IsTopologyMatch { get { return systemDevice.ApplicativeState("IsTopologyMatch"); } }
        public abstract bool UpdateTopologyData(object[] updateTopoArguments);
        protected override object[] DoExecute(params object[] arguments) { return new object[] { UpdateTopologyData(arguments) }; }
    }
}
