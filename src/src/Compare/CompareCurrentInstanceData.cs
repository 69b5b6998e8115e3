/*
 * Compares the parameter values held in an XML document against the live parameter values of each
 * sub-device of a system device. For every matching parameter it sets a difference flag and writes
 * the file value, in display form, into a compare attribute. DoExecute walks the sub-devices and
 * calls CompareDeviceData for each one; in project-compare mode it then calls CompareSubDeviceData
 * for that sub-device's own sub-devices, and it ORs all their results together. CompareDeviceData
 * sets the activeConfiguration and chosenConfiguration fields that CompareSubDeviceData and the
 * panel updates read afterwards, so it has to run first for each device. AddGroupParametersToList
 * fills the shared subDeviceParameters list, and the outcome either reveals the compare column or
 * opens a result dialog.
 */
namespace ATV71SystemCommonServices.src.Compare
{
	using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml;
    using ArchitectureLayer.Architecture;
    using ArchitectureLayer.Services;
    using DD.SysDev.Architecture;
    using GUIManager.Architecture;
    using log4net;
    using log4net.Config;
    using ParametersManager.Architecture;
    using ParametersManager.Services;
    using ParametersManager.Valorizations;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Attributes.Enum;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Groups;
    using ParametersManager.Valorizations.Parameters;
    using Ps2ParametersManager;
    using ATV71Dtm.Drive.DeviceServices.Common.Tools;
    using ATV71Dtm.Drive.DeviceServices.Common.Modbus.Tools;


    /// <summary>
    /// Synchronous service registered under the CompareCurrentInstanceData identifier; its owner is
    /// expected to be a SystemDeviceBrick, otherwise DoExecute compares nothing.
    /// </summary>
    internal class CompareCurrentInstanceData : SynchronousService
    {
        #region Constants

        /// <summary>
        /// The same identifier names the service in the base class and the Modbus tools created in
        /// the constructor.
        /// </summary>
        private const string COMPARE_INSTACE_DATA_SERVICE_ID = "CompareCurrentInstanceData";
        /// <summary>
        /// Functional property names and the compare column name sent to the GUI manager in
        /// project-compare mode.
        /// </summary>
        private const string _SHOW_COLUMN = "ShowColumn";
        private const string _COLUMN_NAME = "CompareValue";
        private const string PROJECT_COMPARE = "PROJECT_COMPARE";
        private const string DOWNLOAD_COMPARE = "DOWNLOAD_COMPARE";
        private const string _SET_COLUMN_HEADER = "SetColumnHeader";
        /// <summary>
        /// The two base panel ids get the active configuration id appended in DoExecute; the option
        /// card panel ids are used as they stand.
        /// </summary>
        const string DEVICE_GRID_PANEL_ID = "PS3GridPanel";
        const string DEVICE_MENU_PANEL_ID = "MenuGridPanel";
        const string DEVICE_OPTION_CARD_GRID_PANEL_ID = "PS3GridPanelCOM";
        const string DEVICE_OPTION_CARD_MENU_PANEL_ID = "MenuGridPanelCOM";
        const string DEVICE_OPTION_CARD_SPECIFIC_GRID_PANEL_ID = "PS3GridPanelAPP";
        const string DEVICE_OPTION_CARD_SPECIFIC_MENU_PANEL_ID = "MenuGridPanelAPP";
        const string DOWNLOAD_COMPARE_RESULT_PANEL_ID = "DownloadCompareResult";
        const string VALUE_ATT_NAME = "Value";
        const string MNEMO_ATT_NAME = "Mnemo";
        const string COMPARE_ATT_NAME = "CompareValue";
        const string ISDIFFERENT_FROM_VALUE_ATT_NAME = "IsDifferentFromValue";
        /// <summary>
        /// Starting value for both configuration fields, and the configuration in the file where
        /// CNF1 and CNF2 are read.
        /// </summary>
        const string CONFIGURATION0 = "Conf0";
        /// <summary>
        /// In project compare, when both CNF1 and CNF2 in the file differ from "NO", the user is
        /// asked to pick which configuration to compare.
        /// </summary>
        const string CNF1parameter = "CNF1";
        const string CNF2parameter = "CNF2";
        const string CNF_DEFAULT_VALUE = "NO";
        #endregion Constants
        #region Fields
        /// <summary>
        /// Null when the owner is not a SystemDeviceBrick, because of the "as" cast; DoExecute then
        /// skips all comparison.
        /// </summary>
        private readonly SystemDeviceBrick systemDevice;
         /// <summary>
         /// Shared working list: DoExecute replaces it with a new list, and CompareSubDeviceData
         /// clears it and refills it through AddGroupParametersToList.
         /// </summary>
         List<IParameter> subDeviceParameters;
        /// <summary>
        /// Set by CompareDeviceData for each device; null when that device's parameter manager does
        /// not implement this port.
        /// </summary>
        private IPs2ParametersManagerPort ps2ParameterManagerBrick;
        private readonly ServiceToolsModbus serviceToolsModbus;
        /// <summary>
        /// Active configuration id reported by the parameter manager; it picks the live
        /// IConfiguration and suffixes the panel ids, and the last compared device's value wins.
        /// </summary>
        private string activeConfiguration = CONFIGURATION0;
        /// <summary>
        /// Configuration whose XML node supplies the compared values: Conf0 by default, or the
        /// user's choice in project mode, or the drive's active configuration in download mode.
        /// </summary>
        private string chosenConfiguration = CONFIGURATION0;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// The Modbus tools are built from the owner cast to SystemDeviceBrick, so they receive
        /// null when the owner is another type.
        /// </summary>
        public CompareCurrentInstanceData(IServiceOwner serviceOwner)
            : base(COMPARE_INSTACE_DATA_SERVICE_ID, serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
            this.serviceToolsModbus = new ServiceToolsModbusATV71(COMPARE_INSTACE_DATA_SERVICE_ID, systemDevice);
        }

