namespace ATV71SystemCommonServices.Properties
{
    using System.Globalization;
    using System.Resources;

    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources() { }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ATV71SystemCommonServices.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static System.Drawing.Bitmap Information => (System.Drawing.Bitmap)ResourceManager.GetObject("Information", Culture);
        internal static string HARDWARETYPE_H => ResourceManager.GetString("HARDWARETYPE_H", Culture);
        internal static string HARDWARETYPE_W => ResourceManager.GetString("HARDWARETYPE_W", Culture);
        internal static string HARDWARETYPE_P => ResourceManager.GetString("HARDWARETYPE_P", Culture);
        internal static string DeviceVersionNotSupported => ResourceManager.GetString("DeviceVersionNotSupported", Culture);
        internal static string OptionBoardVersionNotSupported => ResourceManager.GetString("OptionBoardVersionNotSupported", Culture);
        internal static string EncoderSlotVersionNotSupported => ResourceManager.GetString("EncoderSlotVersionNotSupported", Culture);
        internal static string TOPO_MISMATCH => ResourceManager.GetString("TOPO_MISMATCH", Culture);
        internal static string DEFAULT_CONNEXION => ResourceManager.GetString("DEFAULT_CONNEXION", Culture);
        internal static string FIRMWARE_NOTSUPPORTED => ResourceManager.GetString("FIRMWARE_NOTSUPPORTED", Culture);
        internal static string CONNECT_ERROR_TITLE => ResourceManager.GetString("CONNECT_ERROR_TITLE", Culture);
        internal static string CONNECT_ERROR => ResourceManager.GetString("CONNECT_ERROR", Culture);
        internal static string ERROR_DRIVE_IS_IN_OPTIONNAL_DEFAULT => ResourceManager.GetString("ERROR_DRIVE_IS_IN_OPTIONNAL_DEFAULT", Culture);
        internal static string ERROR_READING_DRIVE_STATUS_FAILED => ResourceManager.GetString("ERROR_READING_DRIVE_STATUS_FAILED", Culture);
        internal static string ERROR_RESET_TO_FACTORY_SETTINGS => ResourceManager.GetString("ERROR_RESET_TO_FACTORY_SETTINGS", Culture);
        internal static string AUTHORIZED_OPERATION_HEADER => ResourceManager.GetString("AUTHORIZED_OPERATION_HEADER", Culture);
        internal static string AUTHORIZED_OPERATION_TEXT => ResourceManager.GetString("AUTHORIZED_OPERATION_TEXT", Culture);
        internal static string ADC_PARAM_CONFIG_HEADER => ResourceManager.GetString("ADC_PARAM_CONFIG_HEADER", Culture);
        internal static string ADC_PARAM_CT => ResourceManager.GetString("ADC_PARAM_CT", Culture);
        internal static string ADC_PARAM_CONFIG => ResourceManager.GetString("ADC_PARAM_CONFIG", Culture);
        internal static string DCINJECTION_DISABLE => ResourceManager.GetString("DCINJECTION_DISABLE", Culture);
        internal static string FLU_DISABLE => ResourceManager.GetString("FLU_DISABLE", Culture);
        internal static string ControlBoardHeader => ResourceManager.GetString("ControlBoardHeader", Culture);
        internal static string PowerBoardHeader => ResourceManager.GetString("PowerBoardHeader", Culture);
    }
}
