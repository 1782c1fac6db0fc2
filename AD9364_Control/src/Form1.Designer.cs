namespace AD9364_Control
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox_AD9364 = new System.Windows.Forms.GroupBox();
            this.button_parameter = new System.Windows.Forms.Button();
            this.comboBox_ad_direction = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.numericUpDown_ad_gain = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_ad_bandwidth = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_ad_center = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox_Decoder = new System.Windows.Forms.GroupBox();
            this.button_decoder = new System.Windows.Forms.Button();
            this.comboBox_useralgorithm = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox_file = new System.Windows.Forms.GroupBox();
            this.label_fileinfo = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDown_filetime = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.button_file = new System.Windows.Forms.Button();
            this.button_filepath = new System.Windows.Forms.Button();
            this.textBox_filepath = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.radioButton_interface_usb = new System.Windows.Forms.RadioButton();
            this.radioButton_interface_ethernet = new System.Windows.Forms.RadioButton();
            this.textBox_interface_ip = new System.Windows.Forms.TextBox();
            this.groupBox_in = new System.Windows.Forms.GroupBox();
            this.button_connect = new System.Windows.Forms.Button();
            this.textBox_terminal = new System.Windows.Forms.TextBox();
            this.zedGraph_FFT = new ZedGraph.ZedGraphControl();
            this.groupBox_terminal = new System.Windows.Forms.GroupBox();
            this.comboBox_fftsize = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox_AD9364.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_gain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_bandwidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_center)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox_Decoder.SuspendLayout();
            this.groupBox_file.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_filetime)).BeginInit();
            this.groupBox_in.SuspendLayout();
            this.groupBox_terminal.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_AD9364
            // 
            this.groupBox_AD9364.Controls.Add(this.button_parameter);
            this.groupBox_AD9364.Controls.Add(this.comboBox_ad_direction);
            this.groupBox_AD9364.Controls.Add(this.label4);
            this.groupBox_AD9364.Controls.Add(this.numericUpDown_ad_gain);
            this.groupBox_AD9364.Controls.Add(this.numericUpDown_ad_bandwidth);
            this.groupBox_AD9364.Controls.Add(this.numericUpDown_ad_center);
            this.groupBox_AD9364.Controls.Add(this.label3);
            this.groupBox_AD9364.Controls.Add(this.label2);
            this.groupBox_AD9364.Controls.Add(this.label1);
            this.groupBox_AD9364.Location = new System.Drawing.Point(478, 105);
            this.groupBox_AD9364.Name = "groupBox_AD9364";
            this.groupBox_AD9364.Size = new System.Drawing.Size(239, 219);
            this.groupBox_AD9364.TabIndex = 1;
            this.groupBox_AD9364.TabStop = false;
            this.groupBox_AD9364.Text = "AD9364 Control";
            // 
            // button_parameter
            // 
            this.button_parameter.Location = new System.Drawing.Point(14, 190);
            this.button_parameter.Name = "button_parameter";
            this.button_parameter.Size = new System.Drawing.Size(214, 23);
            this.button_parameter.TabIndex = 7;
            this.button_parameter.Text = "Set Parameter";
            this.button_parameter.UseVisualStyleBackColor = true;
            this.button_parameter.Click += new System.EventHandler(this.button_parameter_Click);
            // 
            // comboBox_ad_direction
            // 
            this.comboBox_ad_direction.FormattingEnabled = true;
            this.comboBox_ad_direction.Items.AddRange(new object[] {
            "RxA",
            "RxB",
            "TxA",
            "TxB"});
            this.comboBox_ad_direction.Location = new System.Drawing.Point(139, 59);
            this.comboBox_ad_direction.Name = "comboBox_ad_direction";
            this.comboBox_ad_direction.Size = new System.Drawing.Size(89, 21);
            this.comboBox_ad_direction.TabIndex = 7;
            this.comboBox_ad_direction.SelectedIndexChanged += new System.EventHandler(this.comboBox_ad_direction_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 62);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Connector";
            // 
            // numericUpDown_ad_gain
            // 
            this.numericUpDown_ad_gain.Location = new System.Drawing.Point(139, 157);
            this.numericUpDown_ad_gain.Maximum = new decimal(new int[] {
            70,
            0,
            0,
            0});
            this.numericUpDown_ad_gain.Name = "numericUpDown_ad_gain";
            this.numericUpDown_ad_gain.Size = new System.Drawing.Size(89, 20);
            this.numericUpDown_ad_gain.TabIndex = 5;
            this.numericUpDown_ad_gain.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_ad_gain.ThousandsSeparator = true;
            this.numericUpDown_ad_gain.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            // 
            // numericUpDown_ad_bandwidth
            // 
            this.numericUpDown_ad_bandwidth.DecimalPlaces = 6;
            this.numericUpDown_ad_bandwidth.Location = new System.Drawing.Point(139, 124);
            this.numericUpDown_ad_bandwidth.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.numericUpDown_ad_bandwidth.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this.numericUpDown_ad_bandwidth.Name = "numericUpDown_ad_bandwidth";
            this.numericUpDown_ad_bandwidth.Size = new System.Drawing.Size(89, 20);
            this.numericUpDown_ad_bandwidth.TabIndex = 4;
            this.numericUpDown_ad_bandwidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_ad_bandwidth.ThousandsSeparator = true;
            this.numericUpDown_ad_bandwidth.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // numericUpDown_ad_center
            // 
            this.numericUpDown_ad_center.DecimalPlaces = 6;
            this.numericUpDown_ad_center.Location = new System.Drawing.Point(139, 92);
            this.numericUpDown_ad_center.Maximum = new decimal(new int[] {
            6000,
            0,
            0,
            0});
            this.numericUpDown_ad_center.Minimum = new decimal(new int[] {
            70,
            0,
            0,
            0});
            this.numericUpDown_ad_center.Name = "numericUpDown_ad_center";
            this.numericUpDown_ad_center.Size = new System.Drawing.Size(89, 20);
            this.numericUpDown_ad_center.TabIndex = 3;
            this.numericUpDown_ad_center.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_ad_center.ThousandsSeparator = true;
            this.numericUpDown_ad_center.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 159);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Gain";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 126);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Bandwidth [MHz]";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 94);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Center [MHz]";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 336);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(121, 105);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox_Decoder
            // 
            this.groupBox_Decoder.Controls.Add(this.button_decoder);
            this.groupBox_Decoder.Controls.Add(this.comboBox_useralgorithm);
            this.groupBox_Decoder.Controls.Add(this.label5);
            this.groupBox_Decoder.Location = new System.Drawing.Point(478, 330);
            this.groupBox_Decoder.Name = "groupBox_Decoder";
            this.groupBox_Decoder.Size = new System.Drawing.Size(239, 116);
            this.groupBox_Decoder.TabIndex = 9;
            this.groupBox_Decoder.TabStop = false;
            this.groupBox_Decoder.Text = "User Algorithm";
            // 
            // button_decoder
            // 
            this.button_decoder.Location = new System.Drawing.Point(14, 87);
            this.button_decoder.Name = "button_decoder";
            this.button_decoder.Size = new System.Drawing.Size(214, 23);
            this.button_decoder.TabIndex = 10;
            this.button_decoder.Text = "Set Algorithm";
            this.button_decoder.UseVisualStyleBackColor = true;
            // 
            // comboBox_useralgorithm
            // 
            this.comboBox_useralgorithm.FormattingEnabled = true;
            this.comboBox_useralgorithm.Items.AddRange(new object[] {
            "none (FFT)"});
            this.comboBox_useralgorithm.Location = new System.Drawing.Point(92, 31);
            this.comboBox_useralgorithm.Name = "comboBox_useralgorithm";
            this.comboBox_useralgorithm.Size = new System.Drawing.Size(136, 21);
            this.comboBox_useralgorithm.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 34);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(74, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Select System";
            // 
            // groupBox_file
            // 
            this.groupBox_file.Controls.Add(this.label_fileinfo);
            this.groupBox_file.Controls.Add(this.label8);
            this.groupBox_file.Controls.Add(this.numericUpDown_filetime);
            this.groupBox_file.Controls.Add(this.label6);
            this.groupBox_file.Controls.Add(this.button_file);
            this.groupBox_file.Controls.Add(this.button_filepath);
            this.groupBox_file.Controls.Add(this.textBox_filepath);
            this.groupBox_file.Controls.Add(this.label7);
            this.groupBox_file.Location = new System.Drawing.Point(139, 330);
            this.groupBox_file.Name = "groupBox_file";
            this.groupBox_file.Size = new System.Drawing.Size(333, 116);
            this.groupBox_file.TabIndex = 10;
            this.groupBox_file.TabStop = false;
            this.groupBox_file.Text = "File";
            // 
            // label_fileinfo
            // 
            this.label_fileinfo.AutoSize = true;
            this.label_fileinfo.Location = new System.Drawing.Point(192, 53);
            this.label_fileinfo.Name = "label_fileinfo";
            this.label_fileinfo.Size = new System.Drawing.Size(0, 13);
            this.label_fileinfo.TabIndex = 13;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(149, 53);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "ms";
            // 
            // numericUpDown_filetime
            // 
            this.numericUpDown_filetime.Location = new System.Drawing.Point(75, 51);
            this.numericUpDown_filetime.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.numericUpDown_filetime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_filetime.Name = "numericUpDown_filetime";
            this.numericUpDown_filetime.Size = new System.Drawing.Size(68, 20);
            this.numericUpDown_filetime.TabIndex = 10;
            this.numericUpDown_filetime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_filetime.ThousandsSeparator = true;
            this.numericUpDown_filetime.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(13, 53);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(47, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Duration";
            // 
            // button_file
            // 
            this.button_file.Location = new System.Drawing.Point(16, 87);
            this.button_file.Name = "button_file";
            this.button_file.Size = new System.Drawing.Size(302, 23);
            this.button_file.TabIndex = 11;
            this.button_file.Text = "Save Data";
            this.button_file.UseVisualStyleBackColor = true;
            this.button_file.Click += new System.EventHandler(this.button_file_Click);
            // 
            // button_filepath
            // 
            this.button_filepath.Location = new System.Drawing.Point(75, 19);
            this.button_filepath.Name = "button_filepath";
            this.button_filepath.Size = new System.Drawing.Size(25, 20);
            this.button_filepath.TabIndex = 6;
            this.button_filepath.Text = "...";
            this.button_filepath.UseVisualStyleBackColor = true;
            this.button_filepath.Click += new System.EventHandler(this.button_filepath_Click);
            // 
            // textBox_filepath
            // 
            this.textBox_filepath.Location = new System.Drawing.Point(106, 19);
            this.textBox_filepath.Name = "textBox_filepath";
            this.textBox_filepath.ReadOnly = true;
            this.textBox_filepath.Size = new System.Drawing.Size(212, 20);
            this.textBox_filepath.TabIndex = 5;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 22);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(44, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Filepath";
            // 
            // radioButton_interface_usb
            // 
            this.radioButton_interface_usb.AutoSize = true;
            this.radioButton_interface_usb.Location = new System.Drawing.Point(14, 21);
            this.radioButton_interface_usb.Name = "radioButton_interface_usb";
            this.radioButton_interface_usb.Size = new System.Drawing.Size(47, 17);
            this.radioButton_interface_usb.TabIndex = 1;
            this.radioButton_interface_usb.TabStop = true;
            this.radioButton_interface_usb.Text = "USB";
            this.radioButton_interface_usb.UseVisualStyleBackColor = true;
            // 
            // radioButton_interface_ethernet
            // 
            this.radioButton_interface_ethernet.AutoSize = true;
            this.radioButton_interface_ethernet.Location = new System.Drawing.Point(67, 21);
            this.radioButton_interface_ethernet.Name = "radioButton_interface_ethernet";
            this.radioButton_interface_ethernet.Size = new System.Drawing.Size(65, 17);
            this.radioButton_interface_ethernet.TabIndex = 2;
            this.radioButton_interface_ethernet.TabStop = true;
            this.radioButton_interface_ethernet.Text = "Ethernet";
            this.radioButton_interface_ethernet.UseVisualStyleBackColor = true;
            // 
            // textBox_interface_ip
            // 
            this.textBox_interface_ip.Location = new System.Drawing.Point(138, 20);
            this.textBox_interface_ip.Name = "textBox_interface_ip";
            this.textBox_interface_ip.Size = new System.Drawing.Size(89, 20);
            this.textBox_interface_ip.TabIndex = 3;
            this.textBox_interface_ip.Text = "192.168.0.50";
            this.textBox_interface_ip.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox_in
            // 
            this.groupBox_in.Controls.Add(this.button_connect);
            this.groupBox_in.Controls.Add(this.radioButton_interface_usb);
            this.groupBox_in.Controls.Add(this.radioButton_interface_ethernet);
            this.groupBox_in.Controls.Add(this.textBox_interface_ip);
            this.groupBox_in.Location = new System.Drawing.Point(478, 12);
            this.groupBox_in.Name = "groupBox_in";
            this.groupBox_in.Size = new System.Drawing.Size(239, 87);
            this.groupBox_in.TabIndex = 11;
            this.groupBox_in.TabStop = false;
            this.groupBox_in.Text = "Interface";
            // 
            // button_connect
            // 
            this.button_connect.Location = new System.Drawing.Point(13, 54);
            this.button_connect.Name = "button_connect";
            this.button_connect.Size = new System.Drawing.Size(215, 23);
            this.button_connect.TabIndex = 10;
            this.button_connect.Text = "Connect";
            this.button_connect.UseVisualStyleBackColor = true;
            this.button_connect.Click += new System.EventHandler(this.button_connect_Click);
            // 
            // textBox_terminal
            // 
            this.textBox_terminal.Location = new System.Drawing.Point(6, 19);
            this.textBox_terminal.Multiline = true;
            this.textBox_terminal.Name = "textBox_terminal";
            this.textBox_terminal.ReadOnly = true;
            this.textBox_terminal.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_terminal.Size = new System.Drawing.Size(290, 409);
            this.textBox_terminal.TabIndex = 1;
            // 
            // zedGraph_FFT
            // 
            this.zedGraph_FFT.Location = new System.Drawing.Point(12, 20);
            this.zedGraph_FFT.Name = "zedGraph_FFT";
            this.zedGraph_FFT.ScrollGrace = 0D;
            this.zedGraph_FFT.ScrollMaxX = 0D;
            this.zedGraph_FFT.ScrollMaxY = 0D;
            this.zedGraph_FFT.ScrollMaxY2 = 0D;
            this.zedGraph_FFT.ScrollMinX = 0D;
            this.zedGraph_FFT.ScrollMinY = 0D;
            this.zedGraph_FFT.ScrollMinY2 = 0D;
            this.zedGraph_FFT.Size = new System.Drawing.Size(451, 299);
            this.zedGraph_FFT.TabIndex = 0;
            this.zedGraph_FFT.MouseLeave += new System.EventHandler(this.ZedGraph_MouseLeave);
            this.zedGraph_FFT.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ZedGraph_MouseMove);
            // 
            // groupBox_terminal
            // 
            this.groupBox_terminal.Controls.Add(this.textBox_terminal);
            this.groupBox_terminal.Location = new System.Drawing.Point(723, 12);
            this.groupBox_terminal.Name = "groupBox_terminal";
            this.groupBox_terminal.Size = new System.Drawing.Size(302, 434);
            this.groupBox_terminal.TabIndex = 12;
            this.groupBox_terminal.TabStop = false;
            this.groupBox_terminal.Text = "Terminal";
            // 
            // comboBox_fftsize
            // 
            this.comboBox_fftsize.BackColor = System.Drawing.SystemColors.Control;
            this.comboBox_fftsize.FormattingEnabled = true;
            this.comboBox_fftsize.Items.AddRange(new object[] {
            "256",
            "512",
            "1024",
            "2048",
            "4096"});
            this.comboBox_fftsize.Location = new System.Drawing.Point(386, 31);
            this.comboBox_fftsize.Name = "comboBox_fftsize";
            this.comboBox_fftsize.Size = new System.Drawing.Size(54, 21);
            this.comboBox_fftsize.TabIndex = 10;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(331, 35);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(49, 13);
            this.label9.TabIndex = 13;
            this.label9.Text = "FFT Size";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(617, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 14;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1034, 457);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.comboBox_fftsize);
            this.Controls.Add(this.groupBox_terminal);
            this.Controls.Add(this.groupBox_in);
            this.Controls.Add(this.groupBox_file);
            this.Controls.Add(this.groupBox_Decoder);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox_AD9364);
            this.Controls.Add(this.zedGraph_FFT);
            this.Name = "Form1";
            this.Text = "AD9364 Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.groupBox_AD9364.ResumeLayout(false);
            this.groupBox_AD9364.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_gain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_bandwidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ad_center)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox_Decoder.ResumeLayout(false);
            this.groupBox_Decoder.PerformLayout();
            this.groupBox_file.ResumeLayout(false);
            this.groupBox_file.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_filetime)).EndInit();
            this.groupBox_in.ResumeLayout(false);
            this.groupBox_in.PerformLayout();
            this.groupBox_terminal.ResumeLayout(false);
            this.groupBox_terminal.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox_AD9364;
        private System.Windows.Forms.NumericUpDown numericUpDown_ad_gain;
        private System.Windows.Forms.NumericUpDown numericUpDown_ad_bandwidth;
        private System.Windows.Forms.NumericUpDown numericUpDown_ad_center;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox_ad_direction;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox_Decoder;
        private System.Windows.Forms.ComboBox comboBox_useralgorithm;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox_file;
        private System.Windows.Forms.Button button_filepath;
        private System.Windows.Forms.TextBox textBox_filepath;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBox_interface_ip;
        private System.Windows.Forms.RadioButton radioButton_interface_ethernet;
        private System.Windows.Forms.RadioButton radioButton_interface_usb;
        private System.Windows.Forms.GroupBox groupBox_in;
        public System.Windows.Forms.TextBox textBox_terminal;
        private ZedGraph.ZedGraphControl zedGraph_FFT;
        private System.Windows.Forms.GroupBox groupBox_terminal;
        private System.Windows.Forms.Button button_connect;
        private System.Windows.Forms.Button button_decoder;
        private System.Windows.Forms.Button button_file;
        private System.Windows.Forms.Button button_parameter;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDown_filetime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label_fileinfo;
        private System.Windows.Forms.ComboBox comboBox_fftsize;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button button1;
    }
}
