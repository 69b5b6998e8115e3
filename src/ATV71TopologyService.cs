/*
 * After each topology update, reads the new drive's reference attribute, takes its six-character
 * prefix, and writes the matching hardware-type resource string into the hardware-type attribute.
 * Both attributes are found by appending an attribute segment to one fixed identification path.
 * Nothing is done before the update. A missing attribute, an empty reference or an unknown prefix
 * leaves the hardware type unchanged.
 */
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

using ArchitectureLayer.Services;
using ArchitectureLayer.Architecture;

using DD.SysDev.Architecture;
using DD.SysDev.System;


using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

using ATV71SystemCommonServices;

namespace ATV71SystemCommonServices
{
    internal class ATV71TopologyService : TopologyService
    {
        //Update of hardware type after Load device topology
        const string GLOBAL_PATH_NEW_DRIVE_IDENTIFICATION = "ATV71#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel|MDL#Topology|CFG#Drive_New|PRM#Drive_Identification|";
        /// <summary>
        /// Attribute segments that _getPath appends to the identification path: the reference is
        /// read and the hardware type is written.
        /// </summary>
        const string ATTRIBUTE_DRIVE_HWTYPE = "ATB#Drive_HardwareType";
        const string ATTRIBUTE_DRIVE_REFERENCE = "ATB#Drive_Reference";

        public ATV71TopologyService(IServiceOwner serviceOwner) : base(serviceOwner)
        { }

        protected override void BeforeTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices)
        {
            //Nothing to do
        }

        /// <summary>
        /// Runs HardwareTypeUpdate after every update, whatever the unloaded and loaded device
        /// dictionaries contain.
        /// </summary>
        protected override void AfterTopologyUpdate(Dictionary<string, string> unloadedDevices, Dictionary<string, string> loadedDevices)
        {
            HardwareTypeUpdate();
        }

        private void HardwareTypeUpdate()
        {
            string pathAttributeHwType = _getPath(ATTRIBUTE_DRIVE_HWTYPE);
            IAttribute attributeHwType = ElementPath.GetAttribute(pathAttributeHwType, kernel);

            if (attributeHwType != null)
            {
                string pathAttributeRef = _getPath(ATTRIBUTE_DRIVE_REFERENCE);
                IAttribute attributeRef = ElementPath.GetAttribute(pathAttributeRef, kernel);

                if (attributeRef != null)
                {
                    // A value that is not a string gives null here and is then handled like an
                    // empty reference.
                    string strRef = attributeRef.AsObject() as string;

                    if (!string.IsNullOrEmpty(strRef))
                    {
                        // Keeps the first six characters, the length of "ATV71x". For example, the
                        // reference "ATV71HU15N4" gives "ATV71H" and selects HARDWARETYPE_H; any
                        // other prefix matches no case, so the attribute keeps its value.
                        string strHwType = strRef.Substring(0, "ATV71x".Length);
                        switch (strHwType)
                        {
                            case "ATV71H":
                                attributeHwType.ChangeFrom(this, ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_H);
                                break;
                            case "ATV71W":
                                attributeHwType.ChangeFrom(this, ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_W);
                                break;
                            case "ATV71P":
                                attributeHwType.ChangeFrom(this, ATV71SystemCommonServices.Properties.Resources.HARDWARETYPE_P);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the fixed path and the segment, so the reference path ends in
        /// "PRM#Drive_Identification|ATB#Drive_Reference".
        /// </summary>
        private static string _getPath(string attributePartialPath)
        {
            return new StringBuilder(GLOBAL_PATH_NEW_DRIVE_IDENTIFICATION).Append(attributePartialPath).ToString();
        }
    }
}
