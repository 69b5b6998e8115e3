/*
 * Gives each test its own device description, built per instance, with short helpers around it.
 * Run executes a synchronous service without init or end steps; Attribute, Get and Set resolve
 * pipe-separated paths against the kernel; Click presses private dialog controls through
 * reflection; and Recorded searches the journal by substring. The assembly attribute makes xUnit
 * run test collections one at a time.
 */
using System.Linq;
using System.Reflection;
using ParametersManager.Valorizations;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ATV71SystemCommonServices.Tests
{
    /// <summary>The shipped description, built as the host builds it, with short ways to reach it.</summary>
    public class Drive
    {
        public const string Topology = "ATV71#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|";
        public const string Environment = "ATV71#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|";
        public const string Parameters = "ATV71#DEV#Drive#DeviceModule.CD.ParameterModel|MDL#DeviceParameters|";

        /// <summary>
        /// Built in a field initializer, so each new Drive, even one reassigned mid-test, starts
        /// again from ATV71.xml.
        /// </summary>
        public readonly DeviceDescription Description = ATV71Host.Host.Create("ATV71.xml");

        public object[] Run(string serviceId, params object[] arguments)
        {
            return Description.SystemDevice.ExecuteSynchronousDeviceService(serviceId, arguments);
        }

        public IAttribute Attribute(string path) { return ElementPath.GetAttribute(path, Description.Kernel); }

        public string Get(string path) { return Attribute(path).AsString(); }

        public void Set(string path, object value) { Attribute(path).ChangeFrom(null, value); }

        /// <summary>Clicks the named controls (private fields) of a dialog box.</summary>
        public static void Click(object dialog, params string[] controls)
        {
            foreach (string name in controls)
            {
                // NonPublic finds no private fields of base classes. An unknown name gives null,
                // and GetValue then throws.
                object control = dialog.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                control.GetType().GetMethod("PerformClick").Invoke(control, null);
            }
        }

        public bool Recorded(string text) { return Description.Kernel.Journal.Any(line => line.Contains(text)); }
    }
}
