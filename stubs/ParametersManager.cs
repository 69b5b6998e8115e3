// Stand-in for the DTM framework's ParametersManager: models, configurations, parameters, groups and attributes
// loaded from the device description, element paths (MDL#|CFG#|PRM#|ATB#|PPT#), model files, and the base of the
// parameters-manager services. Plain, but real: values are kept and converted as the description types them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations
{
    public interface IElement
    {
        string Id { get; }
    }

    public interface IModelElement : IElement
    {
        IModelElement Parent { get; }
    }

    public static class ElementPath
    {
        /// <summary>An attribute by its full path: the brick id, then the path inside the brick. Absent: null.</summary>
        public static IAttribute GetAttribute(string fullPath, IKernel kernel)
        {
            int bar = fullPath.IndexOf('|');
            ParametersManagerBrick brick = bar < 0 ? null : kernel.ElementsProvider.GetElement(fullPath.Substring(0, bar)) as ParametersManagerBrick;
            return brick == null ? null : brick.GetAttribute(fullPath.Substring(bar + 1));
        }

        public static IAttribute GetExistingAttribute(string fullPath, IKernel kernel)
        {
            return GetAttribute(fullPath, kernel);
        }
    }

    /// <summary>A model, configuration, parameter or group of a description.</summary>
    public class ModelNode : IModel, IConfiguration, IParameter, IGroup
    {
        public readonly string Kind;
        public readonly List<ModelNode> Children = new List<ModelNode>();
        public readonly List<ModelAttribute> Attributes = new List<ModelAttribute>();
        /// <summary>Group: the configuration and the parameter ids it lists.</summary>
        public string GroupConfiguration;
        public string[] GroupParameters = new string[0];
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public ModelNode(string kind, string id, ModelNode parent, ParametersManagerBrick brick)
        {
            Kind = kind;
            Id = id;
            ParentNode = parent;
            Brick = brick;
            if (parent != null) parent.Children.Add(this);
        }

        public string Id { get; }
        public string TemplateId { get; set; } = string.Empty;
        public ModelNode ParentNode { get; }
        public IModelElement Parent { get { return ParentNode; } }
        public ParametersManagerBrick Brick { get; }

        ModelNode Child(string kind, string id)
        {
            return Children.FirstOrDefault(c => c.Kind == kind && c.Id == id);
        }

        /// <summary>A configuration among the children, else deeper (breadth first).</summary>
        public ModelNode FindConfiguration(string id)
        {
            var queue = new Queue<ModelNode>(Children);
            while (queue.Count > 0)
            {
                ModelNode node = queue.Dequeue();
                if (node.Kind == "Configuration" && node.Id == id) return node;
                foreach (ModelNode child in node.Children) queue.Enqueue(child);
            }
            return null;
        }

        public IModelElement Find(string segment)
        {
            string kind = segment.Substring(0, 3), id = segment.Substring(4);
            switch (kind)
            {
                case "CFG": return FindConfiguration(id);
                case "PRM": return Child("Parameter", id);
                case "ATB": return GetAttribute(id);
                default: return null;
            }
        }

        public IExtendedAttribute GetAttribute(string id)
        {
            return Attributes.FirstOrDefault(a => a.Id == id);
        }

        public IConfiguration GetConfiguration(string id) { return FindConfiguration(id); }
        public IConfiguration GetSubConfiguration(string id) { return FindConfiguration(id); }
        public IParameter GetParameter(string id) { return Child("Parameter", id); }
        public IList<IParameter> GetParameters()
        {
            if (Kind == "Group")
            {
                ModelNode model = this;
                while (model.Kind != "Model") model = model.ParentNode;
                var configuration = model.FindConfiguration(GroupConfiguration);
                return GroupParameters.Select(p => configuration.GetParameter(p)).Where(p => p != null).ToList();
            }
            return Children.Where(c => c.Kind == "Parameter").Cast<IParameter>().ToList();
        }

        public IGroup GetGroup(string dottedPath)
        {
            ModelNode node = this;
            foreach (string id in dottedPath.Split('.'))
            {
                node = node == null ? null : node.Child("Group", id);
            }
            return node;
        }

        public IList<IGroup> GetSubgroups() { return Children.Where(c => c.Kind == "Group").Cast<IGroup>().ToList(); }

        string FileKey(string name, string version) { return Brick.FileScope + "|" + name + "|" + version; }
        public bool FileExists(string name, string version) { return files.ContainsKey(FileKey(name, version)); }
        public byte[] GetFileContent(string name, string version)
        {
            byte[] content;
            return files.TryGetValue(FileKey(name, version), out content) ? content : null;
        }
        public bool SetFileContent(string name, string version, byte[] content)
        {
            if (content == null) return false;
            files[FileKey(name, version)] = content;
            return true;
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    using ParametersManager.Valorizations;

    public interface IAttribute : IModelElement
    {
        string PMId { get; }
        object AsObject();
        string AsString();
        bool AsBoolean();
        string AsDisplayedValue();
        bool ChangeFrom(object sender, object value);
        bool ChangeFromString(object sender, string value);
    }

    public interface IExtendedAttribute : IAttribute
    {
    }

    /// <summary>An attribute (or property) holding a value of the type the description gives.</summary>
    public class ModelAttribute : IExtendedAttribute
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            { "String", typeof(string) }, { "Boolean", typeof(bool) }, { "UInt16", typeof(ushort) },
            { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "List", typeof(List<string>) }
        };

        protected object value;
        public readonly Dictionary<string, ModelAttribute> Properties = new Dictionary<string, ModelAttribute>();

        public ModelAttribute(string id, IModelElement parent, ParametersManagerBrick brick, string type)
        {
            Id = id;
            Parent = parent;
            Brick = brick;
            Type = type;
        }

        public string Id { get; }
        public IModelElement Parent { get; }
        public ParametersManagerBrick Brick { get; }
        public string Type { get; }
        public string PMId { get { return Brick.Id; } }

        public virtual object AsObject() { return value; }
        public virtual string AsString() { return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty; }
        public bool AsBoolean() { return Convert.ToBoolean(AsObject(), CultureInfo.InvariantCulture); }
        public virtual string AsDisplayedValue() { return AsString(); }
        public bool ChangeFromString(object sender, string text) { return ChangeFrom(sender, text); }

        public virtual bool ChangeFrom(object sender, object newValue)
        {
            try
            {
                Type type = types[Type];
                value = newValue == null || type.IsInstanceOfType(newValue) ? newValue : Convert.ChangeType(newValue, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }
}

namespace ParametersManager.Valorizations.Attributes.Enum
{
    using ParametersManager.Valorizations;

    public interface IEnumerableAttribute : IAttribute
    {
        string GetDisplayedValueFromCode(string code);
        IEnumerable<string> GetPossibleDisplayedValues();
    }

    /// <summary>An enum attribute: keeps a code; each code has a number (as the drive holds it) and a displayed value.</summary>
    public class Int16EnumAttribute : ModelAttribute, IEnumerableAttribute
    {
        public readonly List<Tuple<string, short, string>> Codes = new List<Tuple<string, short, string>>();

        public Int16EnumAttribute(string id, IModelElement parent, ParametersManagerBrick brick) : base(id, parent, brick, "Enum") { }

        public override bool ChangeFrom(object sender, object newValue)
        {
            string text = Convert.ToString(newValue, CultureInfo.InvariantCulture);
            var entry = Codes.FirstOrDefault(c => c.Item1 == text || c.Item3 == text || c.Item2.ToString(CultureInfo.InvariantCulture) == text);
            if (entry != null) value = entry.Item1;
            return entry != null;
        }

        public override string AsDisplayedValue() { return GetDisplayedValueFromCode(AsString()) ?? AsString(); }

        public string GetDisplayedValueFromCode(string code)
        {
            return Codes.Where(c => c.Item1 == code).Select(c => c.Item3).FirstOrDefault();
        }

        public IEnumerable<string> GetPossibleDisplayedValues() { return Codes.Select(c => c.Item3); }
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    using ParametersManager.Valorizations;

    public interface IParameter : IModelElement
    {
        string TemplateId { get; }
        IExtendedAttribute GetAttribute(string id);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    using ParametersManager.Valorizations;

    public interface IConfiguration : IModelElement
    {
        IConfiguration GetSubConfiguration(string id);
        IParameter GetParameter(string id);
        IList<IParameter> GetParameters();
        IExtendedAttribute GetAttribute(string id);
    }
}

namespace ParametersManager.Valorizations.Groups
{
    using ParametersManager.Valorizations;

    public interface IGroup : IModelElement
    {
        IList<IGroup> GetSubgroups();
        IList<IParameter> GetParameters();
    }
}

namespace ParametersManager.Valorizations.Model
{
    using ParametersManager.Valorizations;

    public interface IModel : IModelElement
    {
        IConfiguration GetConfiguration(string id);
        IGroup GetGroup(string dottedPath);
        bool FileExists(string name, string version);
        byte[] GetFileContent(string name, string version);
        bool SetFileContent(string name, string version, byte[] content);
    }
}

namespace ParametersManager.Architecture
{
    using ParametersManager.Valorizations;

    public interface IParametersManagerPort
    {
        IAttribute GetAttribute(string path);
        IModelElement GetElement(string path);
        IModel GetModel(string id);
        IList<IModel> GetModels();
    }

    /// <summary>A parameters-manager brick: the models of one device (or of its extra data), registered by id.</summary>
    public class ParametersManagerBrick : IParametersManagerPort, IElement
    {
        public readonly List<ModelNode> Models = new List<ModelNode>();

        public ParametersManagerBrick(string id) { Id = id; }

        public string Id { get; }
        public virtual IParametersManagerPort parameterManagerPort { get { return this; } }
        /// <summary>Model files are kept per scope (the PS2 port scopes them by configuration).</summary>
        public virtual string FileScope { get { return string.Empty; } }

        public IModel GetModel(string id) { return Models.FirstOrDefault(m => m.Id == id); }
        public IList<IModel> GetModels() { return Models.Cast<IModel>().ToList(); }
        public IAttribute GetAttribute(string path) { return GetElement(path) as IAttribute; }

        public IModelElement GetElement(string path)
        {
            IModelElement element = null;
            foreach (string segment in path.Split('|'))
            {
                if (segment.StartsWith("MDL#")) element = GetModel(segment.Substring(4));
                else if (segment.StartsWith("PPT#") && element is ModelAttribute) element = ((ModelAttribute)element).Properties.TryGetValue(segment.Substring(4), out ModelAttribute property) ? property : null;
                else element = element is ModelNode ? ((ModelNode)element).Find(segment) : null;
                if (element == null) return null;
            }
            return element;
        }
    }
}

namespace ParametersManager.Services
{
    using ParametersManager.Valorizations;

    public enum PMServicesType
    {
        PARAMETERS_TO_DISPLAY_MODE, DISPLAY_MODE, EDIT_MODE, EDIT_MODE_FROM_RAW, RAW_FROM_DISPLAY_MODE, RAW_FROM_EDIT_MODE,
        INCREMENT, DECREMENT, IS_IN_RANGE, WRITE_EDIT_MODE_VALUE
    }

    /// <summary>
    /// The internal service that converts attribute values between raw, displayed and edit forms.
    /// Arguments: the conversion, the attribute, then the value where the conversion takes one.
    /// </summary>
    public class ParametersManagerServices : SynchronousService
    {
        public ParametersManagerServices(IServiceOwner serviceOwner) : base("ParametersManagerServices", serviceOwner) { }

        protected override object[] DoExecute(params object[] arguments)
        {
            var attribute = (IAttribute)arguments[1];
            string value = arguments.Length > 2 ? arguments[2] as string : null;
            switch ((PMServicesType)arguments[0])
            {
                case PMServicesType.PARAMETERS_TO_DISPLAY_MODE: return new object[] { GetDisplayModeValueFromRawValue(attribute, value) };
                case PMServicesType.DISPLAY_MODE: return new object[] { GetDisplayModeValueOfAttribute(attribute) };
                case PMServicesType.EDIT_MODE: return new object[] { GetEditModeValueOfAttribute(attribute) };
                case PMServicesType.EDIT_MODE_FROM_RAW: return new object[] { GetEditModeValueFromRawValue(attribute, value) };
                case PMServicesType.RAW_FROM_DISPLAY_MODE: return new object[] { GetRawValueFromDisplayModeValue(attribute, value) };
                case PMServicesType.RAW_FROM_EDIT_MODE: return new object[] { GetRawValueFromEditModeValue(attribute, value) };
                case PMServicesType.INCREMENT: return new object[] { GetEditModeIncrementedValue(attribute, value) };
                case PMServicesType.DECREMENT: return new object[] { GetEditModeDecrementedValue(attribute, value) };
                case PMServicesType.IS_IN_RANGE: return new object[] { IsValueInRangeOfAttribute(attribute, value) };
                default: return new object[] { WriteEditModeValueToAttribute(this, attribute, value) };
            }
        }

        protected virtual string GetDisplayModeValueOfAttribute(IAttribute relatedAttribute) { return relatedAttribute.AsDisplayedValue(); }
        /// <summary>The value as it is edited: an enum by its displayed value.</summary>
        protected virtual string GetEditModeValueOfAttribute(IAttribute relatedAttribute) { return relatedAttribute.AsDisplayedValue(); }
        protected virtual string GetEditModeValueFromRawValue(IAttribute relatedAttribute, string rawValue) { return rawValue; }
        protected virtual string GetRawValueFromDisplayModeValue(IAttribute relatedAttribute, string displayModeValue) { return displayModeValue; }
        protected virtual string GetRawValueFromEditModeValue(IAttribute relatedAttribute, string editModeValue) { return editModeValue; }

        protected virtual string GetDisplayModeValueFromRawValue(IAttribute relatedAttribute, string rawValue)
        {
            var enumAttribute = relatedAttribute as Valorizations.Attributes.Enum.IEnumerableAttribute;
            return (enumAttribute == null ? null : enumAttribute.GetDisplayedValueFromCode(rawValue)) ?? rawValue;
        }

        protected virtual string GetEditModeIncrementedValue(IAttribute relatedAttribute, string oldEditModeValue) { return Step(relatedAttribute, oldEditModeValue, 1); }
        protected virtual string GetEditModeDecrementedValue(IAttribute relatedAttribute, string oldEditModeValue) { return Step(relatedAttribute, oldEditModeValue, -1); }

        protected virtual bool IsValueInRangeOfAttribute(IAttribute relatedAttribute, string editModeValueToCheck) { return InRange(relatedAttribute, editModeValueToCheck); }

        /// <summary>Whether the value lies within the MinValue and MaxValue of the attribute's parameter.</summary>
        static bool InRange(IAttribute relatedAttribute, string editModeValueToCheck)
        {
            decimal value;
            if (!decimal.TryParse(editModeValueToCheck, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return false;
            var parameter = relatedAttribute.Parent as IParameter;
            IAttribute min = parameter == null ? null : parameter.GetAttribute("MinValue");
            IAttribute max = parameter == null ? null : parameter.GetAttribute("MaxValue");
            return (min == null || value >= Convert.ToDecimal(min.AsObject(), CultureInfo.InvariantCulture))
                && (max == null || value <= Convert.ToDecimal(max.AsObject(), CultureInfo.InvariantCulture));
        }

        protected virtual bool WriteEditModeValueToAttribute(object sender, IAttribute relatedAttribute, string newEditModeValue)
        {
            return relatedAttribute.ChangeFromString(sender, newEditModeValue);
        }

        /// <summary>The value one step up or down, checked against the range as it is (not through an override).</summary>
        string Step(IAttribute relatedAttribute, string value, int step)
        {
            decimal number;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number)) return null;
            string next = (number + step).ToString(CultureInfo.InvariantCulture);
            return InRange(relatedAttribute, next) ? next : null;
        }
    }
}
