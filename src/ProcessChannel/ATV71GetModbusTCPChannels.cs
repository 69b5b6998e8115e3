using System;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;

namespace ATV71SystemCommonServices.ProcessChannel
{
    /// <summary>
    /// Service retrieving channel informations.
    /// For each channel following informations are returned :
    ///		[0] : Protocol id
    ///		[1] : Daughter card reference, empty if none
    ///     [2] : Connection string.
    /// </summary>
    class ATV71GetModbusTCPChannels : GetModbusTCPChannels
    {
        #region Constants

        /// <summary>
        /// Name of the synchronous service looked up on each reference below the first firmware.
        /// The channel list is whatever that service returns.
        /// </summary>
        private const string SERVICE_ID = "GetModbusTCPChannelsOnSubDevice";

        #endregion

        #region Private member

        private IDeviceBrick systemDevice;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor, builds a GetModbusTCPChannels.
        /// </summary>
        /// <param name="serviceOwner">Service owner object</param>
        public ATV71GetModbusTCPChannels(IServiceOwner serviceOwner) : base(serviceOwner)
        {
            // A null owner leaves systemDevice null, which DoExecute answers with the default {
            // String.Empty }. An owner that is not an IDeviceBrick makes this cast throw
            // InvalidCastException.
            systemDevice = (IDeviceBrick)serviceOwner;
        }

        #endregion

        #region Overloaded DoExecute

        /// <summary>
        /// Overloaded DoExecute.
        /// For each channel in the enumeration following informations are returned :
        ///		[0] : Protocol id
        ///		[1] : Daughter card reference, empty if none
        ///     [2] : Connection string
        /// </summary>
        /// <param name="arguments">Parameters of the service (none awaited)</param>
        /// <returns>Channels encoded in a string.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Default value
            object[] channels = new object[] { String.Empty };

            // Get the main device
            if (systemDevice != null &&
                systemDevice.SubDevices != null &&
                systemDevice.SubDevices.Count >= 1)
            {
                // For each firmware
                foreach (IDeviceBrick firmware in systemDevice.SubDevices.Values)
                {
                    //Search only one firmware
                    if (firmware.SubDevices == null || firmware.SubDevices.Count < 1)
                        break;

                    // For each reference
                    foreach (IDeviceBrick subGateway in firmware.SubDevices.Values)
                    {
                        // If service exists
                        if (subGateway.SynchronousServiceExists(SERVICE_ID))
                        {
                            // Call the service of the subdevice
                            channels =
                                subGateway.ExecuteSynchronousDeviceService(
                                    SERVICE_ID,
                                    new object[0]);
                            // The first reference exposing the service wins and its result
                            // replaces the default as is. The outer loop then stops too, so only
                            // the first firmware is ever searched. If no reference has the
                            // service, the default is returned.
                            break;
                        }
                    }
                    //Search only one reference
                    break;
                }
            }

            // Return the array of modbus tcp channel like a string
            return channels;
        }

        #endregion
    }
}
