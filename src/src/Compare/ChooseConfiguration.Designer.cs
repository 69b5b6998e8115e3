using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ATV71SystemCommonServices.src.Compare
{
	/// <summary>
	/// Description résumée de ChooseConfiguration.
	/// </summary>
	public partial class ChooseConfiguration
	{
		/// <summary> 
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private RadioButton radioButtonConf0;
        private RadioButton radioButtonConf1;
        private RadioButton radioButtonConf2;
        private Button btnOk;
        private Label label1;

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur de composants
		/// <summary> 
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            this.radioButtonConf0 = new System.Windows.Forms.RadioButton();
            this.radioButtonConf1 = new System.Windows.Forms.RadioButton();
            this.radioButtonConf2 = new System.Windows.Forms.RadioButton();
            this.btnOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // radioButtonConf0
            // 
            this.radioButtonConf0.AutoSize = true;
            this.radioButtonConf0.Location = new System.Drawing.Point(105, 69);
            this.radioButtonConf0.Name = "radioButtonConf0";
            this.radioButtonConf0.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf0.TabIndex = 0;
            this.radioButtonConf0.TabStop = true;
            this.radioButtonConf0.Text = "Conf 0";
            this.radioButtonConf0.UseVisualStyleBackColor = true;
            this.radioButtonConf0.CheckedChanged += new System.EventHandler(this.radioButtonConf0_CheckedChanged);
            // 
            // radioButtonConf1
            // 
            this.radioButtonConf1.AutoSize = true;
            this.radioButtonConf1.Location = new System.Drawing.Point(105, 106);
            this.radioButtonConf1.Name = "radioButtonConf1";
            this.radioButtonConf1.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf1.TabIndex = 1;
            this.radioButtonConf1.TabStop = true;
            this.radioButtonConf1.Text = "Conf 1";
            this.radioButtonConf1.UseVisualStyleBackColor = true;
            this.radioButtonConf1.CheckedChanged += new System.EventHandler(this.radioButtonConf1_CheckedChanged);
            // 
            // radioButtonConf2
            // 
            this.radioButtonConf2.AutoSize = true;
            this.radioButtonConf2.Location = new System.Drawing.Point(105, 144);
            this.radioButtonConf2.Name = "radioButtonConf2";
            this.radioButtonConf2.Size = new System.Drawing.Size(56, 17);
            this.radioButtonConf2.TabIndex = 2;
            this.radioButtonConf2.TabStop = true;
            this.radioButtonConf2.Text = "Conf 2";
            this.radioButtonConf2.UseVisualStyleBackColor = true;
            this.radioButtonConf2.CheckedChanged += new System.EventHandler(this.radioButtonConf2_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(81, 183);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(201, 26);
            this.label1.TabIndex = 4;
            this.label1.Text = "Choose the configuration from the saved \r\nproject that you want to compare with";
            // 
            // ChooseConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.radioButtonConf2);
            this.Controls.Add(this.radioButtonConf1);
            this.Controls.Add(this.radioButtonConf0);
            this.Name = "ChooseConfiguration";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.NONE;
            this.Size = new System.Drawing.Size(266, 254);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
