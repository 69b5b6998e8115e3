using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;

namespace ATV71SystemCommonServices.Loader
{
    /// <summary>
    /// Service that returns the protocol id used by the loader.
    /// </summary>
    public class LoaderGetProtocolID : SynchronousService
    {
        /// <summary>
        /// Constructor for LoaderGetProtocolID service.
        /// </summary>
        /// <param name="serviceOwner">Owner Element.</param>
        public LoaderGetProtocolID(IArchitectureElement serviceOwner)
            : base("LoaderGetProtocolID", (IServiceOwner)serviceOwner) { }

        /// <summary>
        /// Returns the protocol id used by the loader.
        /// </summary>
        /// <param name="arguments">Not used.</param>
        /// <returns>The protocol id.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Constant protocol id. The arguments are ignored, and every call returns a
            // one-element array holding this same string.
            return new object[] { "MB_UMAS" };
        }
    } 
}
