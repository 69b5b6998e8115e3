// The host's part: loads a device description through the stand-in framework, creates the services of
// ATV71SystemCommonServices for the system device, then runs the commands read from standard input.
using System;
using ParametersManager.Valorizations.Attributes;
using System.IO;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ATV71SystemCommonServices.Common;
using ATV71SystemCommonServices.ParametersManagerTools;
using ParametersManager.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;

namespace ATV71Host
{
    /// <summary>
    /// Loads a device description, builds the product's services for its system device, and then
    /// runs one command per line from standard input against them. Create instantiates each
    /// concrete Service type from the assembly that defines CommonParametersManagerServices. Main
    /// echoes each command, hands it to Run, and prints any journal entries the command added. Run
    /// treats a few keywords itself and runs any other first word as a synchronous service of the
    /// system device. The first result of a command is kept and passed back in, so a later command
    /// can use it through a "$" argument.
    /// </summary>
    public static class Host
    {
        /// <summary>Loads a description and creates every service class of the product with the system device as owner.</summary>
        public static DeviceDescription Create(string descriptionPath)
        {
            DeviceDescription description = DeviceDescription.Load(descriptionPath);
            // Abstract types, interfaces included, are filtered out; each remaining type needs a
            // constructor taking the system device, or CreateInstance throws.
            foreach (Type type in typeof(CommonParametersManagerServices).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Service).IsAssignableFrom(t)))
            {
                object service = Activator.CreateInstance(type, description.SystemDevice);
                // Only parameters-manager instances are registered here, under the name that Run's
                // "ParametersManagerServices" command looks up.
                if (service is CommonParametersManagerServices)
                {
                    ((ServicesManager)description.Kernel.ServicesManager).RegisterInternalService("ParametersManagerServices", (SynchronousService)service);
                }
            }
            return description;
        }

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ATV71Host.exe <device description> [--windows] < commands");
                // Exit code 2 means the description path was missing.
                return 2;
            }
            DeviceDescription description = Create(args[0]);
            description.FunctionsManager.ShowWindows = args.Contains("--windows");
            // The project that holds the system device: the framework starts and ends asynchronous services through it.
            var project = new DeviceBrick("Project", "Project", description.Kernel, null);
            project.SubDevices[description.SystemDevice.Id] = description.SystemDevice;
            // Only dialog, ParametersManagerServices and service commands replace this value; get,
            // set, start, stop and failing commands keep it.
            object previous = null;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Only the emptiness check uses the trimmed text, so an indented "#" line is still
                // run as a command.
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // Taking the journal count first means only entries added by this command are
                // printed, even when it throws.
                int recorded = description.Kernel.Journal.Count;
                try
                {
                    previous = Run(description, project, line.Trim(), previous);
                }
                catch (Exception e)
                {
                    Console.WriteLine("exception: " + (e.InnerException ?? e).Message);
                }
                foreach (string record in description.Kernel.Journal.Skip(recorded).ToList()) Console.WriteLine("  - " + record);
            }
            return 0;
        }

        static object Run(DeviceDescription description, DeviceBrick project, string line, object previous)
        {
            // Words are split on single spaces, so a double space yields an empty word; a missing
            // word throws, and Main prints that exception.
            string[] words = line.Split(' ');
            SystemDeviceBrick device = description.SystemDevice;
            switch (words[0])
            {
                case "start":
                    Console.WriteLine(ServiceTools._LaunchSubDevicesAsynchronousService(words[1], project, null) ? "started" : "not started");
                    return previous;
                case "stop":
                    Console.WriteLine(ServiceTools._EndSubDevicesAsynchronousService(words[1], project) ? "stopped" : "not stopped");
                    return previous;
                case "dialog":
                    return Print(description.FunctionsManager.DisplayComplexDialogBox(words[1], words.Skip(2).ToArray()));
                case "ParametersManagerServices":
                    // Layout is "ParametersManagerServices <PMServicesType name> <attribute path>
                    // [text]"; the optional text is rejoined with spaces, or null when absent.
                    IAttribute related = ElementPath.GetAttribute(words[2], description.Kernel);
                    if (related == null) Console.WriteLine("no such attribute");
                    else return Print(description.Kernel.ServicesManager.ExecuteInternalService(words[0], new object[] {
                        Enum.Parse(typeof(PMServicesType), words[1]), related, words.Length > 3 ? string.Join(" ", words.Skip(3)) : null }));
                    return previous;
                case "get":
                case "set":
                    // For "set a.b 5" the path runs from index 4 to the last space, giving "a.b",
                    // and the value is the last word "5"; a get path may contain spaces.
                    string path = words[0] == "get" ? line.Substring(4) : line.Substring(4, line.LastIndexOf(' ') - 4);
                    IAttribute attribute = ElementPath.GetAttribute(path, description.Kernel);
                    if (attribute == null) Console.WriteLine("no such attribute");
                    else if (words[0] == "set" && !attribute.ChangeFromString(null, words.Last())) Console.WriteLine("value refused");
                    else Console.WriteLine(Kernel.Format(attribute.AsObject()));
                    return previous;
            }
            // For "Svc $ @cfg.txt x" the arguments become the previous result, the contents of
            // cfg.txt, and "x".
            object[] arguments = words.Skip(1).Select(w => w == "$" ? previous : w.StartsWith("@") ? File.ReadAllText(w.Substring(1)) : (object)w).ToArray();
            // The shallow copy lets the loop below report any slot the service replaced in the
            // arguments array.
            object[] given = (object[])arguments.Clone();
            // Init and End bracket the execution, so a call that throws skips End.
            device.InitSynchronousDeviceService(words[0]);
            object[] results = device.ExecuteSynchronousDeviceService(words[0], arguments);
            device.EndSynchronousDeviceService(words[0]);
            object first = Print(results);
            for (int i = 0; i < arguments.Length; i++)
            {
                // Argument numbers count from 1, matching the word after the service name.
                if (!Equals(arguments[i], given[i])) Console.WriteLine("argument " + (i + 1) + ": " + Describe(arguments[i]));
            }
            return first;
        }

        /// <summary>Prints the results and answers the first.</summary>
        static object Print(object[] results)
        {
            // Null results print nothing and give null.
            for (int i = 0; results != null && i < results.Length; i++) Console.WriteLine("result " + (i + 1) + ": " + Describe(results[i]));
            return results != null && results.Length > 0 ? results[0] : null;
        }

        static string Describe(object value)
        {
            var structure = value as DeviceStructure;
            // Any value that is not a DeviceStructure goes through Kernel.Format.
            if (structure == null) return Kernel.Format(value);
            // Each configuration adds an indented line listing its files as key=value pairs.
            return "DeviceStructure DeviceID=" + structure.DeviceID + " Slot=" + structure.Slot + " CompatibilityData=" + structure.CompatibilityData
                + string.Concat(structure.Configuration.Select(c => "\n  configuration " + c.ConfigName + ": "
                    + string.Join(", ", c.ConfigFiles.Select(f => f.Key + "=" + f.Value))));
        }
    }
}
