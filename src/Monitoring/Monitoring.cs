/*
 * Runs a monitoring loop over one sub-device of the owner. BeforeRun sets the wait time to 1000,
 * picks the sub-device offering the "Monitoring" synchronous service and initializes it. Each
 * DoOneStep executes that service once, and AfterRun ends it before the base completes. The loop
 * starts only when an initialization succeeded.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ATV71Dtm.Drive.DeviceServices.Common.Connect;

namespace ATV71SystemCommonServices.Monitoring
{
    class Monitoring : SynchronizedModeAsynchronousServiceLoopBase
    {
        #region Private fields

        private readonly DD.SysDev.Architecture.IDeviceBrick systemDevice;

        /// <summary>
        /// Chosen in BeforeRun and used by every step and by AfterRun.
        /// </summary>
        DD.SysDev.Architecture.IDeviceBrick currentDevice;

        /// <summary>
		/// The Monitoring synchronous service identifier is used to register the
		/// service owned by the device.
		/// </summary>
		private const string SUB_SERVICE_ID = "Monitoring";

        private const string _MonitoringSynchronizationServiceId = "Monitoring";
        
        /// <summary>
        /// Passed to ChangeWaitTime at each BeforeRun.
        /// </summary>
        private const int _WaiTime = 1000;

        #endregion

        #region Constructor
        public Monitoring(DD.SysDev.Architecture.IDeviceBrick serviceOwner) : base(_MonitoringSynchronizationServiceId, serviceOwner)
        {
            this.systemDevice = serviceOwner;
        }

        #endregion

        #region Overloaded Methods

        public override bool BeforeRun(params object[] arguments)
        {
            bool res = false;
            base.ChangeWaitTime(_WaiTime);
            if ((systemDevice != null) && (systemDevice.SubDevices != null))
            {
                foreach (DD.SysDev.Architecture.IDeviceBrick subdevice in systemDevice.SubDevices.Values)
                {
                    // When several sub-devices expose the service, each is initialized, but the
                    // last one becomes currentDevice and its result alone decides res.
                    if (subdevice.SynchronousServiceExists(SUB_SERVICE_ID))
                    {
                        currentDevice = subdevice;
                        res = currentDevice.InitSynchronousDeviceService(SUB_SERVICE_ID);
                    }
                }
            }
            // The base BeforeRun is called only after a successful initialization; otherwise false
            // is returned.
            if (res)
            {
                //At least, call the base class.
                res = base.BeforeRun(arguments);
            }
            return res;

        }

        public override object[] AfterRun(bool interupted, params object[] arguments)
        {

            // Ended before the base AfterRun builds the result.
            currentDevice.EndSynchronousDeviceService(SUB_SERVICE_ID);
        
            object[] resultat = base.AfterRun(interupted, arguments);

            return resultat;
        }

        /// <summary>
        /// At each step, we need to call the synchronous service (update the informations)
        /// </summary>
        protected override void DoOneStep()
        {
            //Call the synchronous service
            currentDevice.ExecuteSynchronousDeviceService(SUB_SERVICE_ID);
        }

        #endregion
    }
}
