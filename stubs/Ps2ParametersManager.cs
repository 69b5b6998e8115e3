// Stand-in for Ps2ParametersManager: the drive's parameters manager, its PS2 port. It keeps the model files per
// configuration, the drive's active configuration, and converts between raw and displayed values (enum codes to their
// displayed values; numbers through the parameter's Scale attribute, e.g. 0.1 shows raw 150 as 15.0).
using System;
using System.Globalization;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Parameters;

namespace Ps2ParametersManager
{
    public interface IPs2ParametersManagerPort : IParametersManagerPort
    {
        bool Relased { get; }
        void SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId configurationId);
        string GetActiveConfID();
        void DisableConsistency();
        void EnableConsistency();
        void UpdateParameters();
        bool IsMixedTypeParameter(string parameterId);
        string TransformRealValueToDisplayedValue(IAttribute attribute, string realValue);
        string TransformDisplayedValueToRealValue(IAttribute attribute, string displayedValue);
    }

    public class Ps2ParametersManagerBrick : ParametersManagerBrick, IPs2ParametersManagerPort
    {
        public enum eConfId { Factory, Conf0, Conf1, Conf2, Motor0, Motor1, Motor2, Conf0ModbusSpu, DefaultConfId }

        eConfId filesConfiguration = eConfId.DefaultConfId;
        protected string activeConfiguration = "Conf0";

        public Ps2ParametersManagerBrick(string id) : base(id) { }

        public bool Relased { get; set; }
        public bool ConsistencyEnabled { get; private set; } = true;
        public override string FileScope { get { return filesConfiguration.ToString(); } }

        /// <summary>Selects the configuration whose files the models read and write.</summary>
        public void SetActiveConfiguration(eConfId configurationId) { filesConfiguration = configurationId; }
        public string GetActiveConfID() { return activeConfiguration; }
        public void DisableConsistency() { ConsistencyEnabled = false; }
        public void EnableConsistency() { ConsistencyEnabled = true; }

        /// <summary>The parameters are those of the description: no file is decoded into them.</summary>
        public void UpdateParameters() { }

        public bool IsMixedTypeParameter(string parameterId)
        {
            var parameter = GetElement("MDL#DeviceParameters|CFG#" + activeConfiguration + "|PRM#" + parameterId) as IParameter;
            IAttribute mixed = parameter == null ? null : parameter.GetAttribute("MixedType");
            return mixed != null && mixed.AsBoolean();
        }

        static decimal? Scale(IAttribute attribute)
        {
            var parameter = attribute.Parent as IParameter;
            IAttribute scale = parameter == null ? null : parameter.GetAttribute("Scale");
            return scale == null ? (decimal?)null : decimal.Parse(scale.AsString(), CultureInfo.InvariantCulture);
        }

        public string TransformRealValueToDisplayedValue(IAttribute attribute, string realValue)
        {
            var enumAttribute = attribute as IEnumerableAttribute;
            if (enumAttribute != null) return enumAttribute.GetDisplayedValueFromCode(realValue) ?? realValue;
            decimal? scale = Scale(attribute);
            decimal value;
            if (scale == null || !decimal.TryParse(realValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return realValue;
            int digits = Math.Max(0, -(int)Math.Floor(Math.Log10((double)scale.Value)));
            return (value * scale.Value).ToString("F" + digits, CultureInfo.InvariantCulture);
        }

        /// <summary>The raw value of a displayed one (an enum value stays as displayed); null when it is not a number of a scaled parameter.</summary>
        public string TransformDisplayedValueToRealValue(IAttribute attribute, string displayedValue)
        {
            decimal? scale = attribute is IEnumerableAttribute ? null : Scale(attribute);
            decimal value;
            if (scale == null) return displayedValue;
            return decimal.TryParse(displayedValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value)
                ? Math.Round(value / scale.Value).ToString(CultureInfo.InvariantCulture) : null;
        }
    }

    public class Ps2ParametersManagerPort : Ps2ParametersManagerBrick
    {
        public Ps2ParametersManagerPort(string id) : base(id) { }

        /// <summary>Makes the drive run a configuration (Conf0ModbusSpu is Conf0).</summary>
        public void SwitchActiveConf(eConfId configurationId)
        {
            activeConfiguration = configurationId == eConfId.Conf0ModbusSpu ? "Conf0" : configurationId.ToString();
        }
    }
}
