/*
 * Builds the rows of the printable topology table for an ATV71 drive. It reads the Drive_Current
 * identification parameters of the drive, its two option boards and its extension board, plus the
 * device name from the environment model. It turns them into an ordered list of label/value
 * descriptors, in which section headers carry a light gray fill and board headers a lighter one.
 * The print base class gets the rows, the brand and drive image paths and the XML table from the
 * overrides here; the XML step passes straight through to the base.
 */
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using System;
using System.Collections.Generic;
using ArchitectureLayer.Services;
namespace ATV71SystemCommonServices.DataToPrint
{
    /// <summary>
    /// All data comes from m_topologyConfig and the kernel supplied by GetTopologyTableToPrint;
    /// this class only picks and orders the attributes.
    /// </summary>
    internal class ATV71GetTopologyTableToPrint : GetTopologyTableToPrint
    {
        /// <summary>
        /// Relative image paths; the base class decides which folder they resolve against.
        /// </summary>
        private const string _DRIVE_IMAGE_PATH = "ATV71\\ATV71HU22N4.png";
        private const string _BRAND_IMAGE_PATH = "ATV71\\BrandLogoForPrinting.gif";
        /// <summary>
        /// Path of the panel containing the controls representing the topology information in the project
        /// </summary>
        private const string _PANEL_TOPOLOGY_INFORMATION = "DeviceView.TabsPanel.TopologyPanel.TopologyInformationPanel";
        /// <summary>
        /// The color of light gray backgroud of topology  information panel - RGB(192, 192, 192)
        /// </summary>
        private const string _COLOR_LIGHTGRAY = "#C0C0C0"; //hex code for light gray color.
        /// <summary>
        /// The color of Light light gray background of topology information panel - RGB(240, 240, 240)
        /// </summary>
        private const string _COLOR_LIGHTLIGHTGRAY = "#F0F0F0";//hex code for light light gray color.
        /// <summary>
        /// Parametrized constructor
        /// </summary>
        /// <param name="serviceOwner"></param>
        public ATV71GetTopologyTableToPrint(IDeviceBrick serviceOwner)
         : base(serviceOwner)
        {
        }

