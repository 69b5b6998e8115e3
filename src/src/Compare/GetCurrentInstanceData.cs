/*
 * Produces an XML snapshot of parameter values for every sub-device of the owning device brick,
 * across three configurations. DoExecute asks GetInstanceData for one device fragment per
 * sub-device, joins the fragments and re-parses them under a DTM root carrying the kernel's domain
 * id. Each device element holds configuration elements Conf0, Conf1 and Conf2, with one parameter
 * element per parameter giving its Mnemo as id and its Value as value. The XML text is returned as
 * the single element of the result array.
 */
using System.Collections.Generic;
using System.Linq;
using ArchitectureLayer.Services;
using System.Xml;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using DD.SysDev.Architecture;

namespace ATV71SystemCommonServices.src.Compare
{
    class GetCurrentInstanceData : SynchronousService
    {
        #region Constants

        private const string GET_INSTANCE_DATA_SERVICE_ID = "GetCurrentInstanceData";
        private const string VALUE_ATT_NAME = "Value";
        private const string MNEMO_ATT_NAME = "Mnemo";

        #endregion

        #region Member Attributes

        /// <summary>
        /// Null when the owner is not an IDeviceBrick, in which case DoExecute returns an array
        /// holding null.
        /// </summary>
        readonly IDeviceBrick systemDevice;
        #endregion

        #region Constructors

        public GetCurrentInstanceData(IServiceOwner serviceOwner)
            : base(GET_INSTANCE_DATA_SERVICE_ID, serviceOwner)
        {
            systemDevice = serviceOwner as IDeviceBrick;
        }

        #endregion

        #region Service Management

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = new object[1];

            if (systemDevice != null && systemDevice.SubDevices != null)
            {
                string instanceData = string.Empty;
                foreach (IDeviceBrick subDevice in systemDevice.SubDevices.Values)
                {
                    // Each call returns a standalone XML string from its own XmlDocument, so
                    // fragments are joined as text rather than as nodes.
                    instanceData += GetInstanceData(subDevice);
                }

                XmlDocument xmlDocument = new XmlDocument();
                XmlElement pairing = xmlDocument.CreateElement("DTM");

                XmlAttribute attribute = xmlDocument.CreateAttribute("id");
                attribute.Value = systemDevice.Kernel.DomainId;
                pairing.Attributes.Append(attribute);

                xmlDocument.AppendChild(pairing);

                // With no sub-devices or only empty fragments the output is just the DTM element
                // with its id.
                if (!string.IsNullOrEmpty(instanceData))
                {
                    //Add instance data
                    XmlDocument doc = new XmlDocument();
                    // Several device elements in a row do not form a well-formed document, so they
                    // are wrapped in a temporary root before parsing.
                    doc.LoadXml("<DTM>" + instanceData + "</DTM>");
                    foreach (XmlNode deviceNode in doc.DocumentElement.ChildNodes)
                    {
                        // Nodes from the temporary document must be imported, deep, before they
                        // can be appended to the output document.
                        pairing.AppendChild(xmlDocument.ImportNode(deviceNode, true));
                    }
                }

                result[0] = xmlDocument.InnerXml;
            }

            return result;
        }

        private string GetInstanceData(IDeviceBrick device)
        {
            // configuration data on all configurations
            string[] configurationNames = new string[] { "Conf0", "Conf1", "Conf2" };
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement deviceElement = xmlDocument.CreateElement("device");
            XmlAttribute attribute = xmlDocument.CreateAttribute("id");
            attribute.Value = device.DeviceId;
            deviceElement.Attributes.Append(attribute);

            xmlDocument.AppendChild(deviceElement);

            IList<IModel> models = device.ParametersManager.GetModels();

            foreach (string configurationName in configurationNames)
            {
                // Only the first model is read; an empty model list throws here, and nothing in
                // this class catches exceptions.
                IConfiguration config = models[0].GetConfiguration(configurationName);

                IList<IParameter> parameters = config.GetParameters();

                XmlElement configurationElement = xmlDocument.CreateElement("configuration");
                attribute = xmlDocument.CreateAttribute("id");
                attribute.Value = configurationName;
                configurationElement.Attributes.Append(attribute);
                deviceElement.AppendChild(configurationElement);

                // configuration data on parameters
                foreach (IParameter parameter in parameters)
                {
                    // Both attributes are always appended, so a parameter without Mnemo or Value
                    // still gets an empty id or value.
                    XmlElement parameterElement = xmlDocument.CreateElement("parameter");
                    XmlAttribute idAttribute = xmlDocument.CreateAttribute("id");
                    XmlAttribute valueAttribute = xmlDocument.CreateAttribute("value");

                    IAttribute attributeMnemo = parameter.GetAttribute(MNEMO_ATT_NAME);

                    if (attributeMnemo != null)
                    {
                        idAttribute.Value = attributeMnemo.AsString();
                    }

                    IAttribute attributeValue = parameter.GetAttribute(VALUE_ATT_NAME);
                    if (attributeValue != null)
                    {
                        valueAttribute.Value = attributeValue.AsString();
                    }

                    parameterElement.Attributes.Append(idAttribute);
                    parameterElement.Attributes.Append(valueAttribute);
                    configurationElement.AppendChild(parameterElement);
                }
            }

            // No XML declaration is created, so DoExecute can concatenate this fragment with
            // others and wrap them in one root.
            return xmlDocument.InnerXml;
        }

        #endregion

    }
}
