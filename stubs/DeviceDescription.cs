// Stand-in for the DTM framework's loading of a domain: reads one device description (XML) into the kernel, the
// system device with its parameter and extra-data models, its sub-devices (the drive, whose parameters manager is
// the PS2 port, and its option boards), the services of other DTMs they carry, and the simulated drive.
// Description format: see example/ATV71.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Monitoring;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using GUIManager.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using Ps2ParametersManager;

namespace DD.SysDev.Architecture
{
    /// <summary>A service of another DTM or of the container: answers what the description gives it.</summary>
    public class AnsweringService : SynchronousService
    {
        readonly string answer;

        public AnsweringService(string serviceId, IServiceOwner owner, string answer) : base(serviceId, owner) { this.answer = answer; }

        protected override object[] DoExecute(params object[] arguments) { return new object[] { answer }; }
    }

    public class DeviceDescription
    {
        static readonly string[] notAttributes = { "id", "template", "type", "enum" };
        GUIManagerBrick guiManager;
        ProtocolsManager protocolsManager;

        public Kernel Kernel { get; private set; }
        public SystemDeviceBrick SystemDevice { get; private set; }
        public FunctionsManagerBrick FunctionsManager { get; private set; }
        public SimulatedDrive Drive { get; private set; }

        public static DeviceDescription Load(string path)
        {
            XElement root = XElement.Load(path);
            var description = new DeviceDescription { Kernel = new Kernel((string)root.Attribute("id")), Drive = LoadDrive(root.Element("Drive")) };
            Kernel kernel = description.Kernel;
            description.FunctionsManager = new FunctionsManagerBrick(kernel);
            kernel.ElementsProvider.Register(kernel.DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions", description.FunctionsManager);
            foreach (XElement dialog in root.Elements("Dialog"))
            {
                string answer = (string)dialog.Attribute("answer");
                int number;
                description.FunctionsManager.Answers[(string)dialog.Attribute("name")] = new object[] { int.TryParse(answer, out number) ? (object)number : answer };
            }
            description.guiManager = new GUIManagerBrick(kernel);
            description.protocolsManager = new ProtocolsManager(description.Drive, kernel);
            description.SystemDevice = (SystemDeviceBrick)description.LoadDevice(root.Element("SystemDevice"), null);
            foreach (XElement service in root.Elements("InternalService"))
            {
                string id = (string)service.Attribute("id");
                ((ServicesManager)kernel.ServicesManager).RegisterInternalService(id, new AnsweringService(id, description.SystemDevice, (string)service.Attribute("answer")));
            }
            return description;
        }

        DeviceBrick LoadDevice(XElement element, DeviceBrick parent)
        {
            string id = (string)element.Attribute("id"), brickId;
            DeviceBrick device;
            if (parent == null)
            {
                string path = Kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule";
                device = new SystemDeviceBrick(path, Kernel);
                brickId = path + ".CD.ParameterModel";
                device.extraDataParametersManager = LoadBrick(element.Element("ExtraData"), path + ".CD.ExtraData.ParameterModel", false);
            }
            else
            {
                string path = parent is SystemDeviceBrick ? Kernel.DomainId + "#DEV#" + id : parent.Id + "$DEV#" + id;
                device = new DeviceBrick(path, id, Kernel, parent);
                brickId = path + "#DeviceModule.CD.ParameterModel";
                parent.SubDevices[id] = device;
            }
            device.ParametersManagerBrick = LoadBrick(element.Element("ParameterModel"), brickId, (bool?)element.Attribute("ps2") == true);
            device.functionManager = FunctionsManager;
            device.guiManager = guiManager;
            device.ProtocolsManager = protocolsManager;
            Kernel.DataFolders[device.Id] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)element.Attribute("dataFolder") ?? ".");
            foreach (XElement service in element.Elements("Service"))
            {
                if (service.Attribute("answer") == null) new DriveMonitoring(device);
                else new AnsweringService((string)service.Attribute("id"), device, (string)service.Attribute("answer"));
            }
            foreach (XElement subDevice in element.Elements("Device")) LoadDevice(subDevice, device);
            return device;
        }

        ParametersManagerBrick LoadBrick(XElement element, string id, bool ps2)
        {
            if (element == null) return null;
            ParametersManagerBrick brick = ps2 ? new Ps2ParametersManagerPort(id) : new ParametersManagerBrick(id);
            foreach (XElement model in element.Elements("Model"))
            {
                var node = new ModelNode("Model", (string)model.Attribute("id"), null, brick);
                brick.Models.Add(node);
                LoadNodes(model, node, brick);
            }
            Kernel.ElementsProvider.Register(id, brick);
            return brick;
        }

