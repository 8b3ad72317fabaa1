namespace IonSdsPlugin.Admin
{
    partial class IonSdsPluginUserControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IonSdsPluginUserControl));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.labelModel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelFirmwareVersion = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.labelOutput1 = new System.Windows.Forms.Label();
            this.labelOutput2 = new System.Windows.Forms.Label();
            this.labelOutput3 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.comboBoxProtocol = new System.Windows.Forms.ComboBox();
            this.textBoxIPAddress = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.textBoxDesc = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.bridgeBox = new System.Windows.Forms.GroupBox();
            this.checkUseDefaultBridgeCred = new System.Windows.Forms.CheckBox();
            this.textBridgePassword = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBridgeUsername = new System.Windows.Forms.TextBox();
            this.labelWarning = new System.Windows.Forms.Label();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.imagingServerBox = new System.Windows.Forms.GroupBox();
            this.textImagingPassword = new System.Windows.Forms.TextBox();
            this.textImagingUsername = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.ImagingServerCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.bridgeBox.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.imagingServerBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(130, 17);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(279, 20);
            this.textBoxName.TabIndex = 1;
            this.textBoxName.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Model:";
            // 
            // labelModel
            // 
            this.labelModel.AutoSize = true;
            this.labelModel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelModel.Location = new System.Drawing.Point(110, 51);
            this.labelModel.Name = "labelModel";
            this.labelModel.Size = new System.Drawing.Size(60, 13);
            this.labelModel.TabIndex = 3;
            this.labelModel.Text = "Unknown";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 76);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Serial Number:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(13, 103);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(90, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Firmware Version:";
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSerialNumber.Location = new System.Drawing.Point(110, 76);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(60, 13);
            this.labelSerialNumber.TabIndex = 7;
            this.labelSerialNumber.Text = "Unknown";
            // 
            // labelFirmwareVersion
            // 
            this.labelFirmwareVersion.AutoSize = true;
            this.labelFirmwareVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFirmwareVersion.Location = new System.Drawing.Point(110, 103);
            this.labelFirmwareVersion.Name = "labelFirmwareVersion";
            this.labelFirmwareVersion.Size = new System.Drawing.Size(60, 13);
            this.labelFirmwareVersion.TabIndex = 8;
            this.labelFirmwareVersion.Text = "Unknown";
            this.labelFirmwareVersion.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(13, 133);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(88, 13);
            this.label9.TabIndex = 10;
            this.label9.Text = "Display Output 1:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(13, 162);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(88, 13);
            this.label10.TabIndex = 11;
            this.label10.Text = "Display Output 2:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(13, 192);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(88, 13);
            this.label11.TabIndex = 12;
            this.label11.Text = "Display Output 3:";
            // 
            // labelOutput1
            // 
            this.labelOutput1.AutoSize = true;
            this.labelOutput1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOutput1.Location = new System.Drawing.Point(110, 132);
            this.labelOutput1.Name = "labelOutput1";
            this.labelOutput1.Size = new System.Drawing.Size(92, 13);
            this.labelOutput1.TabIndex = 12;
            this.labelOutput1.Text = "Not Connected";
            // 
            // labelOutput2
            // 
            this.labelOutput2.AutoSize = true;
            this.labelOutput2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOutput2.Location = new System.Drawing.Point(110, 162);
            this.labelOutput2.Name = "labelOutput2";
            this.labelOutput2.Size = new System.Drawing.Size(92, 13);
            this.labelOutput2.TabIndex = 13;
            this.labelOutput2.Text = "Not Connected";
            // 
            // labelOutput3
            // 
            this.labelOutput3.AutoSize = true;
            this.labelOutput3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOutput3.Location = new System.Drawing.Point(110, 192);
            this.labelOutput3.Name = "labelOutput3";
            this.labelOutput3.Size = new System.Drawing.Size(92, 13);
            this.labelOutput3.TabIndex = 14;
            this.labelOutput3.Text = "Not Connected";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(114, 128);
            this.textBoxPassword.MaxLength = 32;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(199, 20);
            this.textBoxPassword.TabIndex = 26;
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.WordWrap = false;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(114, 94);
            this.textBoxUsername.MaxLength = 32;
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(199, 20);
            this.textBoxUsername.TabIndex = 25;
            this.textBoxUsername.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // comboBoxProtocol
            // 
            this.comboBoxProtocol.FormattingEnabled = true;
            this.comboBoxProtocol.Items.AddRange(new object[] {
            "HTTP",
            "HTTPS"});
            this.comboBoxProtocol.Location = new System.Drawing.Point(114, 60);
            this.comboBoxProtocol.Name = "comboBoxProtocol";
            this.comboBoxProtocol.Size = new System.Drawing.Size(100, 21);
            this.comboBoxProtocol.TabIndex = 24;
            this.comboBoxProtocol.Text = "HTTP";
            this.comboBoxProtocol.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Location = new System.Drawing.Point(114, 28);
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new System.Drawing.Size(132, 20);
            this.textBoxIPAddress.TabIndex = 23;
            this.textBoxIPAddress.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(18, 131);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(56, 13);
            this.label16.TabIndex = 22;
            this.label16.Text = "Password:";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(18, 97);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(58, 13);
            this.label17.TabIndex = 21;
            this.label17.Text = "Username:";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(18, 63);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(49, 13);
            this.label18.TabIndex = 20;
            this.label18.Text = "Protocol:";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(18, 31);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(61, 13);
            this.label19.TabIndex = 19;
            this.label19.Text = "IP Address:";
            // 
            // textBoxDesc
            // 
            this.textBoxDesc.AcceptsReturn = true;
            this.textBoxDesc.AllowDrop = true;
            this.textBoxDesc.Location = new System.Drawing.Point(129, 52);
            this.textBoxDesc.Multiline = true;
            this.textBoxDesc.Name = "textBoxDesc";
            this.textBoxDesc.Size = new System.Drawing.Size(279, 84);
            this.textBoxDesc.TabIndex = 18;
            this.textBoxDesc.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(13, 55);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(63, 13);
            this.label20.TabIndex = 17;
            this.label20.Text = "Description:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.labelStatus);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.labelModel);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.labelSerialNumber);
            this.groupBox1.Controls.Add(this.labelFirmwareVersion);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.labelOutput1);
            this.groupBox1.Controls.Add(this.labelOutput2);
            this.groupBox1.Controls.Add(this.labelOutput3);
            this.groupBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.groupBox1.Location = new System.Drawing.Point(16, 470);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(488, 225);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Device Information";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 26);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Status:";
            // 
            // labelStatus
            // 
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(111, 26);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(355, 23);
            this.labelStatus.TabIndex = 14;
            this.labelStatus.Text = "Unknown";
            // 
            // bridgeBox
            // 
            this.bridgeBox.Controls.Add(this.checkUseDefaultBridgeCred);
            this.bridgeBox.Controls.Add(this.textBridgePassword);
            this.bridgeBox.Controls.Add(this.label8);
            this.bridgeBox.Controls.Add(this.label3);
            this.bridgeBox.Controls.Add(this.textBridgeUsername);
            this.bridgeBox.Location = new System.Drawing.Point(16, 327);
            this.bridgeBox.Name = "bridgeBox";
            this.bridgeBox.Size = new System.Drawing.Size(488, 127);
            this.bridgeBox.TabIndex = 28;
            this.bridgeBox.TabStop = false;
            this.bridgeBox.Text = "Open Video Bridge Connectivity";
            // 
            // checkUseDefaultBridgeCred
            // 
            this.checkUseDefaultBridgeCred.AutoSize = true;
            this.checkUseDefaultBridgeCred.Checked = true;
            this.checkUseDefaultBridgeCred.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkUseDefaultBridgeCred.Location = new System.Drawing.Point(16, 30);
            this.checkUseDefaultBridgeCred.Name = "checkUseDefaultBridgeCred";
            this.checkUseDefaultBridgeCred.Size = new System.Drawing.Size(170, 17);
            this.checkUseDefaultBridgeCred.TabIndex = 15;
            this.checkUseDefaultBridgeCred.Text = "Use Default Bridge Credentials";
            this.checkUseDefaultBridgeCred.UseVisualStyleBackColor = true;
            this.checkUseDefaultBridgeCred.CheckedChanged += new System.EventHandler(this.OnUseDefaultBridgeCheckedChanged);
            // 
            // textBridgePassword
            // 
            this.textBridgePassword.Enabled = false;
            this.textBridgePassword.Location = new System.Drawing.Point(113, 87);
            this.textBridgePassword.MaxLength = 32;
            this.textBridgePassword.Name = "textBridgePassword";
            this.textBridgePassword.Size = new System.Drawing.Size(181, 20);
            this.textBridgePassword.TabIndex = 19;
            this.textBridgePassword.UseSystemPasswordChar = true;
            this.textBridgePassword.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(13, 63);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(91, 13);
            this.label8.TabIndex = 16;
            this.label8.Text = "Bridge Username:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Bridge Password:";
            // 
            // textBridgeUsername
            // 
            this.textBridgeUsername.Enabled = false;
            this.textBridgeUsername.Location = new System.Drawing.Point(113, 60);
            this.textBridgeUsername.MaxLength = 32;
            this.textBridgeUsername.Name = "textBridgeUsername";
            this.textBridgeUsername.Size = new System.Drawing.Size(181, 20);
            this.textBridgeUsername.TabIndex = 17;
            this.textBridgeUsername.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // labelWarning
            // 
            this.labelWarning.AutoSize = true;
            this.labelWarning.ForeColor = System.Drawing.Color.Red;
            this.labelWarning.Location = new System.Drawing.Point(13, 747);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new System.Drawing.Size(549, 26);
            this.labelWarning.TabIndex = 29;
            this.labelWarning.Text = resources.GetString("labelWarning.Text");
            this.labelWarning.Visible = false;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new System.Drawing.Point(345, 126);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(121, 23);
            this.btnTestConnection.TabIndex = 30;
            this.btnTestConnection.Text = "Test Connection";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label19);
            this.groupBox3.Controls.Add(this.btnTestConnection);
            this.groupBox3.Controls.Add(this.label18);
            this.groupBox3.Controls.Add(this.label17);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.textBoxIPAddress);
            this.groupBox3.Controls.Add(this.textBoxPassword);
            this.groupBox3.Controls.Add(this.comboBoxProtocol);
            this.groupBox3.Controls.Add(this.textBoxUsername);
            this.groupBox3.Location = new System.Drawing.Point(16, 155);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(488, 156);
            this.groupBox3.TabIndex = 31;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Network Configuration";
            // 
            // imagingServerBox
            // 
            this.imagingServerBox.Controls.Add(this.textImagingPassword);
            this.imagingServerBox.Controls.Add(this.textImagingUsername);
            this.imagingServerBox.Controls.Add(this.label12);
            this.imagingServerBox.Controls.Add(this.label13);
            this.imagingServerBox.Controls.Add(this.ImagingServerCheckBox);
            this.imagingServerBox.Location = new System.Drawing.Point(16, 327);
            this.imagingServerBox.Name = "imagingServerBox";
            this.imagingServerBox.Size = new System.Drawing.Size(488, 127);
            this.imagingServerBox.TabIndex = 32;
            this.imagingServerBox.TabStop = false;
            this.imagingServerBox.Text = "Imaging Server Connectivity";
            // 
            // textImagingPassword
            // 
            this.textImagingPassword.Enabled = false;
            this.textImagingPassword.Location = new System.Drawing.Point(113, 87);
            this.textImagingPassword.MaxLength = 32;
            this.textImagingPassword.Name = "textImagingPassword";
            this.textImagingPassword.Size = new System.Drawing.Size(181, 20);
            this.textImagingPassword.TabIndex = 23;
            this.textImagingPassword.UseSystemPasswordChar = true;
            this.textImagingPassword.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // textImagingUsername
            // 
            this.textImagingUsername.Enabled = false;
            this.textImagingUsername.Location = new System.Drawing.Point(113, 60);
            this.textImagingUsername.MaxLength = 32;
            this.textImagingUsername.Name = "textImagingUsername";
            this.textImagingUsername.Size = new System.Drawing.Size(181, 20);
            this.textImagingUsername.TabIndex = 22;
            this.textImagingUsername.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(13, 90);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(96, 13);
            this.label12.TabIndex = 21;
            this.label12.Text = "Imaging Password:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(13, 63);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(98, 13);
            this.label13.TabIndex = 20;
            this.label13.Text = "Imaging Username:";
            // 
            // ImagingServerCheckBox
            // 
            this.ImagingServerCheckBox.AutoSize = true;
            this.ImagingServerCheckBox.Checked = true;
            this.ImagingServerCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ImagingServerCheckBox.Location = new System.Drawing.Point(16, 30);
            this.ImagingServerCheckBox.Name = "ImagingServerCheckBox";
            this.ImagingServerCheckBox.Size = new System.Drawing.Size(211, 17);
            this.ImagingServerCheckBox.TabIndex = 15;
            this.ImagingServerCheckBox.Text = "Use Default Imaging Server Credentials";
            this.ImagingServerCheckBox.UseVisualStyleBackColor = true;
            this.ImagingServerCheckBox.CheckedChanged += new System.EventHandler(this.ImagingServerCheckBox_CheckedChanged);
            // 
            // IonSdsPluginUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.labelWarning);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxDesc);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bridgeBox);
            this.Controls.Add(this.imagingServerBox);
            this.Name = "IonSdsPluginUserControl";
            this.Size = new System.Drawing.Size(718, 785);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.bridgeBox.ResumeLayout(false);
            this.bridgeBox.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.imagingServerBox.ResumeLayout(false);
            this.imagingServerBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelSerialNumber;
        private System.Windows.Forms.Label labelFirmwareVersion;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label labelOutput1;
        private System.Windows.Forms.Label labelOutput2;
        private System.Windows.Forms.Label labelOutput3;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.ComboBox comboBoxProtocol;
        private System.Windows.Forms.TextBox textBoxIPAddress;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox textBoxDesc;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox bridgeBox;
        private System.Windows.Forms.CheckBox checkUseDefaultBridgeCred;
        private System.Windows.Forms.TextBox textBridgePassword;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBridgeUsername;
        private System.Windows.Forms.Label labelWarning;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button btnTestConnection;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox imagingServerBox;
        private System.Windows.Forms.TextBox textImagingPassword;
        private System.Windows.Forms.TextBox textImagingUsername;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox ImagingServerCheckBox;
    }
}
