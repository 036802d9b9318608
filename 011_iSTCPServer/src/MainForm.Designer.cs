namespace iSTCPServer
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.TCPSTraffic = new System.Windows.Forms.GroupBox();
            this.MLLog = new System.Windows.Forms.TextBox();
            this.ShowMLTraffic = new System.Windows.Forms.CheckBox();
            this.MLNameConfig = new System.Windows.Forms.GroupBox();
            this.EMLName = new System.Windows.Forms.TextBox();
            this.LMLName = new System.Windows.Forms.Label();
            this.BChangeName = new System.Windows.Forms.Button();
            this.MLControl = new System.Windows.Forms.GroupBox();
            this.LMasterIP = new System.Windows.Forms.Label();
            this.rbMaster = new System.Windows.Forms.RadioButton();
            this.rbLocal = new System.Windows.Forms.RadioButton();
            this.MLLocalPicture = new System.Windows.Forms.PictureBox();
            this.MLConnectedPicture = new System.Windows.Forms.PictureBox();
            this.TCPSConfig = new System.Windows.Forms.GroupBox();
            this.nudPort = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.StartServerBtn = new System.Windows.Forms.Button();
            this.StopServerBtn = new System.Windows.Forms.Button();
            this.TCPSTraffic.SuspendLayout();
            this.MLNameConfig.SuspendLayout();
            this.MLControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MLLocalPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MLConnectedPicture)).BeginInit();
            this.TCPSConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
            this.SuspendLayout();
            // 
            // TCPSTraffic
            // 
            this.TCPSTraffic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TCPSTraffic.Controls.Add(this.MLLog);
            this.TCPSTraffic.Controls.Add(this.ShowMLTraffic);
            this.TCPSTraffic.Location = new System.Drawing.Point(181, 12);
            this.TCPSTraffic.Name = "TCPSTraffic";
            this.TCPSTraffic.Size = new System.Drawing.Size(241, 368);
            this.TCPSTraffic.TabIndex = 68;
            this.TCPSTraffic.TabStop = false;
            this.TCPSTraffic.Text = " Traffic ";
            // 
            // MLLog
            // 
            this.MLLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MLLog.BackColor = System.Drawing.SystemColors.Control;
            this.MLLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.MLLog.Location = new System.Drawing.Point(7, 20);
            this.MLLog.Multiline = true;
            this.MLLog.Name = "MLLog";
            this.MLLog.ReadOnly = true;
            this.MLLog.Size = new System.Drawing.Size(228, 319);
            this.MLLog.TabIndex = 1;
            // 
            // ShowMLTraffic
            // 
            this.ShowMLTraffic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ShowMLTraffic.AutoSize = true;
            this.ShowMLTraffic.Location = new System.Drawing.Point(7, 345);
            this.ShowMLTraffic.Name = "ShowMLTraffic";
            this.ShowMLTraffic.Size = new System.Drawing.Size(82, 17);
            this.ShowMLTraffic.TabIndex = 0;
            this.ShowMLTraffic.Text = "Show traffic";
            this.ShowMLTraffic.UseVisualStyleBackColor = true;
            // 
            // MLNameConfig
            // 
            this.MLNameConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MLNameConfig.Controls.Add(this.EMLName);
            this.MLNameConfig.Controls.Add(this.LMLName);
            this.MLNameConfig.Controls.Add(this.BChangeName);
            this.MLNameConfig.Location = new System.Drawing.Point(6, 387);
            this.MLNameConfig.Name = "MLNameConfig";
            this.MLNameConfig.Size = new System.Drawing.Size(169, 76);
            this.MLNameConfig.TabIndex = 69;
            this.MLNameConfig.TabStop = false;
            this.MLNameConfig.Text = " Name ";
            // 
            // EMLName
            // 
            this.EMLName.Location = new System.Drawing.Point(75, 16);
            this.EMLName.Name = "EMLName";
            this.EMLName.Size = new System.Drawing.Size(80, 20);
            this.EMLName.TabIndex = 2;
            // 
            // LMLName
            // 
            this.LMLName.Location = new System.Drawing.Point(6, 20);
            this.LMLName.Name = "LMLName";
            this.LMLName.Size = new System.Drawing.Size(64, 13);
            this.LMLName.TabIndex = 1;
            this.LMLName.Text = "iSTCPServer";
            // 
            // BChangeName
            // 
            this.BChangeName.Location = new System.Drawing.Point(47, 45);
            this.BChangeName.Name = "BChangeName";
            this.BChangeName.Size = new System.Drawing.Size(75, 23);
            this.BChangeName.TabIndex = 0;
            this.BChangeName.Text = "Change";
            this.BChangeName.UseVisualStyleBackColor = true;
            this.BChangeName.Click += new System.EventHandler(this.BChangeName_Click);
            // 
            // MLControl
            // 
            this.MLControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MLControl.Controls.Add(this.LMasterIP);
            this.MLControl.Controls.Add(this.rbMaster);
            this.MLControl.Controls.Add(this.rbLocal);
            this.MLControl.Location = new System.Drawing.Point(181, 386);
            this.MLControl.Name = "MLControl";
            this.MLControl.Size = new System.Drawing.Size(155, 77);
            this.MLControl.TabIndex = 70;
            this.MLControl.TabStop = false;
            this.MLControl.Text = " Control ";
            // 
            // LMasterIP
            // 
            this.LMasterIP.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LMasterIP.Location = new System.Drawing.Point(75, 59);
            this.LMasterIP.Name = "LMasterIP";
            this.LMasterIP.Size = new System.Drawing.Size(74, 12);
            this.LMasterIP.TabIndex = 2;
            this.LMasterIP.Text = "192.168.100.106";
            this.LMasterIP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rbMaster
            // 
            this.rbMaster.AutoSize = true;
            this.rbMaster.Location = new System.Drawing.Point(10, 43);
            this.rbMaster.Name = "rbMaster";
            this.rbMaster.Size = new System.Drawing.Size(66, 17);
            this.rbMaster.TabIndex = 1;
            this.rbMaster.Text = "iSMaster";
            this.rbMaster.UseVisualStyleBackColor = true;
            this.rbMaster.Click += new System.EventHandler(this.rbMaster_CheckedChanged);
            // 
            // rbLocal
            // 
            this.rbLocal.AutoSize = true;
            this.rbLocal.Checked = true;
            this.rbLocal.Location = new System.Drawing.Point(10, 20);
            this.rbLocal.Name = "rbLocal";
            this.rbLocal.Size = new System.Drawing.Size(51, 17);
            this.rbLocal.TabIndex = 0;
            this.rbLocal.TabStop = true;
            this.rbLocal.Text = "Local";
            this.rbLocal.UseVisualStyleBackColor = true;
            this.rbLocal.Click += new System.EventHandler(this.rbLocal_CheckedChanged);
            // 
            // MLLocalPicture
            // 
            this.MLLocalPicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MLLocalPicture.Image = global::iSTCPServer.Properties.Resources.MLLocal;
            this.MLLocalPicture.Location = new System.Drawing.Point(350, 386);
            this.MLLocalPicture.Name = "MLLocalPicture";
            this.MLLocalPicture.Size = new System.Drawing.Size(77, 77);
            this.MLLocalPicture.TabIndex = 71;
            this.MLLocalPicture.TabStop = false;
            // 
            // MLConnectedPicture
            // 
            this.MLConnectedPicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.MLConnectedPicture.Image = global::iSTCPServer.Properties.Resources.MLConnected;
            this.MLConnectedPicture.Location = new System.Drawing.Point(350, 386);
            this.MLConnectedPicture.Name = "MLConnectedPicture";
            this.MLConnectedPicture.Size = new System.Drawing.Size(77, 77);
            this.MLConnectedPicture.TabIndex = 72;
            this.MLConnectedPicture.TabStop = false;
            this.MLConnectedPicture.Visible = false;
            // 
            // TCPSConfig
            // 
            this.TCPSConfig.Controls.Add(this.StopServerBtn);
            this.TCPSConfig.Controls.Add(this.StartServerBtn);
            this.TCPSConfig.Controls.Add(this.nudPort);
            this.TCPSConfig.Controls.Add(this.label1);
            this.TCPSConfig.Location = new System.Drawing.Point(6, 13);
            this.TCPSConfig.Name = "TCPSConfig";
            this.TCPSConfig.Size = new System.Drawing.Size(169, 367);
            this.TCPSConfig.TabIndex = 73;
            this.TCPSConfig.TabStop = false;
            this.TCPSConfig.Text = "Config";
            // 
            // nudPort
            // 
            this.nudPort.Location = new System.Drawing.Point(87, 17);
            this.nudPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nudPort.Minimum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new System.Drawing.Size(68, 20);
            this.nudPort.TabIndex = 1;
            this.nudPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudPort.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.nudPort.ValueChanged += new System.EventHandler(this.nudPort_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Port";
            // 
            // StartServerBtn
            // 
            this.StartServerBtn.Location = new System.Drawing.Point(8, 340);
            this.StartServerBtn.Name = "StartServerBtn";
            this.StartServerBtn.Size = new System.Drawing.Size(75, 23);
            this.StartServerBtn.TabIndex = 2;
            this.StartServerBtn.Text = "Start";
            this.StartServerBtn.UseVisualStyleBackColor = true;
            this.StartServerBtn.Click += new System.EventHandler(this.StartServerBtn_Click);
            // 
            // StopServerBtn
            // 
            this.StopServerBtn.Location = new System.Drawing.Point(89, 340);
            this.StopServerBtn.Name = "StopServerBtn";
            this.StopServerBtn.Size = new System.Drawing.Size(75, 23);
            this.StopServerBtn.TabIndex = 3;
            this.StopServerBtn.Text = "Stop";
            this.StopServerBtn.UseVisualStyleBackColor = true;
            this.StopServerBtn.Click += new System.EventHandler(this.StopServerBtn_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(427, 463);
            this.Controls.Add(this.TCPSConfig);
            this.Controls.Add(this.MLControl);
            this.Controls.Add(this.MLNameConfig);
            this.Controls.Add(this.TCPSTraffic);
            this.Controls.Add(this.MLLocalPicture);
            this.Controls.Add(this.MLConnectedPicture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "iSTCPServer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.TCPSTraffic.ResumeLayout(false);
            this.TCPSTraffic.PerformLayout();
            this.MLNameConfig.ResumeLayout(false);
            this.MLNameConfig.PerformLayout();
            this.MLControl.ResumeLayout(false);
            this.MLControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MLLocalPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MLConnectedPicture)).EndInit();
            this.TCPSConfig.ResumeLayout(false);
            this.TCPSConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox TCPSTraffic;
        private System.Windows.Forms.TextBox MLLog;
        private System.Windows.Forms.CheckBox ShowMLTraffic;
        private System.Windows.Forms.GroupBox MLNameConfig;
        private System.Windows.Forms.TextBox EMLName;
        private System.Windows.Forms.Label LMLName;
        private System.Windows.Forms.Button BChangeName;
        private System.Windows.Forms.GroupBox MLControl;
        private System.Windows.Forms.Label LMasterIP;
        private System.Windows.Forms.RadioButton rbMaster;
        private System.Windows.Forms.RadioButton rbLocal;
        private System.Windows.Forms.PictureBox MLLocalPicture;
        private System.Windows.Forms.PictureBox MLConnectedPicture;
        private System.Windows.Forms.GroupBox TCPSConfig;
        private System.Windows.Forms.NumericUpDown nudPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button StopServerBtn;
        private System.Windows.Forms.Button StartServerBtn;
    }
}