        static void LoadNodes(XElement element, ModelNode parent, ParametersManagerBrick brick)
        {
            foreach (XElement child in element.Elements())
            {
                string id = (string)child.Attribute("id");
                switch (child.Name.LocalName)
                {
                    case "Attribute":
                        parent.Attributes.Add(NewAttribute(child, id, (string)child.Attribute("type"), (string)child.Attribute("value"), parent, brick));
                        break;
                    case "File":
                        var ps2 = brick as Ps2ParametersManagerBrick;
                        if (ps2 != null) ps2.SetActiveConfiguration((Ps2ParametersManagerBrick.eConfId)Enum.Parse(typeof(Ps2ParametersManagerBrick.eConfId), (string)child.Attribute("conf")));
                        parent.SetFileContent((string)child.Attribute("name"), (string)child.Attribute("version"), Numbers(child.Attribute("bytes")).Select(b => (byte)b).ToArray());
                        if (ps2 != null) ps2.SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId.DefaultConfId);
                        break;
                    default:
                        var node = new ModelNode(child.Name.LocalName, id, parent, brick)
                        {
                            TemplateId = (string)child.Attribute("template") ?? string.Empty,
                            GroupConfiguration = (string)child.Attribute("conf"),
                            GroupParameters = ((string)child.Attribute("params") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        };
                        if (node.Kind == "Parameter")
                        {
                            string type = (string)child.Attribute("type") ?? "String";
                            foreach (XAttribute attribute in child.Attributes().Where(a => !notAttributes.Contains(a.Name.LocalName)))
                            {
                                string name = attribute.Name.LocalName;
                                node.Attributes.Add(NewAttribute(child, name, name == "Value" ? type : name == "IsDifferentFromValue" ? "Boolean"
                                    : name.EndsWith("Value") && name != "CompareValue" ? (type == "Enum" ? "UInt16" : type) : "String", attribute.Value, node, brick));
                            }
                        }
                        LoadNodes(child, node, brick);
                        break;
                }
            }
        }

        /// <summary>An attribute; an Enum one takes its codes from "code:number:displayed;..." in the element's enum.</summary>
        static ModelAttribute NewAttribute(XElement source, string id, string type, string value, IModelElement parent, ParametersManagerBrick brick)
        {
            ModelAttribute attribute;
            if (type == "Enum")
            {
                var enumAttribute = new Int16EnumAttribute(id, parent, brick);
                foreach (string[] code in ((string)source.Attribute("enum")).Split(';').Select(c => c.Split(':')))
                {
                    enumAttribute.Codes.Add(Tuple.Create(code[0], short.Parse(code[1], CultureInfo.InvariantCulture), code[2]));
                }
                attribute = enumAttribute;
            }
            else attribute = new ModelAttribute(id, parent, brick, type ?? "String");
            attribute.ChangeFrom(null, value ?? string.Empty);
            foreach (XElement property in source.Name == "Attribute" ? source.Elements("Property") : Enumerable.Empty<XElement>())
            {
                var values = new ModelAttribute((string)property.Attribute("id"), attribute, brick, "List");
                values.ChangeFrom(null, ((string)property.Attribute("values")).Split(';').ToList());
                attribute.Properties[values.Id] = values;
            }
            return attribute;
        }

        /// <summary>Numbers separated by spaces, decimal or 0x hexadecimal.</summary>
        static IEnumerable<int> Numbers(XAttribute attribute)
        {
            return ((string)attribute ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.StartsWith("0x") ? int.Parse(n.Substring(2), NumberStyles.HexNumber) : int.Parse(n, CultureInfo.InvariantCulture));
        }

        static SimulatedDrive LoadDrive(XElement element)
        {
            var drive = new SimulatedDrive
            {
                Online = (bool?)element.Attribute("online") ?? true,
                Vendor = (string)element.Attribute("vendor"),
                Reference = (string)element.Attribute("reference"),
                Version = (string)element.Attribute("version"),
                PhysicalProtocol = (string)element.Attribute("physicalProtocol"),
                LockedBy = (string)element.Attribute("lockedBy")
            };
            drive.ConnectionInfo = element.Element("Connection") ?? drive.ConnectionInfo;
            foreach (XElement register in element.Elements("Register"))
            {
                int address = Numbers(register.Attribute("address")).Single();
                foreach (int value in Numbers(register.Attribute("value"))) drive.Registers[address++] = (ushort)value;
            }
            foreach (XElement file in element.Elements("UmasFile")) drive.UmasFiles[(string)file.Attribute("id")] = Numbers(file.Attribute("bytes")).Select(b => (byte)b).ToArray();
            foreach (XElement canObject in element.Elements("CanObject"))
            {
                drive.CanObjects[Numbers(canObject.Attribute("index")).Single() + "." + Numbers(canObject.Attribute("subindex")).Single()] = (string)canObject.Attribute("value");
            }
            return drive;
        }
    }
}
