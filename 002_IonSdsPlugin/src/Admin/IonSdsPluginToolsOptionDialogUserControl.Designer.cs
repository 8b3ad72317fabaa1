namespace IonSdsPlugin.Admin
{
    partial class IonSdsPluginToolsOptionDialogUserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.onvifBridgeBox = new System.Windows.Forms.GroupBox();
            this.onvifBridgePassword = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.onvifBridgeUsername = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textRtspPort = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textIPAddress = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.modeComboBox = new System.Windows.Forms.ComboBox();
            this.optionsBox = new System.Windows.Forms.GroupBox();
            this.imagingServerBox = new System.Windows.Forms.GroupBox();
            this.imagingServerPassword = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.imagingServerUsername = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.onvifBridgeBox.SuspendLayout();
            this.optionsBox.SuspendLayout();
            this.imagingServerBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // onvifBridgeBox
            // 
            this.onvifBridgeBox.Controls.Add(this.onvifBridgePassword);
            this.onvifBridgeBox.Controls.Add(this.label6);
            this.onvifBridgeBox.Controls.Add(this.onvifBridgeUsername);
            this.onvifBridgeBox.Controls.Add(this.label5);
            this.onvifBridgeBox.Controls.Add(this.label4);
            this.onvifBridgeBox.Controls.Add(this.textRtspPort);
            this.onvifBridgeBox.Controls.Add(this.label3);
            this.onvifBridgeBox.Controls.Add(this.textIPAddress);
            this.onvifBridgeBox.Controls.Add(this.label2);
            this.onvifBridgeBox.Controls.Add(this.label1);
            this.onvifBridgeBox.Enabled = false;
            this.onvifBridgeBox.Location = new System.Drawing.Point(6, 46);
            this.onvifBridgeBox.Name = "onvifBridgeBox";
            this.onvifBridgeBox.Size = new System.Drawing.Size(413, 233);
            this.onvifBridgeBox.TabIndex = 3;
            this.onvifBridgeBox.TabStop = false;
            this.onvifBridgeBox.Text = "Milestone Open Network Bridge";
            this.onvifBridgeBox.Visible = false;
            // 
            // onvifBridgePassword
            // 
            this.onvifBridgePassword.Location = new System.Drawing.Point(108, 179);
            this.onvifBridgePassword.MaxLength = 32;
            this.onvifBridgePassword.Name = "onvifBridgePassword";
            this.onvifBridgePassword.Size = new System.Drawing.Size(150, 20);
            this.onvifBridgePassword.TabIndex = 9;
            this.onvifBridgePassword.UseSystemPasswordChar = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(22, 182);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(56, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Password:";
            // 
            // onvifBridgeUsername
            // 
            this.onvifBridgeUsername.Location = new System.Drawing.Point(108, 150);
            this.onvifBridgeUsername.MaxLength = 32;
            this.onvifBridgeUsername.Name = "onvifBridgeUsername";
            this.onvifBridgeUsername.Size = new System.Drawing.Size(150, 20);
            this.onvifBridgeUsername.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 153);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Username:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(19, 125);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(310, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Default Credentials (can be overridden for each SDS)";
            // 
            // textRtspPort
            // 
            this.textRtspPort.Location = new System.Drawing.Point(108, 82);
            this.textRtspPort.Name = "textRtspPort";
            this.textRtspPort.Size = new System.Drawing.Size(67, 20);
            this.textRtspPort.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 85);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "RTSP Port:";
            // 
            // textIPAddress
            // 
            this.textIPAddress.Location = new System.Drawing.Point(108, 54);
            this.textIPAddress.Name = "textIPAddress";
            this.textIPAddress.Size = new System.Drawing.Size(150, 20);
            this.textIPAddress.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 57);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "IP Address:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(19, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Open Network Bridge Settings";
            // 
            // modeComboBox
            // 
            this.modeComboBox.FormattingEnabled = true;
            this.modeComboBox.Items.AddRange(new object[] {
            "Milestone Open Network Bridge",
            "Imaging Server"});
            this.modeComboBox.Location = new System.Drawing.Point(6, 19);
            this.modeComboBox.Name = "modeComboBox";
            this.modeComboBox.Size = new System.Drawing.Size(175, 21);
            this.modeComboBox.TabIndex = 4;
            this.modeComboBox.SelectedIndexChanged += new System.EventHandler(this.modeComboBox_SelectedIndexChanged);
            // 
            // optionsBox
            // 
            this.optionsBox.Controls.Add(this.modeComboBox);
            this.optionsBox.Controls.Add(this.imagingServerBox);
            this.optionsBox.Controls.Add(this.onvifBridgeBox);
            this.optionsBox.Location = new System.Drawing.Point(3, 3);
            this.optionsBox.Name = "optionsBox";
            this.optionsBox.Size = new System.Drawing.Size(425, 299);
            this.optionsBox.TabIndex = 5;
            this.optionsBox.TabStop = false;
            this.optionsBox.Text = "Options";
            // 
            // imagingServerBox
            // 
            this.imagingServerBox.Controls.Add(this.imagingServerPassword);
            this.imagingServerBox.Controls.Add(this.label7);
            this.imagingServerBox.Controls.Add(this.imagingServerUsername);
            this.imagingServerBox.Controls.Add(this.label8);
            this.imagingServerBox.Controls.Add(this.label9);
            this.imagingServerBox.Enabled = false;
            this.imagingServerBox.Location = new System.Drawing.Point(6, 46);
            this.imagingServerBox.Name = "imagingServerBox";
            this.imagingServerBox.Size = new System.Drawing.Size(413, 115);
            this.imagingServerBox.TabIndex = 5;
            this.imagingServerBox.TabStop = false;
            this.imagingServerBox.Text = "Imaging Server";
            this.imagingServerBox.Visible = false;
            // 
            // imagingServerPassword
            // 
            this.imagingServerPassword.Location = new System.Drawing.Point(108, 82);
            this.imagingServerPassword.MaxLength = 32;
            this.imagingServerPassword.Name = "imagingServerPassword";
            this.imagingServerPassword.Size = new System.Drawing.Size(150, 20);
            this.imagingServerPassword.TabIndex = 9;
            this.imagingServerPassword.UseSystemPasswordChar = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(22, 85);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(56, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "Password:";
            // 
            // imagingServerUsername
            // 
            this.imagingServerUsername.Location = new System.Drawing.Point(108, 54);
            this.imagingServerUsername.MaxLength = 32;
            this.imagingServerUsername.Name = "imagingServerUsername";
            this.imagingServerUsername.Size = new System.Drawing.Size(150, 20);
            this.imagingServerUsername.TabIndex = 7;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(22, 57);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 6;
            this.label8.Text = "Username:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(19, 29);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(310, 13);
            this.label9.TabIndex = 5;
            this.label9.Text = "Default Credentials (can be overridden for each SDS)";
            // 
            // IonSdsPluginToolsOptionDialogUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.optionsBox);
            this.Name = "IonSdsPluginToolsOptionDialogUserControl";
            this.Size = new System.Drawing.Size(435, 316);
            this.onvifBridgeBox.ResumeLayout(false);
            this.onvifBridgeBox.PerformLayout();
            this.optionsBox.ResumeLayout(false);
            this.imagingServerBox.ResumeLayout(false);
            this.imagingServerBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox onvifBridgeBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox onvifBridgePassword;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox onvifBridgeUsername;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textRtspPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textIPAddress;
        private System.Windows.Forms.ComboBox modeComboBox;
        private System.Windows.Forms.GroupBox optionsBox;
        private System.Windows.Forms.GroupBox imagingServerBox;
        private System.Windows.Forms.TextBox imagingServerPassword;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox imagingServerUsername;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
    }
}
