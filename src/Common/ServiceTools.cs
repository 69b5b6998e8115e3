using ArchitectureLayer.Services;

namespace ATV71SystemCommonServices.Common
{
    /// <summary>
    /// Static helpers that run or stop one asynchronous service on a device or on each of its
    /// sub-devices; a device without the service counts as a success.
    /// </summary>
    public class ServiceTools
    {
        /// <summary>
        /// Launch a service for all the subdevices
        /// </summary>
        /// <param name="serviceId">service Id</param>
        /// <param name="device">device containing the service</param>
        public static bool _LaunchSubDevicesAsynchronousService(string serviceId, DD.SysDev.Architecture.IDeviceBrick device, IAsynchronousServiceLauncher serviceLauncher)
        {
            // Starts true, so a device with no sub-devices reports success.
            bool result = true;
            foreach (DD.SysDev.Architecture.IDeviceBrick subDevice in device.SubDevices.Values)
            {
                bool subResult = _LaunchAsynchronousService(serviceId, subDevice, serviceLauncher);
                // The non-short-circuit &= still launches the service on every sub-device after
                // one fails; the result is false if any launch failed.
                result &= subResult;
            }
            return result;
        }

        /// <summary>
        /// Launch a service
        /// </summary>
        /// <param name="serviceId">service Id</param>
        /// <param name="device">device containing the service</param>
        public static bool _LaunchAsynchronousService(string serviceId, DD.SysDev.Architecture.IDeviceBrick device, IAsynchronousServiceLauncher serviceLauncher)
        {
            bool result = true;
            // A missing service is not an error: result stays true and nothing is launched.
            bool asyncServiceExists = device.AsynchronousServiceExists(serviceId);
            if (asyncServiceExists)
            {
                result = device.ExecuteAsynchronousDeviceService(serviceId, serviceLauncher, null);
            }
            return result;
        }

        /// <summary>
        /// End a service for all the subdevices
        /// </summary>
        /// <param name="serviceId">service Id</param>
        /// <param name="device">device containing the service</param>
        public static bool _EndSubDevicesAsynchronousService(string serviceId, DD.SysDev.Architecture.IDeviceBrick device)
        {
            // Starts true, so a device with no sub-devices reports success.
            bool result = true;
            foreach (DD.SysDev.Architecture.IDeviceBrick subDevice in device.SubDevices.Values)
            {
                bool subResult = _EndAsynchronousService(serviceId, subDevice);
                // Every sub-device is asked to stop even after an earlier one failed.
                result &= subResult;
            }
            return result;
        }

        /// <summary>
        /// End a service
        /// </summary>
        /// <param name="serviceId">service Id</param>
        /// <param name="device">device containing the service</param>
        public static bool _EndAsynchronousService(string serviceId, DD.SysDev.Architecture.IDeviceBrick device)
        {
            bool result = true;
            // Stopping a service the device does not have counts as a success.
            bool asyncServiceExists = device.AsynchronousServiceExists(serviceId);
            if (asyncServiceExists)
            {
                result = device.StopAsynchronousDeviceService(serviceId);
            }
            return result;
        }
    }
}
