namespace ATV71SystemCommonServices.CommonCheckOperationAllowed
{
    partial class CommonCheckOperationAllowedDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnFactorySettings = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(300, 60);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "The drive is in configuration fault (CFF). Continue, or reset the drive to factory settings?";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(60, 84);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Continue";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnFactorySettings
            // 
            this.btnFactorySettings.Location = new System.Drawing.Point(170, 84);
            this.btnFactorySettings.Name = "btnFactorySettings";
            this.btnFactorySettings.Size = new System.Drawing.Size(100, 23);
            this.btnFactorySettings.TabIndex = 2;
            this.btnFactorySettings.Text = "Factory settings";
            this.btnFactorySettings.UseVisualStyleBackColor = true;
            this.btnFactorySettings.Click += new System.EventHandler(this.btnFactorySettings_Click);
            // 
            // CommonCheckOperationAllowedDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnFactorySettings);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.messageLabel);
            this.Name = "CommonCheckOperationAllowedDlg";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.Get;
            this.Size = new System.Drawing.Size(324, 120);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnFactorySettings;
    }
}
