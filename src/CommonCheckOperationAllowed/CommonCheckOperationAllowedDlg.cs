/*
 * Asks whether to continue or to reset the drive to factory settings when it is in configuration
 * fault (CFF). ShowModal finds the function manager for the device's kernel domain and has it
 * display this dialog by name. The first value it returns becomes the ModalResult, and the Factory
 * settings button closes the dialog with mrFactorySettings.
 */
using System;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using ArchitectureLayer.Architecture;
using GUILibraryInterfaces.DialogBox;

namespace ATV71SystemCommonServices.CommonCheckOperationAllowed
{
    public partial class CommonCheckOperationAllowedDlg : PSDialogBoxGeneric
    {
        /// <summary>
        /// ShowModal casts the returned value straight to this enum, so member order fixes the
        /// numbers (mrFactorySettings is 4), and reordering changes what a returned value means.
        /// </summary>
        public enum ModalResult
        {
            mrCancel,
            mrOk,
            mrNone,
            mrError,
            mrFactorySettings
        }

        /// <summary>
        /// With DomainId "D1" this gives "D1#FunctionModule#FunctionModule.DD.UserFunctions".
        /// </summary>
        const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";

        public CommonCheckOperationAllowedDlg()
        {
            InitializeComponent();
            this.ShowTitleBar = true;
        }

        /// <summary>
        /// Show modal box
        /// </summary>
        public static ModalResult ShowModal(SystemDeviceBrick device)
        {
            ModalResult modalResult = ModalResult.mrNone;
            // Any exception becomes mrError, including a null device or a first value that is
            // neither a boxed int nor a ModalResult. A missing manager or an empty answer leaves
            // mrNone.
            try
            {
                IKernel kernel = device.Kernel;
                FunctionsManagerBrick functionManager =
                    kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(
                        string.Format(cFunctionManagerBrickPath, kernel.DomainId));

                if (functionManager != null)
                {
                    object[] resultFct = functionManager.DisplayComplexDialogBox("CommonCheckOperationAllowedDlg");
                    if (resultFct != null && resultFct.Length > 0)
                    {
                        modalResult = (ModalResult)resultFct[0];
                    }
                }
            }
            catch (Exception)
            {
                modalResult = ModalResult.mrError;
            }
            return modalResult;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            CloseDialogBox();
        }

        private void btnFactorySettings_Click(object sender, EventArgs e)
        {
            CloseDialogBox((int)ModalResult.mrFactorySettings);
        }
    }
}
