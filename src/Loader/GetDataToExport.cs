using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;
using Ps2ParametersManager;
using System;
namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// Builds the DeviceStructure for export: the hex-encoded parameter model files of each
    /// configuration, plus device id, slot and compatibility data taken from the system device.
    /// </summary>
    internal class GetDataToExport : SynchronousService
    {
        #region Constants

        /// <summary>
        /// Service id.
        /// </summary>
        private const string SERVICE_ID = "GetDataToExport";

        /// <summary>
        /// Id of the configuration of parameter model.
        /// </summary>
        private const string _ConfigModelId = "DeviceParameters";

        /// <summary>
        /// Version of all parameter model file.
        /// </summary>
        private const string _ConfigFilesVersion = "V1";

        /// <summary>
        /// Name of the service to get compatibility data information.
        /// </summary>
        private const string _GetCompatData = "GetCompatibilityData";

        /// <summary>
        /// File name of the parameter model file.
        /// </summary>
        private readonly string[] filenames = new string[] { "19.8.0.5", "19.8.0.6", "19.8.0.7", "19.8.0.12", "19.8.0.13", "19.8.0.15", "19.48.0.0", "21.0.0.0" };

        /// <summary>
        /// File name of the parameter model file for Umas protocol.
        /// </summary>
        protected const string _UmasDisplayName = "21.0.0.0";

        /// <summary>
        /// File name of the parameter model file for Umas protocol for PM.
        /// </summary>
        protected const string _UmasDisplayNameForPM = "21.0.0.0.{0}";

        /// <summary>
        /// Device ID
        /// </summary>
        public const string _DeviceID = "30803";

        /// <summary>
        /// Slot
        /// </summary>
        public const string _Slot = "0";

        #endregion

        #region Members

        /// <summary>
        /// System device brick.
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// Sub device brick.
        /// </summary>
        private IDeviceBrick deviceBrick;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceOwner">Element that exposes the service.</param>
        public GetDataToExport(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }
        #endregion
        #region Service Execution
        /// <summary>
        /// Copies Drive_{mnemo} from the sub-device's RAM value into the system topology.
        /// deviceBrick must already be set by DoExecute. Nothing happens when either attribute is
        /// missing.
        /// </summary>
        public void CopyAttributeFromParameterIntoTopologyModel(string mnemo)
        {
            string path = string.Format("MDL#Topology|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_{0}", mnemo);
            string path_PM = string.Format("MDL#DeviceParameters|CFG#RAM|PRM#{0}|ATB#Value", mnemo);
            IAttribute attributeTopo = systemDevice.ParametersManager.GetAttribute(path);
            IAttribute attributePM = deviceBrick.ParametersManager.GetAttribute(path_PM);
            if (attributeTopo != null && attributePM != null)
            {
                // TBHT is not copied: whenever both attributes exist, the topology value is set to
                // 1.
                if (string.Equals(mnemo, "TBHT"))
                {
                    attributeTopo.ChangeFrom(this, 1);
                }
                else
                {
                    attributeTopo.ChangeFrom(this, attributePM.AsObject());
                }
            }
        }
        /// <summary>
        /// Retrieve the zip file of the specified Parameter Model configuration.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Only the first sub-device is used.
            foreach (IDeviceBrick dev in systemDevice.SubDevices.Values)
            {
                deviceBrick = dev;
                break;
            }
            // Device parameters structure.
            DeviceStructure structure = new DeviceStructure();

            // Get the parameter model.
            ParametersManager.Valorizations.Model.IModel configModel = this.deviceBrick.ParametersManager.GetModel(_ConfigModelId);
            // The 'as' cast gives null if the manager is not an IPs2ParametersManagerPort, and the
            // loop below then throws.
            IPs2ParametersManagerPort ps2ParametersManager = ((DeviceBrick)this.deviceBrick).ParametersManager as IPs2ParametersManagerPort;
            Ps2ParametersManager.Ps2ParametersManagerBrick.eConfId configurationId;
            // The loop visits every integer from Factory through Motor2, named enum members or
            // not, and makes each one active before its files are read.
            for (configurationId = Ps2ParametersManagerBrick.eConfId.Factory; configurationId <= Ps2ParametersManagerBrick.eConfId.Motor2; configurationId++)
            {
                // Build the configuration wrapper
                LoaderConfigWrapper cw = new LoaderConfigWrapper();
                int configId = (int)configurationId;
                // ConfigName holds the numeric enum value as text. LoaderConfigureDevices parses
                // it back with int.Parse.
                cw.ConfigName = configId.ToString();
                ps2ParametersManager.SetActiveConfiguration(configurationId);
                foreach (string listedFileName in filenames)
                {
                    string fileName = listedFileName;
                    if (fileName == _UmasDisplayName)
                    {
                        // The Umas file is stored once per configuration. Its name is formatted
                        // from the enum member's name, not its number, so it stays consistent with
                        // the importers that format it the same way.
                        fileName = String.Format(_UmasDisplayNameForPM, configurationId);
                    }
                    // Files missing from a configuration are skipped, so wrappers can hold
                    // different file sets.
                    if (configModel.FileExists(fileName, _ConfigFilesVersion))
                    {
                        // Retrieves the file content
                        byte[] content = configModel.GetFileContent(fileName, _ConfigFilesVersion);
                        string strcontent = HexaTool.ByteArrayToHexaString(content);
                        cw.ConfigFiles.Add(listedFileName, strcontent);
                    }
                }
                structure.Configuration.Add(cw);
            }
            // Add PRT,TBH,VFD,C1CT,NCV,VCAL
            CopyAttributeFromParameterIntoTopologyModel("PRT");
            CopyAttributeFromParameterIntoTopologyModel("TBHT");
            CopyAttributeFromParameterIntoTopologyModel("VFD");
            CopyAttributeFromParameterIntoTopologyModel("C1CT");
            CopyAttributeFromParameterIntoTopologyModel("NCV");
            CopyAttributeFromParameterIntoTopologyModel("VCAL");
            // DeviceID and Slot are fixed constants and are not read from the device.
            structure.DeviceID = _DeviceID;
            structure.Slot = _Slot;
            // The compatibility data is element 0 of the GetCompatibilityData result. An empty
            // result throws IndexOutOfRangeException.
            structure.CompatibilityData = (string)(systemDevice.ExecuteSynchronousDeviceService(_GetCompatData, new object[] { }))[0];
            // We set back the factory configuration.
            ps2ParametersManager.SetActiveConfiguration(Ps2ParametersManagerBrick.eConfId.Factory);
            return new object[] { structure };
        }
        #endregion
    }
}