        #endregion Constructors

        #region Service implementation

        /// <summary>
        /// Arguments are [0] XML text with a DTM root, [1] the compare mode, [2] the compare column
        /// header and [3] an optional output slot. For example, if one sub-device differs,
        /// arguments[3] becomes 1 and the result is { false }.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            //affecting
            subDeviceParameters = new List<IParameter>();
            //loading XML document for input parameter
            XmlDocument xmlDevice = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities referenced by the
            // XML text.
            xmlDevice.XmlResolver = null;
            // isDifferences : if returns true - differences presents
            bool isDifferences = false;
            //reading method input parameter
            if (arguments != null && arguments.Length > 2 && arguments[0] is string && arguments[1] is string && arguments[2] is string)
            {
                // LoadXml throws on malformed XML, and the exception leaves this method uncaught.
                xmlDevice.LoadXml(arguments[0] as string);

                //getting compare mode of current comparison operation
                //can be DOWNLOAD_COMPARE or PROJECT_COMPARE
                string modeCompare = arguments[1] as string;


                //getting drive domain Id from parameter text
                string domainIdFromComment = xmlDevice.SelectSingleNode("DTM").Attributes["id"].Value;
                //checking systemDevice existance
                if ((null != this.systemDevice) && (systemDevice.Kernel.DomainId.Equals(domainIdFromComment)))
                {
                    //checking sub device existance
                    if (null != this.systemDevice.SubDevices)
                    {
                        // Each sub-device is matched by its DeviceId to a device element directly
                        // under the DTM root; sub-devices without an element are not compared.
                        foreach (IDeviceBrick subDevice in systemDevice.SubDevices.Values)
                        {
                            //getting device tag from parameter string
                            XmlNode xmlSubDevice = xmlDevice.SelectSingleNode("DTM/device[@id='" + subDevice.DeviceId + "']");
                            //OR operation is necessary for getting info about differences in 2 or more subdevices
                            if (null != xmlSubDevice)
                            {
                                // Only the device element's OuterXml is passed on, so inside the
                                // callee that element is the document root and the "/device/..."
                                // paths resolve against it.
                                isDifferences |= this.CompareDeviceData(subDevice, xmlSubDevice.OuterXml, modeCompare);
                            }

                            // Grandchildren are compared only in project mode, against the same
                            // device element, after CompareDeviceData has set chosenConfiguration
                            // for it.
                            if (null != xmlSubDevice && PROJECT_COMPARE.Equals(modeCompare))
                            {
                                // Each grandchild reads its values from its parent's element and
                                // chosen configuration.
                                foreach(IDeviceBrick grandSubDevice in subDevice.SubDevices.Values)
                                {
                                    isDifferences |= this.CompareSubDeviceData(grandSubDevice, xmlSubDevice.OuterXml);
                                }
                            }
                        }//end foreach

                        //in project compare mode compare column is shown
                        if (PROJECT_COMPARE.Equals(modeCompare))
                        {
                            // The panel id is built as the base id plus the configuration id, for
                            // example "PS3GridPanel" plus "Conf0" gives "PS3GridPanelConf0".
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_GRID_PANEL_ID + this.activeConfiguration, _SHOW_COLUMN, _COLUMN_NAME);
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_MENU_PANEL_ID + this.activeConfiguration, _SHOW_COLUMN, _COLUMN_NAME);
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_GRID_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_MENU_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_SPECIFIC_GRID_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                            this.systemDevice.guiManager.SetFunctionalProperty(DEVICE_OPTION_CARD_SPECIFIC_MENU_PANEL_ID, _SHOW_COLUMN, _COLUMN_NAME);
                            // The header is passed as a pair of column name and the caller's third
                            // argument.
                            this.systemDevice.guiManager.SetFunctionalProperty(_SET_COLUMN_HEADER, (object)new object[] { _COLUMN_NAME, arguments[2] });
                        }
                        else if (DOWNLOAD_COMPARE.Equals(modeCompare))
                        {
                            // The result dialog opens only when at least one counted difference
                            // was found; with no differences nothing is shown.
                            if (isDifferences)
                            {
                                //showing download compare result window
                                this.systemDevice.functionManager.DisplayComplexDialogBox(DOWNLOAD_COMPARE_RESULT_PANEL_ID);
                            }
                        }
                    }//end if (null != this.systemDevice.SubDevices)
                }//end if (null != systemDevice)
            }
            //setting output parameter - mode compare
            if (null != arguments && arguments.Length > 3)
            {
                // The output slot is written even when the inputs were invalid, in which case it
                // holds 0.
                arguments[3] = isDifferences ? 1 : 0;
            }
            //returning result of executing method
            return new object[] { !isDifferences };
        }
        #endregion Service implementation

        #region Methods

        /// <summary>
        /// This method add all parameters from group and all sub groups to subDeviceParameters list.
        /// </summary>
        /// <param name="parentGroup">Type of IGroup. It is PC Soft Grid Model.</param>
        /// <returns></returns>
        private List<IParameter> AddGroupParametersToList(IGroup parentGroup)
        {
            // A null group leaves the list unchanged and returns it.
            if (null != parentGroup)
            {
                #region Current grop contains subgroups
                // Direct parameters are appended without a duplicate check. Each subgroup's
                // parameters are added only if not already present, and the method recurses into
                // subgroups that have children of their own.
                if (parentGroup.GetSubgroups().Count > 0)
                {
                    subDeviceParameters.AddRange(parentGroup.GetParameters());
                    // GetSubgroups is called again on each loop pass and each index access, so it
                    // is expected to return the same ordered collection each time.
                    for (int i = 0; i < parentGroup.GetSubgroups().Count; i++)
                    {
                        IGroup subgroup = parentGroup.GetSubgroups()[i];
                        foreach (IParameter parameter in subgroup.GetParameters())
                        {
                            if (!subDeviceParameters.Contains(parameter))
                            {
                                subDeviceParameters.Add(parameter);
                            }
                        }

                        // The recursive call's return value is ignored because it fills the same
                        // shared list.
                        if (subgroup.GetSubgroups().Count > 0)
                            AddGroupParametersToList(subgroup);
                    }
                    // The returned reference is always the subDeviceParameters field itself, never
                    // a copy.
                    return subDeviceParameters;
                }
                #endregion Current grop contains subgroups
                #region Current group contains NO subgroups
                else 
                {
                    // A leaf group adds only its own parameters.
                    subDeviceParameters.AddRange(parentGroup.GetParameters());
                    return subDeviceParameters;
                }
                #endregion Current group contains NO subgroups
            }
            return subDeviceParameters;
        }

        /// <summary>
        /// Compares data for any device
        /// </summary>
        /// <param name="subDevice">device instance</param>
        /// <param name="compareData">xml representation of device parameters</param>
        /// <returns>true, if data is different</returns>
        private bool CompareSubDeviceData(IDeviceBrick subDevice, string compareData)
        {
            bool subDeviceIsDifferent = false;
            // The list is cleared first so that parameters from the previously compared grandchild
            // do not carry over.
            this.subDeviceParameters.Clear();
            //parameter list data source is always first
            IGroup parametersListDataSources = subDevice.ParametersManager.GetModels()[0].GetGroup("ParametersListDataSources");
            if (parametersListDataSources != null)
            {
                // The assignment keeps the same list instance, since the helper returns the field.
                this.subDeviceParameters = AddGroupParametersToList(parametersListDataSources);

                XmlDocument xmlDevice = new XmlDocument();
                xmlDevice.XmlResolver = null;
                xmlDevice.LoadXml(compareData);
                // The element is located by the parent device's id anywhere in the document, which
                // is the element passed from DoExecute.
                XmlNode xmlSubDevice = xmlDevice.SelectSingleNode("//device[@id='" + subDevice.ParentDevice.DeviceId + "']");
                if (null != xmlSubDevice)
                {
                    // Uses chosenConfiguration as set by CompareDeviceData for the parent device;
                    // the node's attributes are read without a null check, so it is expected to
                    // exist.
                    XmlNode activeConfigurationNode = xmlDevice.SelectSingleNode("/device/configuration[@id='" + this.chosenConfiguration + "']");
                    string activeConfigurationId = activeConfigurationNode.Attributes["id"].Value;

                    // Every collected parameter is checked; null entries are skipped.
                    foreach (IParameter parameter in this.subDeviceParameters)
                    {

                        if (parameter != null)
                        {
                            IAttribute editValueAttribute = parameter.GetAttribute(VALUE_ATT_NAME);
                            IAttribute editComparedValueAttribute = parameter.GetAttribute(COMPARE_ATT_NAME);

                            // Only parameters carrying both a Value and a CompareValue attribute
                            // take part.
                            if (editComparedValueAttribute != null && editValueAttribute != null)
                            {                                
                                // The XML parameter is found by the Mnemo attribute, unlike
                                // CompareDeviceData, which matches XML ids to configuration
                                // parameter ids.
                                string mnemo = parameter.GetAttribute(MNEMO_ATT_NAME).AsString();

                                if (!String.IsNullOrEmpty(mnemo))
                                {
                                    XmlNode paramNode = activeConfigurationNode.SelectSingleNode("parameter[@id='" + mnemo + "']");
                                    // A parameter missing from the file is skipped, so its flag
                                    // and compare value keep their previous contents.
                                    if (null == paramNode)
                                    {
                                        continue;
                                    }
                                    string rawValue = paramNode.Attributes["value"].Value;

                                    IAttribute differentFromValueAttribute = parameter.GetAttribute(ISDIFFERENT_FROM_VALUE_ATT_NAME);
                                    if (differentFromValueAttribute != null)
                                    {
                                        //defining whether parameters are different
                                        //using real data to compare (DATA_RAW_VALUE)
                                        if (!editValueAttribute.AsString().Equals(rawValue, StringComparison.InvariantCulture))
                                        {
                                            subDeviceIsDifferent = true;
                                            differentFromValueAttribute.ChangeFrom(this, true);
                                        }
                                        else
                                        {
                                            differentFromValueAttribute.ChangeFrom(this, false);
                                        }
                                    }

                                    //changing parameter display mode from real value (bit) to display value (string)
                                    //our edit attribute has to contain display value
                                    string comparedDisplayableValue = this.GetDisplayModeValueFromRawValue(rawValue, editValueAttribute);

                                    // Written for every matched parameter, whether or not it
                                    // differs.
                                    editComparedValueAttribute.ChangeFrom(this, comparedDisplayableValue);
                                }
                            }
                        }             
                    }                    
                }
            }
            return subDeviceIsDifferent;
        }


        /// <summary>
        /// Compares data for any device
        /// </summary>
        /// <param name="device">device instance</param>
        /// <param name="compareData">xml representation of device parameters</param>
        /// <returns>true, if data is different</returns>
        private bool CompareDeviceData(IDeviceBrick device, string compareData, string compareMode)
        {
            bool deviceIsDifferent = false;
            // A null result disables the active-configuration read and, in download mode, is
            // passed on to the configuration tools as it is.
            ps2ParameterManagerBrick = device.ParametersManager as IPs2ParametersManagerPort;
            if (null != ps2ParameterManagerBrick)
            {
                // Without the port, activeConfiguration keeps whatever the previous device or the
                // default set.
                this.activeConfiguration = ps2ParameterManagerBrick.GetActiveConfID();
            }
            //loading xml representation of device
            XmlDocument xmlDevice = new XmlDocument();
            xmlDevice.XmlResolver = null;
            xmlDevice.LoadXml(compareData);

            // The passed element is the root, so this finds the device only when its id matches
            // this device.
            XmlNode xmlSubDevice = xmlDevice.SelectSingleNode("//device[@id='" + device.DeviceId + "']");

            // Project mode resets the chosen configuration to Conf0 and then reads CNF1 and CNF2
            // from Conf0 in the file. If CNF1 is "NO", Conf0 stays chosen; if both are something
            // else, a modal choice decides.
            if (PROJECT_COMPARE.Equals(compareMode))
            {
                chosenConfiguration = CONFIGURATION0;
                XmlNode cnf1ParameterValue = xmlDevice.SelectSingleNode("/device/configuration[@id='" + CONFIGURATION0 + "']/parameter[@id='" + CNF1parameter + "']");
                XmlNode cnf2ParameterValue = xmlDevice.SelectSingleNode("/device/configuration[@id='" + CONFIGURATION0 + "']/parameter[@id='" + CNF2parameter + "']");

                if (cnf1ParameterValue != null && cnf2ParameterValue != null)
                {
                    string cnf1 = cnf1ParameterValue.Attributes["value"].Value;
                    string cnf2 = cnf2ParameterValue.Attributes["value"].Value;

                    if (cnf1 != CNF_DEFAULT_VALUE && cnf2 != CNF_DEFAULT_VALUE)
                    {
                        // Blocks until the dialog closes; its Config value then becomes the chosen
                        // configuration.
                        ChooseConfiguration.ShowModal(this.kernel);
                        chosenConfiguration = ChooseConfiguration.Config;
                    }
                }
            }
            else if (DOWNLOAD_COMPARE.Equals(compareMode))
            {
                //getting active configuration of devices and comparing to Conf0
                ConfigurationTools.ConfigurationId confId = ConfigurationTools._GetDriveActiveConfiguration(this.serviceToolsModbus, this.ps2ParameterManagerBrick);
                // Download mode asks the drive over Modbus for its active configuration; the enum
                // name has to match a configuration id in the file. In any other mode
                // chosenConfiguration keeps its previous value.
                this.chosenConfiguration = confId.ToString();
            }

            if (null != xmlSubDevice)
            {
                // File values come from the chosen configuration, while the live values come from
                // the active one resolved below.
                XmlNode activeConfigurationNode = xmlDevice.SelectSingleNode("/device/configuration[@id='" + this.chosenConfiguration + "']");

                //device configuration
                IConfiguration configuration = device.ParametersManager.GetModels()[0].GetConfiguration(activeConfiguration);
                //creating list of displayed parameters in DownloadCompare - technical issue
                IList<string> displayedParameters = new List<string>();
                // Ids of the parameters listed in the all-parameters menu; in download mode only
                // these can count as differences.
                IGroup displayedParametersGroup = device.ParametersManager.GetModel("DeviceParameters").GetGroup("ParametersListDataSources.TVMenu.0AllParameters");
                if(displayedParametersGroup!=null)
                {
					foreach(IParameter param in displayedParametersGroup.GetParameters())
                    {
                        displayedParameters.Add(param.Id);
                    }
                }

                // With no live configuration nothing is compared, and the device is reported as
                // not different.
                if (null != configuration)
                {
                    // Each child of the configuration node is read as a parameter element with id
                    // and value attributes.
                    foreach (XmlNode xmlParameter in activeConfigurationNode.ChildNodes)
                    {
                        //parameter id from file
                        string xmlParameterId = xmlParameter.Attributes["id"].Value;
                        //getting parameter instance from configuration
                        IParameter parameter = configuration.GetParameter(xmlParameterId);

                        //if such parameter exists in device
                        if (parameter != null)
                        {
                            IAttribute editValueAttribute = parameter.GetAttribute(VALUE_ATT_NAME);
                            IAttribute editComparedValueAttribute = parameter.GetAttribute(COMPARE_ATT_NAME);

                            //all parameters has these attributes
                            if (editComparedValueAttribute != null && editValueAttribute != null)
                            {
                                //getting raw value from xml
                                string rawValue = xmlParameter.Attributes["value"].Value;

                                IAttribute differentFromValueAttribute = parameter.GetAttribute(ISDIFFERENT_FROM_VALUE_ATT_NAME);
                                if (differentFromValueAttribute != null)
                                {
                                    //defining whether parameters are different
                                    //using real data to compare (DATA_RAW_VALUE)
                                    if (!editValueAttribute.AsString().Equals(rawValue, StringComparison.InvariantCulture))
                                    {
                                        //!= DOWNLOAD Mode || (displayedParamList contains parameter && == DOWNLOAD_Mode)
                                        if (DOWNLOAD_COMPARE.Equals(compareMode))
                                        {
                                            // A differing value counts in download mode only when
                                            // the template id starts with "displayed" and the id
                                            // is in the menu list. For example, a differing
                                            // parameter outside that menu has its flag cleared and
                                            // does not affect the result.
                                            if (parameter.TemplateId.StartsWith("displayed") && displayedParameters.Contains(parameter.Id))
                                            {
                                                deviceIsDifferent = true;
                                                differentFromValueAttribute.ChangeFrom(this, true);
                                            }
                                            else
                                            {
                                                differentFromValueAttribute.ChangeFrom(this, false);
                                            }
                                        }
                                        else
                                        {
                                            // In project mode any differing value counts.
                                            deviceIsDifferent = true;
                                            differentFromValueAttribute.ChangeFrom(this, true);
                                        }
                                    }
                                    else
                                    {
                                        differentFromValueAttribute.ChangeFrom(this, false);
                                    }
                                }
                                

                                //changing parameter display mode from real value (bit) to display value (string)
                                //our edit attribute has to contain display value
                                string comparedDisplayableValue = string.Empty;

                                // Enumerated values are turned into display text by code lookup.
                                // The display-mode service is a fallback only for mixed-type
                                // parameters when the lookup gives nothing; otherwise the lookup
                                // result is stored as returned.
                                if (editValueAttribute is IEnumerableAttribute)
                                {
                                    // Dereferences the port field, so it relies on
                                    // CompareDeviceData having found a Ps2 parameter manager for
                                    // this device.
                                    bool isMixedTypeParam = this.ps2ParameterManagerBrick.IsMixedTypeParameter(parameter.Id);

                                    IEnumerableAttribute enumAttribute = editValueAttribute as IEnumerableAttribute;
                                    
                                    comparedDisplayableValue = enumAttribute.GetDisplayedValueFromCode(rawValue);

                                    if(string.IsNullOrEmpty(comparedDisplayableValue))
                                    {
                                        if (isMixedTypeParam)
                                        {
                                            comparedDisplayableValue = this.GetDisplayModeValueFromRawValue(rawValue, editValueAttribute);
                                        }
                                    }
                                }
                                else
                                {
                                    comparedDisplayableValue = this.GetDisplayModeValueFromRawValue(rawValue, editValueAttribute);
                                }



                                // The compare attribute receives the display value for every
                                // matched parameter, differing or not.
                                editComparedValueAttribute.ChangeFrom(this, comparedDisplayableValue);
                            }
                        }
                    }
                }
            }
            return deviceIsDifferent;
        }

        /// <summary>
        /// Asks the ParametersManagerServices internal service to convert a raw value into the
        /// display form of the given attribute. For example, a reply of { "50 Hz" } returns "50
        /// Hz", while an exception or an empty reply returns the raw input unchanged.
        /// </summary>
        public string GetDisplayModeValueFromRawValue(string comparedValue, IAttribute editAttribute)
        {
            string result = comparedValue;
            object[] attributeList = null;
            try
            {
                // The request array holds the conversion type, the attribute that defines the
                // display format, and the raw value.
                attributeList = systemDevice.Kernel.ServicesManager.ExecuteInternalService("ParametersManagerServices", new object[]{
                    PMServicesType.PARAMETERS_TO_DISPLAY_MODE,editAttribute,comparedValue
                });
            }
            catch { attributeList = null; }

            // Only the first element of the reply is used, and it is cast to string.
            if (null != attributeList && attributeList.Length > 0)
            {
                result = (string)attributeList[0];
            }
            return result;
        }
        #endregion Methods
    }
}
