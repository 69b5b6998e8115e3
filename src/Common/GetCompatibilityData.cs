/*
 * Builds a hex string of address/value pairs for the device's compatibility attributes. DoExecute
 * walks the loader's address-to-name dictionary and reads each named attribute from the owning
 * device's parameter manager. For every address except 3030 it appends the address and the
 * attribute's integer value in hexadecimal. Any exception discards the partial text, so the single
 * element of the result array is either the full string or an empty one.
 */
using System.Text;
using System;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;


namespace ATV71SystemCommonServices.Common
{
    class GetCompatibilityData : SynchronousService
    {
        #region [Constantes]
        private const string SERVICE_ID = "GetCompatibilityData";
        private const string _Hexa4Format = "X4";

        #endregion

        #region [Private Vars]
        private readonly IDeviceBrick systemDevice;

        public GetCompatibilityData(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        { systemDevice = serviceOwner; }
        
        
        #endregion

        protected override object[] DoExecute(params object[] arguments)
        {
            StringBuilder CompatibilityDataBuilder = new StringBuilder();
            try
            {
                foreach (var item in Loader.LoaderSetTopology._DicoCompatibilityAttributes)
                {
                    int attributeAddress = item.Key;
                    string attributeName = item.Value;
                    // The lookup runs before the 3030 check, so a failure here empties the result
                    // even for the skipped address.
                    IAttribute compatibilityElement = systemDevice.ParametersManager.GetAttribute(attributeName);                    
                    if (attributeAddress != 3030)
                    {
                        int CompatibilityElementValue = Convert.ToInt32(compatibilityElement.AsObject());
                        // X4 pads to at least four uppercase hex digits: address 12 with value 255
                        // appends "000C00FF".
                        CompatibilityDataBuilder.Append(attributeAddress.ToString(_Hexa4Format));
                        CompatibilityDataBuilder.Append(CompatibilityElementValue.ToString(_Hexa4Format));
                    }                    
                }
            }
            catch (Exception)
            {                
                CompatibilityDataBuilder = new StringBuilder(); // We return an empty string
            }

            return new object[] { CompatibilityDataBuilder.ToString() };
        }
    }
}
