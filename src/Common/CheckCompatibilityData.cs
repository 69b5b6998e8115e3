using DD.SysDev.Architecture;
using DD.SysDev.System;
using ArchitectureLayer.Services;
namespace ATV71SystemCommonServices.Common
{
    /// <summary>
    /// <c>CheckCompatibilityData</c> inherits a local service from the <c>SynchronousService</c> class from the
    /// Generic Services Library. This service
    /// will be instanciated by the framework during the creation of the device's services.
    /// </summary>
    /// <remarks><para>
    /// This service
    /// will be instanciated by the framework during the creation of the device's services.
    /// Once instanciated, this service will be associated to the business object.
    /// </para>
    /// <para>
    /// This business object derives from the <c>Service</c> class from the framework.
    /// </para><para>
    ///  The framework refers to this service through its reference ID which is <c>"CheckCompatibilityData"</c>.
    /// </para><para>  
    ///  This service inherits from the <c>SynchronousService</c> class, generic service available in 
    /// the Generic Services Library. The execution is synchronous and always reports the data as compatible.
    /// </para></remarks>
    /// <seealso cref="SynchronousService">Generic SynchronousService Description</seealso>
    internal class CheckCompatibilityData : SynchronousService
    {
        /// <summary>
        /// The framework refers to this service by this ID, so changing it breaks that lookup.
        /// </summary>
        private const string SERVICE_ID = "CheckCompatibilityData";

        private readonly IDeviceBrick device;


        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="serviceOwner">System Device object that accepts this service. It allows this service to get its
        /// owner reference: Module, Node or Project.</param>
        public CheckCompatibilityData(IDeviceBrick serviceOwner)
          : base(SERVICE_ID, serviceOwner)
        {
            device = serviceOwner;
        }


        /// <summary>
        /// The arguments are ignored, so no input can change the outcome.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            // The result is a one-element array; callers read the compatibility verdict from index
            // 0.
            return new object[] { CompatibilityTestResult.eCompatibilityOK };
        }
    }
}
