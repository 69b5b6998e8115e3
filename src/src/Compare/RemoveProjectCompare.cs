/*
 * Hides the CompareValue column in the system device's GUI by setting the HideColumn functional
 * property; the service always reports true.
 */
using System;
using ArchitectureLayer.Services;
namespace ATV71SystemCommonServices.src.Compare
{
    class RemoveProjectCompare : SynchronousService
    {
               #region Private fields

        private const string SERVICE_ID = "RemoveProjectCompare_DTM";
        private readonly DD.SysDev.Architecture.SystemDeviceBrick systemDevice;
        const String _HIDE_COLUMN = "HideColumn";
        const String _COLUMN_NAME = "CompareValue";
        #endregion


        public RemoveProjectCompare(IServiceOwner serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            // An as-cast: an owner that is not a SystemDeviceBrick leaves systemDevice null, and
            // DoExecute then throws.
            systemDevice = serviceOwner as DD.SysDev.Architecture.SystemDeviceBrick;
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = true;
            systemDevice.guiManager.SetFunctionalProperty(_HIDE_COLUMN, _COLUMN_NAME);
            return new Object[] { result };
        }
    }
}
