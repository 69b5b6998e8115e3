/*
 * Identifies a connected drive and decides whether the application can work with it, returning one
 * boolean in an object array. DoExecute first probes a CANopen link when that is the working
 * physical protocol. It then connects through CommunicationServiceTools, asks the subclass for a
 * vendor, reference and version, and matches the reference against a supported-reference list
 * chosen by firmware version. When the match fails or the reference contains a NUL or a space,
 * CheckForIdentParameters can accept or update it, but only while the IsPS3Fdt state attribute is
 * true. A firmware version outside the fixed list rejects the drive with a critical error.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common;
using ATV71Dtm.Drive.DeviceServices.Common.Tools;
using DD.SysDev.Architecture;
using log4net;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ATV71CommonMessageBox;
using ATV71Dtm.Drive.DeviceServices.Common.Modbus;

namespace ATV71SystemCommonServices.CommonIdentification
{
    /// <summary>
    /// This service allows to identify an 71 and to check compatibility with the current application.
    /// </summary>
    [DefaultService(true)]
    public abstract class CommonCheckReference : SynchronousService
    {
        #region Constants

        /// <summary>
        /// Prefix of the bank path for supported-reference lists; GetListOfSupportedReferences
        /// appends the attribute path that GetReferencePath picks.
        /// </summary>
        private const string PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|";
        private const ushort _VGP_ADDRESS = 0x0BDA;
        /// <summary>
        /// CANopen object read in CheckCanOpenCompatibility; its value must equal
        /// _IDENTITY_OBJECT_ATV71 for the device to be accepted.
        /// </summary>
        private const UInt32 _IDENTITY_OBJECT_ADDRESS = 0x10180002;
        /// <summary>
        /// Second CANopen object; only whether it can be read matters, not its value.
        /// </summary>
        private const UInt32 _DEVICE_TRANSPARENCY_ADDRESS = 0x5FFD0001;
        private const ushort _IDENTITY_OBJECT_ATV71 = 0x47;
        /// <summary>
        /// Compared with the protocol manager's working physical protocol id, and the CANopen probe
        /// runs only when they are equal.
        /// </summary>
        private const string _CanOpenId = "5acf9421-8950-4d76-845d-0dba019a4944";

        #endregion Constants

        #region Fields

        private readonly ILog communicationDebugLogger = log4net.LogManager.GetLogger("Dtm.Drive.Communication");
        private readonly DeviceBrick device;
        private ServiceTools communicationServiceTools;

        /// <summary>
        /// Versions accepted after the reference check; a version missing here fails DoExecute even
        /// when the reference matched. Every entry has an explicit case in GetReferencePath.
        /// </summary>
        private List<string> firmwareVersionSupported = new List<string>()
        {"0303", "0106", "0205", "0207", "0209", "0309", "0306", "0103", "0107", "0109", "0204", "0208", "0304", 
         "0101", "0102", "0507", "0509", "0601", "0602", "0605", "0607"};
        
        #endregion Fields

        #region Properties

        public log4net.ILog CommunicationDebugLogger
        {
            get { return communicationDebugLogger; }
        }

        /// <summary>
        /// The constructor does not set this, so a subclass has to assign it before DoExecute,
        /// which dereferences it both in CheckCanOpenCompatibility and for the connection.
        /// </summary>
        protected ServiceTools CommunicationServiceTools
        {
            get { return communicationServiceTools; }
            set { communicationServiceTools = value; }
        }
        
        #endregion Properties

        #region Constructor
        public CommonCheckReference(string SERVICE_ID, IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // The cast requires the owner to be a DeviceBrick; any other IDeviceBrick
            // implementation throws InvalidCastException here.
            this.device = (DeviceBrick)serviceOwner;
        }

        /// <summary>
        /// Must return vendor name, product reference and product version in that order; null or
        /// any other length makes DoExecute return false.
        /// </summary>
        protected abstract string[] ZallanexIdentification();

        /// <summary>
        /// Called only when the IsPS3Fdt attribute is true, with the supported-reference list for
        /// the drive's version; its result replaces the outcome of the pattern match.
        /// </summary>
        protected abstract bool CheckForIdentParameters(string vendorName, string reference, List<string> supportedReferencesList);


        #endregion Constructor

        protected override object[] DoExecute(params object[] arguments)
        {
            // Returns true without touching the device when CANopen is not the working protocol; a
            // failed probe skips everything below and returns false.
            bool ok = this.CheckCanOpenCompatibility();

            if (ok)
            {
                // Reset the global com lost flag
                ServiceTools._ResetGlobalCommunicationLoss(kernel);

                // Connect sits outside the try, so the Disconnect in the finally block runs only
                // once IsConnected is true.
                this.CommunicationServiceTools.Connect();

                if (this.CommunicationServiceTools.IsConnected)
                {
                    try
                    {
                        // get indentification and reference
                        string[] indentify = this.ZallanexIdentification();

                        if (indentify != null)
                        {
                            if (indentify.Length == 3)
                            {
                                string vendorName = indentify[0];
                                string productReference = indentify[1];
                                string productVersion = indentify[2];


                                // Enter in compatibility checking <=> A Drive reference id read from product
                                if (productReference.StartsWith(kernel.DomainId))
                                {
                                    // check or compatibility
                                    ok = this.CheckReferenceCompatibility(productReference, productVersion);

                                    // use MOVE Container to update identification parameters from drive 
                                    if (this.IsItSoMoveContainer() && (productReference.Contains("\0") || productReference.Contains(" ") || !ok))
                                    { 
                                        // Reached when the PS3 attribute is true and the reference
                                        // failed the pattern match or holds a NUL or a space; the
                                        // reference is passed on as read, padding included.
                                        ok = this.CheckAndUpdateIdentificationParameters(vendorName, productReference, productVersion);
                                    }
                                }

                                // If Identification parameters Reference doesn't match with reference read from drive 
                                // OR is empty, try to update identification reference from device 
                                else
                                {
                                    // A reference not starting with kernel.DomainId skips the
                                    // pattern match entirely; without the PS3 attribute the result
                                    // is false.
                                    ok = this.CheckAndUpdateIdentificationParameters(vendorName, productReference, productVersion);
                                }

                                // If firmware not supported, display error message
                                if (ok && (!firmwareVersionSupported.Contains(productVersion)))
                                {
                                    // Reached only when the reference was accepted; a rejected
                                    // reference with an unsupported version returns false without
                                    // this error.
                                    ok = false;

                                    // Firmware version not supported
                                    this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Critical, ATV71SystemCommonServices.Properties.Resources.FIRMWARE_NOTSUPPORTED);
                                    
                                    // Returns at once, but the finally block below still
                                    // disconnects.
                                    return new object[] { ok };
                                }
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                    catch(System.Exception)
                    {
                        // Any exception from identification or the reference checks, including
                        // failed casts of the bank lists, becomes false instead of propagating.
                        ok = false;
                    }
                    finally
                    {
                        this.CommunicationServiceTools.Disconnect();
                    }
                }
                else
                {
                    ok = false;
                }
            }
            // Also reached with ok still false when the CANopen probe failed.
            return new object[] { ok };
        }

        /// <summary>
        /// Check if parameters are up to date and update it if not
        /// </summary>
        /// <param name="vendorName"></param>
        /// <param name="productReference"></param>
        /// <param name="productVersion"></param>
        /// <returns></returns>
        private bool CheckAndUpdateIdentificationParameters(string vendorName, string productReference,string productVersion)
        {
            bool ok = false;

            // Repeats the PS3 check so the call from DoExecute's else branch also honours it.
            if (this.IsItSoMoveContainer())
            {
                // The list is picked by firmware version, the same way CheckReferenceCompatibility
                // picks it.
                List<string> productReferencesList = this.GetListOfSupportedReferences(productVersion);
                ok = this.CheckForIdentParameters(vendorName, productReference, productReferencesList);
            }
            else
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Check if there is a Move or Animate Container
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsItSoMoveContainer()
        {
            bool ok = false;

            // With no kernel the result is false, so the update path in
            // CheckAndUpdateIdentificationParameters is never taken.
            if (this.kernel != null)
            {
                // The parameter model is found through the kernel's elements provider with a path
                // built from the domain id, and the boolean IsPS3Fdt applicative-state attribute
                // is read from it.
                string pathModel = this.kernel.DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
                string pmParamPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#IsPS3Fdt";

                ParametersManager.Architecture.ParametersManagerBrick pm = this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(pathModel);
                IAttribute isPS3 = (IAttribute)pm.GetElement(pmParamPath);
                ok = isPS3.AsBoolean();
            }
            return ok;
        }

        private bool CheckCanOpenCompatibility()
        {
            bool ok = true;

            // Constructed whatever the protocol, but only connected and used inside the CANopen
            // branch.
            CanOpenPhysicalLayer physicalLayer = new CanOpenPhysicalLayer(this.device);
            string physicalProtocol = this.CommunicationServiceTools.ProtocolsManager.GetWorkingPhysicalProtocol();

            if (physicalProtocol == _CanOpenId)
            {
                // A failed connection leaves ok false, so both reads are skipped, but Disconnect
                // below is still called.
                ok = physicalLayer.Connect();
                if (ok)
                {
                    // A null result means the read failed; null or any value other than
                    // _IDENTITY_OBJECT_ATV71 rejects the device with no message shown.
                    ushort? identityObject = physicalLayer.UploadUInt16Parameter(_IDENTITY_OBJECT_ADDRESS);
                    if ((identityObject) == null)
                    {
                        ok = false;
                    }
                    else if (identityObject.Value != _IDENTITY_OBJECT_ATV71)
                    {
                        ok = false;
                    }
                }

                if (ok)
                {
                    // Only the null case matters: a readable object of any value passes, while an
                    // unreadable one shows a connection error box.
                    ushort? transparencyDevice = physicalLayer.UploadUInt16Parameter(_DEVICE_TRANSPARENCY_ADDRESS);

                    if (transparencyDevice == null)
                    {
                        ok = false;
                        CommonMessageBox.ShowInformation(ATV71SystemCommonServices.Properties.Resources.CONNECT_ERROR_TITLE,
                                    ATV71SystemCommonServices.Properties.Resources.CONNECT_ERROR,
                                    this.kernel);
                    }
                }

                // Closes the CANopen link on every path through the branch, before DoExecute opens
                // its own connection.
                physicalLayer.Disconnect();
            }
            return ok;
        }

        /// <summary>
        /// Tries each pattern against the whole reference and stops at the first match; an empty
        /// list gives false.
        /// </summary>
        private bool CheckReferenceCompatibility(string productReference, string productVersion)
        {
            bool ok = false;

            List<string> supportedReferences = this.GetListOfSupportedReferences(productVersion);

            foreach (string sup in supportedReferences)
            {
                // Replace master value "*" by MatchEverything regular expression  -> ".*"
                string format = "^" + sup.Replace("*", ".*") + "$";
                // Only '*' is translated, so other regex characters in a pattern keep their regex
                // meaning; e.g. pattern AB*C becomes ^AB.*C$, matching ABXYC but not ABXYCD.
                System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex(format).Match(productReference);
                if (match.Success)
                {
                    ok = true;
                    break;
                }
            }

            return ok;
        }

        private List<string> GetListOfSupportedReferences(string productVersion)
        {
            string path = this.GetReferencePath(productVersion);
            // E.g. version 0209 gives PATH_TEMP_DRIVE_IDENTIFICATION followed by
            // ATB#Drive_Reference_VHP|PPT#SupportedValues.
            string temPath = PATH_TEMP_DRIVE_IDENTIFICATION + path;

            // Get supported references from Bank
            IAttribute attribute = this.device.ParametersManager.GetAttribute(temPath);
            // The value is cast directly to List<string>; any other type throws
            // InvalidCastException, which DoExecute turns into false.
            List<string> productReferencesList = (List<string>)attribute.AsObject();

            return productReferencesList;
        }

        /// <summary>
        /// Several versions share one attribute, and the default reuses Drive_Reference, the same
        /// attribute as the first group.
        /// </summary>
        private string GetReferencePath(string productVersion)
        {
            string path = string.Empty;

            switch (productVersion)
            {
                // ATV71 reference identification (Drive_Reference)
                case "0303":
                case "0106":
                case "0205":
                case "0207":
                case "0101":
                case "0102":
                    path = "ATB#Drive_Reference|PPT#SupportedValues";
                    break;

                // 0209 = ATV71 (VHP) reference identification
                case "0209":
                    path = "ATB#Drive_Reference_VHP|PPT#SupportedValues";
                    break;

                case "0309":
                    path = "ATB#Drive_Reference_WaterC|PPT#SupportedValues";
                    break;
                // 0306 = ATV 71, CMAKE SIZE 5A controlled board reference identification
                case "0306":
                    path = "ATB#Drive_Reference_Size5A|PPT#SupportedValues";
                    break;
                // New TR plateform ATV71 (S383)
                case "0103":
                case "0107":
                case "0109":
                case "0204":
                case "0208":
                case "0304":
                case "0509":
                case "0602":
                    path = "ATB#Drive_Reference_S383|PPT#SupportedValues";
                    break;
                // 0507 = VUT 81 reference identification
                case "0507":
                    path = "ATB#Drive_Reference_Fusion|PPT#SupportedValues";
                    break;
                case "0601":
                case "0605":
                    path = "ATB#Drive_Reference_RSX|PPT#SupportedValues";
                    break;
                case "0607":
                    path = "ATB#Drive_Reference_S383_V67|PPT#SupportedValues";
                    break;
                // Any unlisted version, null included, is looked up in Drive_Reference.
                default :
                    path = "ATB#Drive_Reference|PPT#SupportedValues";
                    break;
            }
            return path;
        }

    }
}