        /// <summary>
        /// This method is used to get the topology information to print
        /// </summary>
        /// <returns></returns>
        protected override IList<TopologyDescriptor> TopologyDescriptors
        {
            // A new list is built on every read, so the printed values always match the topology
            // attributes at the moment of the call.
            get
            {
                List<TopologyDescriptor> topologyDescriptors = null;
                // Every row below reads the Drive_Current configuration, not Drive_Temp, so it
                // shows the data of the identified, matching topology.
                IParameter driveIdentificationModule = m_topologyConfig.GetSubConfiguration("Drive_Current").GetParameter("Drive_Identification");
                IParameter o1CardIdentification = m_topologyConfig.GetSubConfiguration("Drive_Current").GetSubConfiguration("RsxOB1_Current").GetParameter("RsxOB1_Identification");
                IParameter o2CardIdentification = m_topologyConfig.GetSubConfiguration("Drive_Current").GetSubConfiguration("RsxOB2_Current").GetParameter("RsxOB2_Identification");
                IParameter ebCardIdentification = m_topologyConfig.GetSubConfiguration("Drive_Current").GetSubConfiguration("RsxEB_Current").GetParameter("RsxEB_Identification");
                // This is the same environment path that
                // CommonUpdateFromPhysical.UpdateDeviceNameInLocal writes, so the printed name is
                // the one last read from the drive. The lookup can return null, which is checked
                // before the Device Name row is added.
                IAttribute deviceName = ElementPath.GetAttribute(string.Format("{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel|MDL#Environment|CFG#ProjectInformation|ATB#DeviceName",
               this.kernel.DomainId), this.kernel);
                // Create the content for Topology table to print
                topologyDescriptors = new List<TopologyDescriptor>();
                // Three-argument descriptors set a background color; a section header has an empty
                // value and the darker _COLOR_LIGHTGRAY fill.
                topologyDescriptors.Add(new TopologyDescriptor("Characteristics :", string.Empty, _COLOR_LIGHTGRAY));
                topologyDescriptors.Add(new TopologyDescriptor("Reference", driveIdentificationModule.GetAttribute("Drive_Reference").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Hardware Type", driveIdentificationModule.GetAttribute("Drive_HardwareType").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Supply Voltage", driveIdentificationModule.GetAttribute("Drive_Voltage").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Nominal Power", driveIdentificationModule.GetAttribute("Drive_Power").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Structure :", string.Empty, _COLOR_LIGHTGRAY));
                // The Device row repeats Drive_Reference, which identification fills with the
                // supported reference pattern that matched the displayed reference, or the raw
                // displayed reference if none matched.
                topologyDescriptors.Add(new TopologyDescriptor("Device", driveIdentificationModule.GetAttribute("Drive_Reference").AsString(), _COLOR_LIGHTLIGHTGRAY));
                topologyDescriptors.Add(new TopologyDescriptor("Serial Number", driveIdentificationModule.GetAttribute("Drive_Product Serial Number").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Version", driveIdentificationModule.GetAttribute("Drive_Version").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", driveIdentificationModule.GetAttribute("Drive_Vendor Name").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor(Properties.Resources.ControlBoardHeader, driveIdentificationModule.GetAttribute("Drive_Internal Card 1 Info.Reference").AsString(), _COLOR_LIGHTLIGHTGRAY));
                // During identification this attribute receives the serial number formatted as "XX
                // X# ## ###" from register reads 1703 to 1706.
                topologyDescriptors.Add(new TopologyDescriptor("Serial Number", driveIdentificationModule.GetAttribute("Drive_Internal Card 1 Info.SerialNumber").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Version", driveIdentificationModule.GetAttribute("Drive_Internal Card 1 Info.Version").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", driveIdentificationModule.GetAttribute("Drive_Vendor Name").AsString()));
                // The power board header row has no reference value, unlike the control board row
                // above.
                topologyDescriptors.Add(new TopologyDescriptor(Properties.Resources.PowerBoardHeader, string.Empty, _COLOR_LIGHTLIGHTGRAY));
                topologyDescriptors.Add(new TopologyDescriptor("Serial Number", driveIdentificationModule.GetAttribute("Drive_Internal Card 2 Info.SerialNumber").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Version", driveIdentificationModule.GetAttribute("Drive_Internal Card 2 Info.Version").AsString()));
                topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", driveIdentificationModule.GetAttribute("Drive_Vendor Name").AsString()));
                // An option board block is printed only when its config type attribute, compared
                // as text, is not "0".
                if (driveIdentificationModule.GetAttribute("Drive_O1CT").AsString() != "0")
                {
                    topologyDescriptors.Add(new TopologyDescriptor(o1CardIdentification.GetAttribute("RsxOB1_Name").AsString(), o1CardIdentification.GetAttribute("RsxOB1_Reference").AsString(), _COLOR_LIGHTLIGHTGRAY));
                    // Option and extension boards always get an empty serial number row.
                    topologyDescriptors.Add(new TopologyDescriptor("Serial Number", string.Empty));
                    // The version of an option board comes from the drive's own identification
                    // parameter, not from the board's RsxOB1 parameter.
                    topologyDescriptors.Add(new TopologyDescriptor("Version", driveIdentificationModule.GetAttribute("Drive_Option Board 1 Info.Version").AsString()));
                    topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", o1CardIdentification.GetAttribute("RsxOB1_VendorName").AsString()));
                }
                if (driveIdentificationModule.GetAttribute("Drive_O2CT").AsString() != "0")
                {
                    topologyDescriptors.Add(new TopologyDescriptor(o2CardIdentification.GetAttribute("RsxOB2_Name").AsString(), o2CardIdentification.GetAttribute("RsxOB2_Reference").AsString(), _COLOR_LIGHTLIGHTGRAY));
                    topologyDescriptors.Add(new TopologyDescriptor("Serial Number", string.Empty));
                    topologyDescriptors.Add(new TopologyDescriptor("Version", driveIdentificationModule.GetAttribute("Drive_Option Board 2 Info.Version").AsString()));
                    topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", o2CardIdentification.GetAttribute("RsxOB2_VendorName").AsString()));
                }
                // The extension board block has no Version row, unlike the option board blocks.
                if (driveIdentificationModule.GetAttribute("Drive_EBHT").AsString() != "0")
                {
                    topologyDescriptors.Add(new TopologyDescriptor(ebCardIdentification.GetAttribute("RsxEB_Name").AsString(), ebCardIdentification.GetAttribute("RsxEB_Reference").AsString(), _COLOR_LIGHTLIGHTGRAY));
                    topologyDescriptors.Add(new TopologyDescriptor("Serial Number", string.Empty));
                    topologyDescriptors.Add(new TopologyDescriptor("Vendor Name", ebCardIdentification.GetAttribute("RsxEB_VendorName").AsString()));
                }
                topologyDescriptors.Add(new TopologyDescriptor("Configuration :", string.Empty, _COLOR_LIGHTGRAY));
                // This shows the assembly version of the runtime type of this service, not a
                // firmware version read from the drive.
                topologyDescriptors.Add(new TopologyDescriptor("Software Release :", this.GetType().Assembly.GetName().Version.ToString()));
                if (deviceName != null)
                {
                    // If the environment model has no DeviceName attribute, the table simply ends
                    // after Software Release.
                    topologyDescriptors.Add(new TopologyDescriptor("Device Name : ", deviceName.AsString()));
                }
                return topologyDescriptors;
            }
        }
        /// <summary>
        /// The base class uses these overrides to fetch the images placed on the printout.
        /// </summary>
        protected override string BrandImagePath
        {
            get { return _BRAND_IMAGE_PATH; }
        }
        protected override string DriveImagePath
        {
            get { return _DRIVE_IMAGE_PATH; }
        }
        /// <summary>
        /// Returns the base result unchanged; the table content comes only from the overrides
        /// above.
        /// </summary>
        protected override string GetXmlDataTable()
        {
            return base.GetXmlDataTable();
        }
    }
}
