/*
 * Dialog for picking one of three saved configurations, Conf0 to Conf2, to compare with. ShowModal
 * opens it through the function manager brick and turns the dialog's return into a ModalResult.
 * The radio-button handlers write the choice into a static Config value that outlives the dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ATV71SystemCommonServices.ParametersManagerTools;
using GUILibraryInterfaces.DialogBox;

namespace ATV71SystemCommonServices.src.Compare
{
    /// <summary>
	/// Description résumée de ChooseConfiguration.
	/// </summary>
    public partial class ChooseConfiguration : PSDialogBoxGeneric
    {
        private const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";
        /// <summary>
        /// Values run from mrCancel = 0 through mrOk = 1, mrNone = 2 and mrError = 3.
        /// </summary>
        public enum ModalResult
        {
            mrCancel = 0,
            mrOk,
            mrNone,
            mrError
        }

        /// <summary>
        /// Static, so the last choice is shared by all instances and persists between showings; it
        /// starts as Conf0.
        /// </summary>
        private static string config = "Conf0";

        public static string Config
        {
            get { return ChooseConfiguration.config; }
            set { ChooseConfiguration.config = value; }
        }

        public ChooseConfiguration()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
		}

        public static ModalResult ShowModal(ArchitectureLayer.Architecture.IKernel kernel)
        {
            // mrNone stays the result when the brick is not found or the dialog returns nothing.
            ModalResult mr = ModalResult.mrNone;

            try
            {
                DD.FM.Architecture.FunctionsManagerBrick functionBrick = kernel.ElementsProvider.GetElement<DD.FM.Architecture.FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, kernel.DomainId));

                if (functionBrick != null)
                {
                    // Display the configuration choice dialog box
                    object[] returned = functionBrick.DisplayComplexDialogBoxNoBorder("ChooseConfiguration");

                    // Retrieve the modal result
                    if ((returned != null) && (returned.Length > 0))
                    {
                        // The first returned element is unboxed; a value of another type throws
                        // and is reported as mrError by the catch below.
                        mr = (ModalResult)returned[0];
                    }
                }
            }
            catch (Exception)
            {
                // Drive is not connected
                mr = ModalResult.mrError;
            }

            return mr;
        }

        private void radioButtonConf0_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both the button losing and the one gaining the check, so
            // only the checked one writes Config.
            if (radioButtonConf0.Checked)
            {
                Config = "Conf0";
            }
        }

        private void radioButtonConf1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonConf1.Checked)
            {
                Config = "Conf1";
            }
        }

        private void radioButtonConf2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButtonConf2.Checked)
            {
                Config = "Conf2";
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Closing does not touch Config; it keeps the value set by the last checked button.
            this.CloseDialogBox();
        }
    }
}
