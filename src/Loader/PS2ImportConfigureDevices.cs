/*
 * Imports an exported drive project, given as an XML string in the first argument, into the
 * parameter model of the owner's first sub-device. DoExecute disables model consistency and reads
 * the XML once. While reading, it collects option board modules, one file set per ConfigSet and
 * parameter personalizations, and it writes option-board parameter values immediately. It then
 * activates each config set by index and stores its binary files, applies personalizations to the
 * UmasDisplay configurations, restores the default configuration, re-enables consistency,
 * refreshes parameters and copies four identification values from the system device's topology.
 * The result is a single boolean; an exception turns it into false after the default configuration
 * and consistency are restored.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;

namespace ATV71SystemCommonServices.Loader
{
    internal class PS2ImportConfigureDevices : SynchronousService
    {
        #region Private fields

        /// <summary>
        /// Model id used both on the target device and on each option board sub-device.
        /// </summary>
        private const string _ConfigModelId = "DeviceParameters";

        private const string SERVICE_ID = "PS2ImportConfigureDevices";

        /// <summary>
        /// Element whose ID1 to ID4 attributes and file_content carry one binary file.
        /// </summary>
        private const string _UMAS_file = "UMAS_file";

        /// <summary>
        /// The same topology attribute paths that LoaderSetTopology writes on its owner; {0} takes
        /// a mnemonic such as PRT.
        /// </summary>
        public const string _Topology_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}";

        /// <summary>
        /// File key that is renamed per configuration before storage; {0} in _UmasDisplayNameForPM
        /// receives the active eConfId.
        /// </summary>
        protected const string _UmasDisplayName = "21.0.0.0";

        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";

        /// <summary>
        /// Value attribute of a RAM parameter, {0} being the parameter mnemonic.
        /// </summary>
        public const string _Parameter_Path = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

        /// <summary>
        /// Set by DoExecute to the first sub-device of systemDevice;
        /// CopyAttributeFromTopologyIntoParameterModel and UpdateDeviceName need it to be set
        /// first.
        /// </summary>
        private DD.SysDev.Architecture.IDeviceBrick deviceBrick = null;

        /// <summary>
        /// Created by IsThisModuleUsesSpecifiParameterManager; DoExecute reads it directly only
        /// after that method has run.
        /// </summary>
        private Dictionary<string, string> dictionaryOfModulesWithSpecifiParameterManager = null;

        private readonly DD.SysDev.Architecture.IDeviceBrick systemDevice;

        /// <summary>
        /// Mnemonics filled into both the topology and the RAM path formats.
        /// </summary>
        public const string _NCV = "NCV";
        public const string _VCAL = "VCAL";
        public const string _PRT = "PRT";
        public const string _VFD = "VFD";
        public const string _C1CT = "C1CT";
        public const string _TBHT = "TBHT";
        #endregion

        #region Constructor


        public PS2ImportConfigureDevices(DD.SysDev.Architecture.IDeviceBrick serviceOwner ) 
            : base(PS2ImportConfigureDevices.SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        #endregion

        #region Public Methods

       /// <summary>
       /// Formats both paths with the mnemonic: "PRT" gives ...ATB#Drive_PRT on the system device
       /// and MDL#DeviceParameters|CFG#RAM|PRM#PRT|ATB#Value on deviceBrick. The value is then
       /// copied as a string. Needs deviceBrick set by DoExecute; does nothing if either attribute
       /// is missing.
       /// </summary>
       public void CopyAttributeFromTopologyIntoParameterModel(string mnemo)
        {
            string TopologyAttrid = string.Format(_Topology_Path, mnemo);
            string DevParamAttrid = string.Format(_Parameter_Path, mnemo);
            IAttribute TopologyAttr = this.systemDevice.ParametersManager.GetAttribute(TopologyAttrid);
            IAttribute DevParamAttr = this.deviceBrick.ParametersManager.GetAttribute(DevParamAttrid);
            if (TopologyAttr != null && DevParamAttr != null)
            {
                DevParamAttr.ChangeFromString(this, TopologyAttr.AsString());
            }   
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reports whether a module reference has its own parameter configuration. The reference is
        /// uppercased before the lookup, so "vw3a3310" matches. The dictionary values name the
        /// configuration that DoExecute looks up on option board sub-devices.
        /// </summary>
        private bool IsThisModuleUsesSpecifiParameterManager(string reference)
        {
            if (dictionaryOfModulesWithSpecifiParameterManager == null)
            {
                dictionaryOfModulesWithSpecifiParameterManager = new Dictionary<string, string>();
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3501", "Controller Inside");
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3310", "Ethernet");
                dictionaryOfModulesWithSpecifiParameterManager.Add("VW3A3316", "EthernetIP");
            }

            return dictionaryOfModulesWithSpecifiParameterManager.ContainsKey(reference.ToUpper());
        }
        #endregion

        #region DoExecute
        /// <summary>
		/// Executes the synchronous service
		/// </summary>
		protected override object[] DoExecute(params object[] arguments)
        {
            
            bool result = true;
            Ps2ParametersManager.IPs2ParametersManagerPort parameterManager = null;
            try
            {
    
            #region Use system device that has already been created
            Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId confId;
            // Only the first sub-device is used; the loop breaks after one pass.
            foreach (DD.SysDev.Architecture.IDeviceBrick subDevice in this.systemDevice.SubDevices.Values)
            {
                this.deviceBrick = subDevice;
                break;
            }
           
            // Returns before consistency is disabled, so nothing needs restoring.
            if (this.deviceBrick == null)
            {
                result = false;
                return new Object[] { result };
            }
            #endregion
         
            IModel model=this.deviceBrick.ParametersManager.GetModel(_ConfigModelId);
            IConfiguration RAM=model.GetConfiguration("RAM");
            // An as-cast: a manager that is not an IPs2ParametersManagerPort gives null, the next
            // call throws, and the catch skips restoration because parameterManager is still null.
            parameterManager = (((DD.SysDev.Architecture.DeviceBrick)this.deviceBrick).ParametersManager as Ps2ParametersManager.IPs2ParametersManagerPort);
            // Stays off for the whole import; it is re-enabled both on success and in the catch.
            parameterManager.DisableConsistency();
          
            string arg = String.Empty;
            
            // A non-string first argument leaves arg null, and StringReader then throws, ending in
            // the catch.
            if (arguments[0] != null)
            {
                arg = arguments[0] as string;
            }

            StringReader strReader = new StringReader(arg);


            #region Initialize Variables

                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are allowed, and the null resolver means no external resources are fetched
                // while parsing.
                settings.ProhibitDtd = false;
                settings.XmlResolver = null;

                XmlReader xmlReader = XmlReader.Create(strReader, settings);

                // One entry per ConfigSet element, in document order.
                List<LoaderConfigWrapperData> allLoaderConfigurations = new List<LoaderConfigWrapperData>();
                List<ParameterPersonalization> parameterPersonalizationList = null;
                // Option board modules keyed by ModuleSubType; a later Module with the same
                // subtype replaces the earlier one.
                Dictionary<string, OptionBoardModule> listOfOptionBoardModules = new Dictionary<string, OptionBoardModule>();
                // Starts at -1 so that the first ConfigSet gets index 0, which is later parsed
                // back into an eConfId.
                int configIndex = -1;

                LoaderConfigWrapperData loaderConfigWrapperData = null;
           
                // Set on ModuleConfiguration and cleared once its Identification finds a known
                // module family, so only the first matching Identification after each
                // ModuleConfiguration counts.
                bool found_ModuleConfiguration = false;
                string referenceName = null;
                // Configuration that receives Parameter values of the current module; reset on
                // each ModuleConfiguration so it is looked up again.
                IConfiguration optionBoardParameterManagerConfiguration = null;
            #endregion

            #region Read Export file

            while (xmlReader.Read())
            {
                if (xmlReader.IsStartElement())
                {

                    if (xmlReader.IsStartElement() && xmlReader.LocalName.Equals("Module"))
                    {
                        // Modules without a Reference or a ModuleSubType are read but not kept.
                        OptionBoardModule optionBoard = new OptionBoardModule();
                        optionBoard.ModuleSubType = xmlReader.GetAttribute("ModuleSubType");
                        optionBoard.ConfSoftRelease = xmlReader.GetAttribute("ConfSoftRelease");
                        optionBoard.Reference = xmlReader.GetAttribute("Reference");
                        optionBoard.Name = xmlReader.GetAttribute("Name");
                        if (!string.IsNullOrEmpty(optionBoard.Reference) && optionBoard.ModuleSubType != null)
                        {
                            listOfOptionBoardModules[optionBoard.ModuleSubType] = optionBoard; 
                        }
                    }
                    else if (xmlReader.LocalName.Equals("ConfigSet"))
                    {
                        
                        // Later UMAS_file elements go into this set until the next ConfigSet.
                        loaderConfigWrapperData = new LoaderConfigWrapperData();
                        configIndex = configIndex + 1;
                        loaderConfigWrapperData.ConfigName = configIndex.ToString();
                        allLoaderConfigurations.Add(loaderConfigWrapperData);
                    }

                    else
                    {
                    // Each p element adds one personalization; s, m, u, n, d and o map to label,
                    // code, unit, numerator, denominator and offset.
                    if(xmlReader.LocalName.Equals("p"))
                    {
                        if (parameterPersonalizationList == null)
                        {
                            parameterPersonalizationList = new List<ParameterPersonalization>();
                        }
                            ParameterPersonalization ecrPParameterPersonalization = new ParameterPersonalization();
                            ecrPParameterPersonalization.ShrotLabel = xmlReader.GetAttribute("s");
                            ecrPParameterPersonalization.Code = xmlReader.GetAttribute("m");
                            ecrPParameterPersonalization.Unit = xmlReader.GetAttribute("u");
                            ecrPParameterPersonalization.Numerator = xmlReader.GetAttribute("n");
                            ecrPParameterPersonalization.Denominator = xmlReader.GetAttribute("d");
                            ecrPParameterPersonalization.Offset = xmlReader.GetAttribute("o");
                            parameterPersonalizationList.Add(ecrPParameterPersonalization);
                    }
                    
                    if (xmlReader.LocalName.Equals(_UMAS_file))
                    {
                        string id1 = xmlReader.GetAttribute("ID1");
                        string id2 = xmlReader.GetAttribute("ID2");
                        string id3 = xmlReader.GetAttribute("ID3");
                        string id4 = xmlReader.GetAttribute("ID4");
                        
                        // All four ids must be non-empty; if the file_content attribute is then
                        // missing, TrimEnd throws and the import fails.
                        if (!string.IsNullOrEmpty(id1) && !string.IsNullOrEmpty(id2) && !string.IsNullOrEmpty(id3) && !string.IsNullOrEmpty(id4))
                        {
                            // Bytes are decimal numbers separated by '#': "12#0#255#" loses its
                            // trailing '#' and splits into 12, 0 and 255. A value outside 0..255
                            // or a non-numeric value throws and aborts the import.
                            string fileContentTemp = xmlReader.GetAttribute("file_content").TrimEnd(new Char[] { '#' });

                            if (!string.IsNullOrEmpty(fileContentTemp))
                            {
                                string[] fileContent = fileContentTemp.Split(new Char[] { '#' });
                                byte[] fileContentbinary = new byte[fileContent.Length];
                                for (int i = 0; i < fileContent.Length; i++)
                                {
                                    fileContentbinary[i] = byte.Parse(fileContent[i]);
                                }
                                // The key joins the four ids with dots. The first file with a
                                // given key in a config set is kept, and files that come before
                                // any ConfigSet are dropped.
                                string attributeId = id1 + "." + id2 + "." + id3 + "." + id4;
                                if (loaderConfigWrapperData != null && !loaderConfigWrapperData.ConfigFiles.ContainsKey(attributeId))
                                {
                                    loaderConfigWrapperData.ConfigFiles.Add(attributeId, fileContentbinary);
                                }
                            }
                        }
                    }
                    else if (xmlReader.LocalName.Equals("ModuleConfiguration"))
                    {
                        found_ModuleConfiguration = true;
                        referenceName = null;
                        optionBoardParameterManagerConfiguration = null;
                    }

                    else if (found_ModuleConfiguration && xmlReader.LocalName.Equals("Identification"))
                    {
                        // Family is matched against the ModuleSubType keys gathered from Module
                        // elements, so those must appear earlier in the document.
                        string moduleFamily = xmlReader.GetAttribute("Family");
                        if (!string.IsNullOrEmpty(moduleFamily) && listOfOptionBoardModules.ContainsKey(moduleFamily))
                        {
                            referenceName = listOfOptionBoardModules[moduleFamily].Reference;
                            found_ModuleConfiguration = false;
                        }
                    }

                    else
                    {
                        // Parameter elements apply only after an Identification has resolved a
                        // reference.
                        if (!string.IsNullOrEmpty(referenceName) && xmlReader.LocalName.Equals("Parameter"))
                        {
                            // The configuration is searched once per ModuleConfiguration and only
                            // for references in the module dictionary; this call also creates the
                            // dictionary read just below.
                            if (optionBoardParameterManagerConfiguration == null && IsThisModuleUsesSpecifiParameterManager(referenceName))
                            {
                                // Scans deviceBrick's own sub-devices and keeps the first whose
                                // DeviceParameters model has a configuration named after the
                                // module.
                                foreach (KeyValuePair<string,DD.SysDev.Architecture.IDeviceBrick> kvp in deviceBrick.SubDevices)
                                {
                                    if (kvp.Value.ParametersManager != null)
                                    {
                                        IModel tempModel = kvp.Value.ParametersManager.GetModel(_ConfigModelId);
                                        if (dictionaryOfModulesWithSpecifiParameterManager.ContainsKey(referenceName.ToUpper()))
                                        {
                                            string parameterManagerName = dictionaryOfModulesWithSpecifiParameterManager[referenceName.ToUpper()];
                                            optionBoardParameterManagerConfiguration = tempModel.GetConfiguration(parameterManagerName);
                                            if (optionBoardParameterManagerConfiguration != null)
                                            {
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                            if (optionBoardParameterManagerConfiguration != null)
                            {
                                string id = xmlReader.GetAttribute("id");
                                string value = xmlReader.GetAttribute("v");
                                // An empty v is still written; only a missing id or v is skipped,
                                // as are unknown ids and parameters without a Value attribute.
                                if (!String.IsNullOrEmpty(id) && value != null)
                                {
                                    IParameter parameter = optionBoardParameterManagerConfiguration.GetParameter(id);
                                    if (parameter != null)
                                    {
                                        IAttribute attribute = parameter.GetAttribute("Value");
                                        if (attribute != null)
                                        {
                                            attribute.ChangeFromString(this, value);
                                        }
                                    }
                                }
                            }
                        }
                        // Checked for every element that reaches this branch, whatever the module
                        // state.
                        if (xmlReader.LocalName.Equals("CDevice") )
                        {
                            string deviceName = xmlReader.GetAttribute("DeviceDriveName");
                            if (!String.IsNullOrEmpty(deviceName))
                            {
                                this.UpdateDeviceName(deviceName);
                            }   
                        }      
                     
                    }
                    }


                }

          
            }

            #endregion

            #region Import the loaded data
            foreach (LoaderConfigWrapperData loaderConfigWrapperArgument in allLoaderConfigurations)
            {
                // ConfigName holds the 0-based ConfigSet index, so the first set activates eConfId
                // 0, the second 1, and so on.
                confId = ((Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId)(int.Parse(loaderConfigWrapperArgument.ConfigName)));
                parameterManager.SetActiveConfiguration(confId);

                foreach (KeyValuePair<string, byte[]> keyValue in loaderConfigWrapperArgument.ConfigFiles)
                {
                    byte[] fileContent = keyValue.Value;
                    string representation = keyValue.Key;

                    if (representation == _UmasDisplayName)
                    {
                        // The enum is formatted through its ToString, so a named member
                        // contributes its name to the key.
                        representation = string.Format(_UmasDisplayNameForPM, confId);
                    }

                    // Called while the configuration for this set is active, with the version tag
                    // "V1".
                    model.SetFileContent(representation, "V1", fileContent );
                }
            } 
            #endregion

            // Import Parameter Personalization details
            if (parameterPersonalizationList != null && parameterPersonalizationList.Count > 0)
            {
                // Personalizations are applied once, after all config sets have been imported.
                UpdateParameterPersonalizationDetails(parameterPersonalizationList, model);
            }
            
            // Restores the default configuration before consistency comes back on and parameters
            // are refreshed.
            parameterManager.SetActiveConfiguration(Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId.DefaultConfId);
            parameterManager.EnableConsistency();
            parameterManager.UpdateParameters();
            // The copies run last, once consistency is enabled and the default configuration is
            // active.
            CopyAttributeFromTopologyIntoParameterModel(_PRT);
            CopyAttributeFromTopologyIntoParameterModel(_TBHT);
            CopyAttributeFromTopologyIntoParameterModel(_VFD);
            CopyAttributeFromTopologyIntoParameterModel(_C1CT);
            } 
            catch (Exception) 
            {
                result = false;
                // Restores the same state as the success path but skips UpdateParameters and the
                // topology copies.
                if (parameterManager != null)
                {
                    parameterManager.SetActiveConfiguration(Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId.DefaultConfId);
                    parameterManager.EnableConsistency();
                }
            }

            return new Object[] { result };
		}

        /// <summary>
        /// One p element of the export; every field keeps the raw attribute text and is null when
        /// the attribute is absent.
        /// </summary>
        internal class ParameterPersonalization {

            #region properties

            public string ShrotLabel { get; set; }
            
            public string Code { get; set; }
            
            public string Unit { get; set; }
            
            public string Offset { get; set; }
            
            public string Numerator { get; set; }
            
            public string Denominator { get; set; }

            #endregion

        }

        /// <summary>
        /// One Module element; ModuleSubType is the key that Identification Family values are
        /// matched against, and Reference selects the parameter configuration.
        /// </summary>
        internal class OptionBoardModule {

            #region properties
            public string ModuleSubType { get; set; }
            public string ConfSoftRelease { get; set; }
            public string Reference { get; set; }
            public string Name { get; set; }
            
            #endregion

        
        }

        /// <summary>
        /// Writes the name into the Environment project information of deviceBrick's parent. The
        /// cast requires the parent to be a DeviceBrick; otherwise it throws and the import fails.
        /// </summary>
        private void UpdateDeviceName(string deviceName)
        {
            string attributeId = "MDL#Environment|CFG#ProjectInformation|ATB#DeviceName";
            IAttribute attribute = ((DD.SysDev.Architecture.DeviceBrick)deviceBrick.ParentDevice).ExtraDataParametersManager.GetAttribute(attributeId);
            if (attribute != null)
            {
                attribute.ChangeFromString(this, deviceName);
            }
        }

        /// <summary>
        /// Writes each personalization into three display configurations, UmasDisplay.Conf0 to
        /// Conf2, skipping any that is missing and all of them when RAM is missing. Entry number
        /// cpt fills the attributes suffixed with cpt, e.g. the third entry goes to
        /// CustomParam.ADL2, CustomParam.Offset2 and so on; slot attributes that do not exist are
        /// skipped.
        /// </summary>
        private void UpdateParameterPersonalizationDetails(List<ParameterPersonalization> parameterPersonalizationList, IModel model)
        {
            if (parameterPersonalizationList != null && parameterPersonalizationList.Count > 0 && model != null)
            {
                IConfiguration ram_TmpDisplay_Config1 = model.GetConfiguration("UmasDisplay.Conf0");
                IConfiguration ram_TmpDisplay_Config2 = model.GetConfiguration("UmasDisplay.Conf1");
                IConfiguration ram_TmpDisplay_Config3 = model.GetConfiguration("UmasDisplay.Conf2");

                List<IConfiguration> configList = new List<IConfiguration>();
                configList.Add(ram_TmpDisplay_Config1);
                configList.Add(ram_TmpDisplay_Config2);
                configList.Add(ram_TmpDisplay_Config3);

                for (int cnt = 0; cnt < configList.Count; cnt++)
                {

                    IConfiguration ram_Config = model.GetConfiguration("RAM");

                    if (configList[cnt] != null && ram_Config != null)
                    {
                        string ecr_CustomAdl = "CustomParam.ADL";
                        string ecr_CustomOffset = "CustomParam.Offset";
                        string ecr_CustomGain = "CustomParam.Multiplier";
                        string ecr_CustomDvsr = "CustomParam.Divider";
                        string ecr_CustomLabel = "CustomParam.Label";
                        string ecr_CustomUnit = "CustomParam.Unit";

                        for (int cpt = 0; cpt < parameterPersonalizationList.Count; cpt++)
                        {
                            ParameterPersonalization parameterPersonalization = parameterPersonalizationList[cpt];
                            IParameter parameter = null;

                            if (!string.IsNullOrEmpty(parameterPersonalization.Code))
                            {
                                // Code names a RAM parameter; its mbAddress attribute text goes
                                // into the ADL slot.
                                parameter = ram_Config.GetParameter(parameterPersonalization.Code);
                                if (parameter != null)
                                {
                                    IExtendedAttribute extAttribute = parameter.GetAttribute("mbAddress");
                                    if (extAttribute != null)
                                    {
                                        string mbAddress = extAttribute.AsString();
                                        if (mbAddress != null)
                                        {
                                            IExtendedAttribute mbAddressExtAttribute = configList[cnt].GetAttribute(ecr_CustomAdl + cpt);
                                            if (mbAddressExtAttribute != null)
                                            {
                                                mbAddressExtAttribute.ChangeFrom(this, mbAddress);
                                            }
                                        }
                                    }
                                }
                            }
                            IExtendedAttribute offsetExtAttribute = configList[cnt].GetAttribute(ecr_CustomOffset + cpt);
                            if (offsetExtAttribute != null && !string.IsNullOrEmpty(parameterPersonalization.Offset))
                            {
                                // The offset is stored in hundredths: "1.5" gives 150 and "-0.25"
                                // gives -25. Text that fails to parse writes 0. Convert.ToInt16
                                // rounds half to even (12.5 becomes 12) and throws
                                // OverflowException outside the Int16 range, e.g. "400" giving
                                // 40000, which ends in the catch of DoExecute.
                                double offsetInDouble = 0;
                                double.TryParse(parameterPersonalization.Offset, NumberStyles.Float, CultureInfo.InvariantCulture, out offsetInDouble);
                                Int16 offset = Convert.ToInt16(offsetInDouble * 100);
                                offsetExtAttribute.ChangeFrom(this, offset);
                            }
                            IExtendedAttribute multiplierExtAttribute = configList[cnt].GetAttribute(ecr_CustomGain + cpt);
                            if (multiplierExtAttribute != null && !string.IsNullOrEmpty(parameterPersonalization.Numerator))
                            {
                                // Numerator and denominator are passed on as text without parsing.
                                multiplierExtAttribute.ChangeFrom(this, parameterPersonalization.Numerator);
                            }
                            IExtendedAttribute divisorExtAttribute = configList[cnt].GetAttribute(ecr_CustomDvsr + cpt);
                            if (divisorExtAttribute != null && !string.IsNullOrEmpty(parameterPersonalization.Denominator))
                            {
                                divisorExtAttribute.ChangeFrom(this, parameterPersonalization.Denominator);
                            }
                            IExtendedAttribute unitExtAttribute = configList[cnt].GetAttribute(ecr_CustomUnit + cpt);
                            if (unitExtAttribute != null && !string.IsNullOrEmpty(parameterPersonalization.Unit))
                            {
                                unitExtAttribute.ChangeFrom(this, parameterPersonalization.Unit);
                            }
                            IExtendedAttribute labelExtAttribute = configList[cnt].GetAttribute(ecr_CustomLabel + cpt);
                            if (labelExtAttribute != null && !string.IsNullOrEmpty(parameterPersonalization.ShrotLabel))
                            {
                                labelExtAttribute.ChangeFrom(this, parameterPersonalization.ShrotLabel);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Files of one ConfigSet keyed by id1.id2.id3.id4; ConfigName is the set's index as text.
        /// </summary>
        internal class LoaderConfigWrapperData
        {
            #region Properties
            public string ConfigName { get; set; }
            
            public Dictionary<string, byte[]> ConfigFiles { get { return configFiles; } set { configFiles = value; } } 
            #endregion

            #region Fields
            /// <summary>
            /// Created with each instance, so ConfigFiles is non-null unless it is assigned null.
            /// </summary>
            private Dictionary<string, byte[]> configFiles = new Dictionary<string, byte[]>();
            #endregion
        }

        #endregion

    }
}
