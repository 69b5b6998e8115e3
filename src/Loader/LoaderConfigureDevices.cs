/*
 * Loads configuration file contents into the first sub-device's parameter model, then copies a few
 * identification values from the system device's topology into it. DoExecute takes a
 * DeviceStructure as its first argument and switches the parameter manager to each listed
 * configuration in turn. It stores every hex-decoded file under its name, with consistency
 * disabled for the whole loop and re-enabled even on failure. After UpdateParameters it copies
 * five topology attributes by mnemonic and finally makes Conf0ModbusSpu the active configuration;
 * the NCVE copy has to come before that switch.
 */
using Ps2ParametersManager;


namespace ATV71SystemCommonServices.Loader
{
    using ArchitectureLayer.Services;
    using DD.SysDev.Architecture;
    using DD.SysDev.System;
    using ParametersManager.Valorizations;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Model;
    using System;
    using System.Collections.Generic;

    internal class LoaderConfigureDevices : SynchronousService
    {
        private const string SERVICE_ID = "LoaderConfigureDevices";

        #region Simplification constants

        private const string _ConfigModelId = "DeviceParameters";
        
        protected const string _UmasDisplayName = "21.0.0.0";
        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";

        /// <summary>
        /// Both paths take the same mnemonic for {0}; e.g. PRT reads ATB#Drive_PRT from the
        /// topology and writes MDL#DeviceParameters|CFG#RAM|PRM#PRT|ATB#Value.
        /// </summary>
        public const string _Topology_Path = "MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}";
        public const string _Parameter_Path = "MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value";

        public const string _PRT = "PRT";
        public const string _TBHT = "TBHT";
        public const string _VFD = "VFD";
        public const string _C1CT = "C1CT";
        public const string _NCV = "NCV";
        public const string _VCAL = "VCAL";
        public const string _NCVE = "NCVE";
        #endregion Simplification constants

        #region Fields
        private readonly IDeviceBrick systemDevice;
        /// <summary>
        /// Set by DoExecute to the first sub-device; CopyAttributeFromTopologyIntoParameterModel
        /// dereferences it, so calling that before DoExecute finds a sub-device throws.
        /// </summary>
        private IDeviceBrick deviceBrick;
        #endregion Fields


        #region Constructor
        public LoaderConfigureDevices(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            systemDevice = serviceOwner;
        }
        #endregion Constructor		
        


        public void CopyAttributeFromTopologyIntoParameterModel(string mnemo)
        {
            string pathToAttributeInTopology = string.Format(_Topology_Path, mnemo);
            string pathToAttributeInParameterModel = string.Format(_Parameter_Path, mnemo);

            IAttribute attributeToCopyFrom = this.systemDevice.ParametersManager.GetAttribute(pathToAttributeInTopology);
            IAttribute attributeToPasteIn = this.deviceBrick.ParametersManager.GetAttribute(pathToAttributeInParameterModel);

            // Does nothing when either attribute is missing.
            if (attributeToCopyFrom != null && attributeToPasteIn != null)
            {
                // For PRT and NCVE a null or empty source string is not copied, leaving the target
                // unchanged; every other mnemonic is copied whatever its value.
                if (string.Equals(mnemo, _PRT) || string.Equals(mnemo, _NCVE))
                {
                    if (string.IsNullOrEmpty(attributeToCopyFrom.AsString()) == false)
                    {
                        attributeToPasteIn.ChangeFrom(this, attributeToCopyFrom.AsObject());
                    }
                }
                else
                {
                    attributeToPasteIn.ChangeFrom(this, attributeToCopyFrom.AsObject());
                }
            }
        }

        #region SynchronousService override

        protected override object[] DoExecute(params object[] arguments)
        {
            bool status = true; 

            // Requires a DeviceStructure as first argument; a missing argument or another type
            // throws before anything changes.
            DeviceStructure deviceStructure = (DeviceStructure)arguments[0];

            // Takes the first sub-device in the dictionary's enumeration order; with none, status
            // becomes false and nothing is loaded.
            foreach (IDeviceBrick subDevice in systemDevice.SubDevices.Values)
            {
                this.deviceBrick = subDevice;
                break;
            }

            if (this.deviceBrick == null)
            {
                status = false;
            }
            else
            {
                // get the model responsible for the configuration of the device
                IModel configModel = this.deviceBrick.ParametersManager.GetModel(_ConfigModelId);
                IPs2ParametersManagerPort parameterManager = ((DeviceBrick)this.deviceBrick).ParametersManager as IPs2ParametersManagerPort;
                // The same manager is viewed through the interface for consistency and
                // configuration calls and through the concrete type for the final
                // SwitchActiveConf.
                Ps2ParametersManagerPort port = ((DeviceBrick)this.deviceBrick).ParametersManager as Ps2ParametersManagerPort;

                // disable consistency
                parameterManager.DisableConsistency();

                try
                {
                    // for each config in the device structure
                    foreach (LoaderConfigWrapper config in deviceStructure.Configuration)
                    {
                        // get the config id
                        int configIdInt = int.Parse(config.ConfigName);
                        // int.Parse throws on a non-numeric configuration name, after which the
                        // finally block still re-enables consistency.
                        Ps2ParametersManagerBrick.eConfId configId = (Ps2ParametersManagerBrick.eConfId)configIdInt;

                        // set the right active config
                        parameterManager.SetActiveConfiguration(configId);

                        // for each file
                        foreach (KeyValuePair<string, string> kp in config.ConfigFiles)
                        {
                            // store file content
                            byte[] fileContent = HexaTool.HexaStringToByteArray(kp.Value);
                            // store file name
                            string fileName = kp.Key;
                        
                            // define the displayName in the pManager
                            if (fileName == _UmasDisplayName)
                            {
                                fileName = string.Format(_UmasDisplayNameForPM, configId);
                            }

                            // assign value
                            configModel.SetFileContent(fileName, "V1", fileContent);
                        }
                    }
                }
                finally
                {
                    // enable consistency
                    parameterManager.EnableConsistency();
                }

                // update the parameters list
                parameterManager.UpdateParameters();


                //Copy the Modbus Addresses (SPU and SXU) from topo parameters into the PM model
                CopyAttributeFromTopologyIntoParameterModel(_PRT);
                CopyAttributeFromTopologyIntoParameterModel(_TBHT);
                CopyAttributeFromTopologyIntoParameterModel(_VFD);
                CopyAttributeFromTopologyIntoParameterModel(_C1CT);

                // copy the NCVE energy unit from the topology parameters into the PM model
                // This copy must occur before Conf0 is activated (once). This because NCVE is inside(active conf) the structure drive_temp(drive_temp is copied into the PM when Conf0 is activated)
                CopyAttributeFromTopologyIntoParameterModel(_NCVE);

                // set conf0 active
                port.SwitchActiveConf(Ps2ParametersManagerBrick.eConfId.Conf0ModbusSpu);
            }



            // status only reports whether a sub-device was found; load failures surface as
            // exceptions because nothing here catches them.
            return new object[] { status };
        }

        #endregion
    }
}
