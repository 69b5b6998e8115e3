/*
 * Returns, as a one-element array, an XML string describing the drive's control parameters.
 * ExecuteService fills the DeviceName of a built-in template with at most sixteen escaped
 * characters of the project's DtmTag. When GetCurrentControlParameters is registered, it returns
 * that service's result and discards the template. Otherwise it returns the ControlParameters
 * attribute of the extra-data model when non-empty, or else the filled template. Any exception is
 * reported at Information level and yields an empty string.
 */
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Attributes;

namespace ATV71SystemCommonServices.ControlParametersServices
{
    /// <summary>
    /// This service enables to get IP Address information.
    /// </summary>
    [DefaultService(true)]
    class GetControlParameters : InputService
    {
        #region Constantes
        /// <summary>
        /// The Id of the service
        /// </summary>
        const string ServiceId = "GetControlParameters";
        #endregion

        #region Members
        /// <summary>
        /// Ref to the system device.
        /// </summary>
        SystemDeviceBrick systemDevice;
        /// <summary>
        /// Name of the service that returns the XML string having the device instance information.
        /// </summary>
        private const string GET_INSTANCE_SUB_SERVICE = "GetCurrentControlParameters";

        #endregion

        #region Constructors
        /// <summary>
        ///  Constructor for input service.
        /// </summary>
        public GetControlParameters(DeviceBrick serviceOwner) : base(GetControlParameters.ServiceId, serviceOwner)
        {
            // The as cast leaves systemDevice null for an owner that is not a SystemDeviceBrick;
            // ExecuteService then uses an empty device name.
            systemDevice = serviceOwner as SystemDeviceBrick;
        }
        #endregion

        #region Protected members

        /// <summary>
        /// Service parameter decoding.
        /// </summary>
        /// <param name="parameters">Parameters</param>
        /// <returns>Decoded parameters.</returns>
        protected override object[] DecodeParameters(object[] parameters)
        {
            // Parameters pass through unchanged, so ExecuteService receives the caller's array as
            // given.
            return parameters;
        }

        /// <summary>
        /// Service execution.
        /// Gets the ControlParameters in XML format as described in the class ControlParameterData
        /// </summary>
        /// <param name="parameters">Parameters</param>
        /// <returns>Parameters decoded</returns>
        protected override object[] ExecuteService(object[] parameters)
        {
            ArchitectureLayer.Services.IServicesManager servicesMgr = this.kernel.ServicesManager;
            object[] toret;
            // The single {0} placeholder receives the device name, and all other attribute values
            // are fixed. The template has no other braces, so string.Format accepts it.
            string cetParameter = @"<?xml version='1.0' encoding='UTF-8'?><CetControlParameters xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'  xsi:noNamespaceSchemaLocation='CetControlParameter.xsd'><ParameterGroup  id='EthernetParameters' lockedForChanges='true'> <Parameter id='IPAddress' lockedForChanges='true' value=''/><Parameter id='GatewayAddress' lockedForChanges='true' value=''/><Parameter id='Subnet' lockedForChanges='true' value=''/><Parameter id='DHCPEnabled' lockedForChanges='true' value='true'/><Parameter id='DeviceName' lockedForChanges='true' value='{0}'/><Parameter id='AddressMode' lockedForChanges='true' value=''/><Parameter id='EtherNetMode' lockedForChanges='true' value=''/></ParameterGroup></CetControlParameters>";
            try
            {
                string deviceNameParameter = @"MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
                if (systemDevice != null)
                {
                    IAttribute deviceNameAttribute = systemDevice.extraDataParametersManager.GetAttribute(deviceNameParameter);
                    if (deviceNameAttribute != null)
                    {
                        // Take the 16 first characters
                        const int maxLength = 16;
                        string deviceNameAttributeValue = deviceNameAttribute.AsString();

                        // Example: a 20-character tag is cut to its first 16 characters by
                        // Remove(16), while shorter, null or empty tags pass unchanged.
                        if (!string.IsNullOrEmpty(deviceNameAttributeValue) && deviceNameAttributeValue.Length > maxLength)
                        {
                            deviceNameAttributeValue = deviceNameAttributeValue.Remove(maxLength);
                        }
                        
                        // Escaping turns characters such as & and ' into entities, so the name
                        // cannot break out of the single-quoted value attribute.
                        cetParameter = string.Format(cetParameter, System.Security.SecurityElement.Escape(deviceNameAttributeValue));
                    }
                    else
                    {
                        cetParameter = string.Format(cetParameter, "");
                    }
                }
                else
                {
                    cetParameter = string.Format(cetParameter, "");
                }

                // Execute service from the fdt container.
                if (servicesMgr.SynchronousServiceRegistered(GET_INSTANCE_SUB_SERVICE))
                {
                    // The delegated service receives the caller's parameters, and its result is
                    // returned as is, so the template filled above is not used on this path.
                    toret = servicesMgr.ExecuteInternalService(GET_INSTANCE_SUB_SERVICE, parameters);
                }
                else
                {
                    // If the 'GetCurrentControlParameters' service doesn't exist in DD 
                    // the CeL service is executed in DTM (because the attribute exists in DD)
                    
                    string controlParametersMnemo = @"MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";
                    const string extraDataModelId = @"#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

                    // Without a DomainId the extra-data model cannot be located, and the filled
                    // template is returned.
                    if (this.kernel != null && this.kernel.DomainId != null)
                    {
                        ParametersManager.Architecture.ParametersManagerBrick extraDataModel = this.kernel.ElementsProvider.GetElement(
                            this.kernel.DomainId + extraDataModelId) as ParametersManager.Architecture.ParametersManagerBrick;

                        if (extraDataModel != null)
                        {
                            IAttribute controlParametersAttribute = extraDataModel.GetElement(controlParametersMnemo) as IAttribute;

                            // A missing or empty ControlParameters attribute keeps the template.
                            if (controlParametersAttribute != null && !string.IsNullOrEmpty(controlParametersAttribute.AsString()))
                            {
                                cetParameter = controlParametersAttribute.AsString();
                            }
                        }
                    }
                    
                    toret = new object[] { cetParameter };
                }
            }
            catch (Exception e)
            {
                // Notify error in FDT.
                this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.Information,
                                                        "Error occured while getting control parameters data.\r\n" +
                                                        "Message:" + e.Message);
                // On failure, callers receive an empty string rather than an exception.
                toret = new object[] { "" };
            }
            return toret;
        }

        /// <summary>
        /// Encode the service result.
        /// </summary>
        /// <param name="parameters">Parameters description.</param>
        /// <returns>Decoded description.</returns>
        protected override object[] EncodeResult(object[] parameters)
        {
            // The result array is returned unchanged.
            return parameters;
        }

        #endregion
    }
}
