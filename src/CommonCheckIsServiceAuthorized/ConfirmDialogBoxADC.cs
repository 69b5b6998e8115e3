/*
 * Shows a dialog with a two-line message and an Ok button, and lets other code open it by name
 * through the domain's function manager. ShowModal builds the manager's element path from the
 * kernel's domain id and asks the manager to display "ConfirmDialogBoxADC". It then maps the first
 * returned element to ModalResult. SetUserData fills the confirmation and question labels from the
 * first user-data item. The Ok button only closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DD.FM.Architecture;
using ArchitectureLayer.Architecture;
using GUILibraryInterfaces.DialogBox;

namespace ATV71SystemCommonServices.CommonCheckIsServiceAuthorized
{
    public partial class ConfirmDialogBoxADC : PSDialogBoxGeneric
    {

        public enum ModalResult
        {
          mrCancel,
          mrOk,  
          mrNone,
          mrError
        }

        /// <summary>
        /// {0} takes kernel.DomainId, so each domain resolves its own function manager element.
        /// </summary>
        const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";

        public ConfirmDialogBoxADC()
        {
            InitializeComponent();
            this.ShowTitleBar = true;
        }

        public override void BuildLayout(string context)
        {
            base.BuildLayout(context);
        }

        /// <summary>
        /// Show modal box
        /// </summary>
        public static ModalResult ShowModal(IKernel kernel, object[] userData)
        {
            ConfirmDialogBoxADC.ModalResult modalResult;
            // Stays mrNone if the manager is not found or returns a null or empty array.
            modalResult = ConfirmDialogBoxADC.ModalResult.mrNone;
            try
            {
                FunctionsManagerBrick functionManager =
                            kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(
                    string.Format(cFunctionManagerBrickPath, kernel.DomainId));

                if (functionManager != null)
                {
                    object[] resultFct = functionManager.DisplayComplexDialogBox("ConfirmDialogBoxADC", userData);
                    if (resultFct != null)
                    {
                        if (resultFct.Length > 0)
                        {
                            // The first element is unboxed as ModalResult; if this or any earlier
                            // call throws, the catch turns the result into mrError.
                            modalResult = (ConfirmDialogBoxADC.ModalResult)resultFct[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
                modalResult = ConfirmDialogBoxADC.ModalResult.mrError;
            }
            return modalResult;
        }

        public override void SetUserData(params object[] userData)
        {
            base.SetUserData(userData);
            IList<string> message = userData[0] as IList<string>;
            // The labels change only for exactly two strings; any other count leaves the designer
            // text in place.
            if(message.Count == 2)
            {
               confirmationLabel.Text = message[0];
               question.Text = message[1];
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            CloseDialogBox();
        }
      
    }
}
