using DD.SysDev.Architecture;

using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;

namespace DefaultServiceCANopen
{
    /// <summary>
    /// Returns the absolute path of an EDS file for the owning device, as a single-element array,
    /// ignoring any arguments. The path is taken from the EDSFilePath attribute of the first
    /// EDSProviderServiceConfig element in EDSProviderConfiguration.xml, read from the device's
    /// data folder.
    /// </summary>
    public class SystemDefaultEDSProvider : SynchronousService
    {
        #region CONSTANTS
        private const string EDS_PROVIDER = "SystemEDSFileProvider";	
		#endregion

        private SystemDeviceBrick deviceOwner;

        /// <summary>
        /// Intializes a new instance of the SystemEDSFileProvider
        /// </summary>
        /// <param name="serviceOwner">The instance of the IServiceOwner owning this service</param>
        public SystemDefaultEDSProvider(IServiceOwner serviceOwner) : base(EDS_PROVIDER, serviceOwner)
        {
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;
            // The owner is cast on every call, so a non-SystemDeviceBrick owner throws here.
            deviceOwner = (SystemDeviceBrick)owner;
            string configFileAbsolutPath = kernel.GetFullAbsoluteDataPath(deviceOwner, @"./EDSProviderConfiguration.xml");
            string edsFile;
            using (System.Xml.XmlReader xmlReader = Tools.Xml.Reading.CreateXmlReaderFromFile(kernel.FilesManager, configFileAbsolutPath, true, true))
            {
                xmlReader.ReadToFollowing("EDSProviderServiceConfig");
                edsFile = xmlReader.GetAttribute("EDSFilePath");
                xmlReader.Close();
            }

            // The configured path is resolved against the same device data folder as the
            // configuration file.
            string edsFileAbsolutPath = kernel.GetFullAbsoluteDataPath(deviceOwner, edsFile);
            

            result = new object[] { edsFileAbsolutPath };
            return result;
        }

        


    }

}
