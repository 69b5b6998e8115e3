// Stand-in for the DTM framework's ArchitectureLayer: the kernel (domain id, elements provider, services manager,
// files manager, data folders), the service bases and the journal where the stand-ins record what a user would see
// (notified errors and events, functional properties, messages and dialog boxes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ArchitectureLayer.Architecture
{
    using ArchitectureLayer.Services;

    public interface IArchitectureElement
    {
        string Id { get; }
        IKernel Kernel { get; }
    }

    public interface IKernel
    {
        string DomainId { get; }
        ElementsProvider ElementsProvider { get; }
        IServicesManager ServicesManager { get; }
        FilesManager FilesManager { get; }
        string GetFullAbsoluteDataPath(IArchitectureElement element, string relativePath);
    }

    public class ElementsProvider
    {
        readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        public void Register(string id, object element) { elements[id] = element; }

        public object GetElement(string id)
        {
            object element;
            return elements.TryGetValue(id, out element) ? element : null;
        }

        public T GetElement<T>(string id) where T : class { return GetElement(id) as T; }
    }

    public class FilesManager
    {
        public Stream OpenRead(string path) { return File.OpenRead(path); }
    }

    public class Kernel : IKernel
    {
        public Kernel(string domainId)
        {
            DomainId = domainId;
            ServicesManager = new ServicesManager(this);
        }

        public string DomainId { get; }
        public ElementsProvider ElementsProvider { get; } = new ElementsProvider();
        public IServicesManager ServicesManager { get; }
        public FilesManager FilesManager { get; } = new FilesManager();
        /// <summary>The data folder of each element, by element id.</summary>
        public readonly Dictionary<string, string> DataFolders = new Dictionary<string, string>();
        /// <summary>What the stand-ins recorded, in order.</summary>
        public readonly List<string> Journal = new List<string>();

        public void Record(string line)
        {
            lock (Journal) Journal.Add(line);
        }

        /// <summary>A value as the journal and the host print it: lists item by item.</summary>
        public static string Format(object value)
        {
            if (value == null) return "null";
            if (value is string) return (string)value;
            if (value is System.Collections.IEnumerable) return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(Format)) + "]";
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public string GetFullAbsoluteDataPath(IArchitectureElement element, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(DataFolders[element.Id], relativePath));
        }
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultServiceAttribute : System.Attribute
    {
        public DefaultServiceAttribute(bool isDefault) { IsDefault = isDefault; }

        public bool IsDefault { get; }
    }
}

namespace ArchitectureLayer.Services
{
    using ArchitectureLayer.Architecture;

    public enum ErrorLevel { Information, Warning, Unblocking, Error, Critical }

    public enum ServiceResult { Ok, ODT }

    public interface IServiceOwner : IArchitectureElement
    {
        void RegisterService(Service service);
    }

    public interface IAsynchronousServiceLauncher
    {
    }

    public interface IServicesManager
    {
        void NotifyError(ErrorLevel level, string message);
        void NotifyEvent(string eventId, string data);
        bool SynchronousServiceRegistered(string serviceId);
        object[] ExecuteInternalService(string serviceId, object[] arguments);
    }

    public class ServicesManager : IServicesManager
    {
        readonly Kernel kernel;
        readonly Dictionary<string, SynchronousService> internalServices = new Dictionary<string, SynchronousService>();

        public ServicesManager(Kernel kernel) { this.kernel = kernel; }

        public void RegisterInternalService(string serviceId, SynchronousService service) { internalServices[serviceId] = service; }
        public void NotifyError(ErrorLevel level, string message) { kernel.Record("error " + level + ": " + message); }
        public void NotifyEvent(string eventId, string data) { kernel.Record("event " + eventId + ": " + data); }
        public bool SynchronousServiceRegistered(string serviceId) { return internalServices.ContainsKey(serviceId); }

        public object[] ExecuteInternalService(string serviceId, object[] arguments)
        {
            return internalServices[serviceId].Execute(arguments);
        }
    }

    /// <summary>A service registers with its owner when it is built; the owner runs it by id.</summary>
    public abstract class Service
    {
        protected readonly IServiceOwner owner;
        protected IKernel kernel;

        protected Service(string serviceId, IArchitectureElement serviceOwner)
        {
            Id = serviceId;
            owner = (IServiceOwner)serviceOwner;
            kernel = owner.Kernel;
            owner.RegisterService(this);
        }

        public string Id { get; }
        public IServiceOwner Owner { get { return owner; } }
    }

    public abstract class SynchronousService : Service
    {
        protected SynchronousService(string serviceId, IArchitectureElement serviceOwner) : base(serviceId, serviceOwner) { }

        public virtual bool BeforeExecute() { return true; }
        public object[] Execute(params object[] arguments) { return DoExecute(arguments); }
        public virtual void EndExecute() { }
        protected abstract object[] DoExecute(params object[] arguments);
    }

    /// <summary>Runs DoOneStep on its own thread, waiting between steps, until it is stopped.</summary>
    public abstract class AsynchronousService : Service
    {
        readonly ManualResetEvent stopped = new ManualResetEvent(false);
        Thread thread;
        int waitTime = 1000;

        protected AsynchronousService(string serviceId, IArchitectureElement serviceOwner) : base(serviceId, serviceOwner) { }

        public bool IsRunning { get { return thread != null && thread.IsAlive; } }
        public virtual bool BeforeRun(params object[] arguments) { return true; }
        public virtual object[] AfterRun(bool interupted, params object[] arguments) { return new object[0]; }
        protected abstract void DoOneStep();
        protected void ChangeWaitTime(int milliseconds) { waitTime = milliseconds; }

        public bool Start(IAsynchronousServiceLauncher launcher, object[] arguments)
        {
            if (IsRunning || !BeforeRun(arguments ?? new object[0])) return false;
            stopped.Reset();
            thread = new Thread(() =>
            {
                do { DoOneStep(); } while (!stopped.WaitOne(waitTime));
                AfterRun(true, arguments ?? new object[0]);
            }) { IsBackground = true };
            thread.Start();
            return true;
        }

        public bool Stop()
        {
            stopped.Set();
            return thread == null || thread.Join(10000);
        }
    }
}
