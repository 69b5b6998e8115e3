/*
 * Dialog box shown after product identification is updated, with an information icon and a result
 * label whose text and layout come from the form's resource file. The constructor builds the
 * controls, and BuildLayout sets the title and turns the OK button into a Connect button.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GUILibraryInterfaces.DialogBox;


namespace ATV71SystemCommonServices.src.CommonIdentification
{
    public class UpdateIdentificationResult : PSDialogBoxStandard
    {
        #region Constants

        public const string resultFromUpdateIdentificationId = "ResultFromUpdateIdentificationId";

        #endregion Constants
        #region Attributes
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblIdentificationUpdateResult;
        #endregion Attributes

        #region Constructors
        public UpdateIdentificationResult()
        {
            InitializeComponent();            
        }
        #endregion Constructors

        #region Base dialog box

        /// <summary>
        /// Runs the base layout first and then sets the title and OK caption; AutoSize lets the
        /// button grow to fit "Connect".
        /// </summary>
        public override void BuildLayout(string context)
        {
            base.BuildLayout(context);
            this.Title = "Product Identification Result";
            this.CommandBar.buttonOK.Text = "Connect";
            this.CommandBar.buttonOK.AutoSize = true;
        }
        #endregion Base dialog box

        #region Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose call releases the designer container; calls with disposing
            // false skip it and go straight to the base.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }




        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateIdentificationResult));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblIdentificationUpdateResult = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ATV71SystemCommonServices.Properties.Resources.Information;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // lblIdentificationUpdateResult
            // 
            resources.ApplyResources(this.lblIdentificationUpdateResult, "lblIdentificationUpdateResult");
            this.lblIdentificationUpdateResult.Name = "lblIdentificationUpdateResult";
            // 
            // UpdateIdentificationResult
            // 
            resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblIdentificationUpdateResult);
            this.Controls.Add(this.pictureBox1);
            this.DialogBoxStyle = GUILibraryInterfaces.DialogBox.DialogBoxStyle.StandardDBF;
            this.Name = "UpdateIdentificationResult";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.lblIdentificationUpdateResult, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }

}
