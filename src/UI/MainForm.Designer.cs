/*
 * Builds the two-tab main window and wires control events to handlers.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TTSElevenlabs.UI
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Layout is suspended first and resumed once, so controls settle together.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.tabControl = new TabControl();
            this.tabTts = new TabPage();
            this.mainLayout = new TableLayoutPanel();
            this.panelLeft = new Panel();
            this.label7 = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.btnStart = new Button();
            this.groupInput = new GroupBox();
            this.tableLayoutInput = new TableLayoutPanel();
            this.txtInputText = new TextBox();
            this.btnSelectFile = new Button();
            this.btnClearText = new Button();
            this.lblCharCount = new Label();
            this.groupLog = new GroupBox();
            this.tableLayoutLog = new TableLayoutPanel();
            this.logTextBox = new TextBox();
            this.panelLogButtons = new Panel();
            this.btnOutputFolder = new Button();
            this.btnCleanLog = new Button();
            this.labelLogSize = new Label();
            this.groupBoxAddVoice = new GroupBox();
            this.txtVoiceId = new TextBox();
            this.txtVoiceName = new TextBox();
            this.btnAddVoice = new Button();
            this.panelRight = new Panel();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.groupApi = new GroupBox();
            this.tableLayoutApi = new TableLayoutPanel();
            this.lblTotal = new Label();
            this.lblQuota = new Label();
            this.groupVoice = new GroupBox();
            this.tableLayoutVoice = new TableLayoutPanel();
            this.cmbVoices = new ComboBox();
            this.labelVoice = new Label();
            this.btnPlay = new Button();
            this.btnSetDefault = new Button();
            this.btnSelectVoice = new Button();
            this.groupSettings = new GroupBox();
            this.tableLayoutSettings = new TableLayoutPanel();
            this.labelStability = new Label();
            this.numStability = new NumericUpDown();
            this.labelSimilarity = new Label();
            this.numSimilarity = new NumericUpDown();
            this.labelStyle = new Label();
            this.numStyle = new NumericUpDown();
            this.labelSpeed = new Label();
            this.numSpeed = new NumericUpDown();
            this.labelModel = new Label();
            this.cmbModel = new ComboBox();
            this.chkSpeakerBoost = new CheckBox();
            this.btnSaveVoiceSettings = new Button();
            this.groupProxy = new GroupBox();
            this.tableLayoutProxy = new TableLayoutPanel();
            this.rbUseProxy = new RadioButton();
            this.rbNoProxy = new RadioButton();
            this.rbServerProxy = new RadioButton();
            this.txtProxyIp = new TextBox();
            this.btnServerProxyPort1 = new Button();
            this.btnServerProxyPort2 = new Button();
            this.btnTestProxy = new Button();
            this.lblProxyStatus = new Label();
            this.lblSupportedFormats = new Label();
            this.tabVoiceList = new TabPage();
            this.txtVoiceSearch = new TextBox();
            this.dgvVoiceList = new DataGridView();
            this.txtApiKey = new TextBox();
            this.labelApiKey = new Label();
            this.cmbApiKey = new ComboBox();
            this.tabApi = new TabPage();
            this.panelApiButtons = new Panel();
            this.btnImportApi = new Button();
            this.btnExportApi = new Button();
            this.btnRefreshApi = new Button();
            this.dgvApiHistory = new DataGridView();
            this.dataGridViewApiKeys = new DataGridView();
            this.numericUpDown1 = new NumericUpDown();
            this.label1 = new Label();
            this.tabControl.SuspendLayout();
            this.tabTts.SuspendLayout();
            this.mainLayout.SuspendLayout();
            this.panelLeft.SuspendLayout();
            this.groupInput.SuspendLayout();
            this.tableLayoutInput.SuspendLayout();
            this.groupLog.SuspendLayout();
            this.tableLayoutLog.SuspendLayout();
            this.panelLogButtons.SuspendLayout();
            this.groupBoxAddVoice.SuspendLayout();
            this.panelRight.SuspendLayout();
            this.groupApi.SuspendLayout();
            this.tableLayoutApi.SuspendLayout();
            this.groupVoice.SuspendLayout();
            this.tableLayoutVoice.SuspendLayout();
            this.groupSettings.SuspendLayout();
            this.tableLayoutSettings.SuspendLayout();
            ((ISupportInitialize)(this.numStability)).BeginInit();
            ((ISupportInitialize)(this.numSimilarity)).BeginInit();
            ((ISupportInitialize)(this.numStyle)).BeginInit();
            ((ISupportInitialize)(this.numSpeed)).BeginInit();
            this.groupProxy.SuspendLayout();
            this.tableLayoutProxy.SuspendLayout();
            this.tabVoiceList.SuspendLayout();
            ((ISupportInitialize)(this.dgvVoiceList)).BeginInit();
            ((ISupportInitialize)(this.dgvApiHistory)).BeginInit();
            ((ISupportInitialize)(this.dataGridViewApiKeys)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabTts);
            this.tabControl.Controls.Add(this.tabVoiceList);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(1350, 821);
            this.tabControl.TabIndex = 0;
            // 
            // tabTts
            // 
            this.tabTts.Controls.Add(this.mainLayout);
            this.tabTts.Location = new Point(4, 26);
            this.tabTts.Name = "tabTts";
            this.tabTts.Size = new Size(1342, 791);
            this.tabTts.TabIndex = 0;
            this.tabTts.Text = "Text to Speech";
            // 
            // mainLayout
            // 
            this.mainLayout.AutoScroll = true;
            this.mainLayout.ColumnCount = 2;
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70F));
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.mainLayout.Controls.Add(this.panelLeft, 0, 0);
            this.mainLayout.Controls.Add(this.panelRight, 1, 0);
            this.mainLayout.Dock = DockStyle.Fill;
            this.mainLayout.Location = new Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 1;
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.mainLayout.Size = new Size(1342, 791);
            this.mainLayout.TabIndex = 0;
            // 
            // panelLeft
            // 
            panelLeft.Controls.Add(label7);
            panelLeft.Controls.Add(label6);
            panelLeft.Controls.Add(label5);
            panelLeft.Controls.Add(this.btnStart);
            panelLeft.Controls.Add(this.groupInput);
            panelLeft.Controls.Add(this.groupLog);
            panelLeft.Controls.Add(groupBoxAddVoice);
            panelLeft.Dock = DockStyle.Fill;
            panelLeft.Location = new Point(3, 3);
            panelLeft.Name = "panelLeft";
            panelLeft.Size = new Size(933, 785);
            panelLeft.TabIndex = 0;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Font = new Font("Century Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label7.Location = new Point(22, 743);
            label7.Name = "label7";
            label7.Size = new Size(91, 20);
            label7.TabIndex = 5;
            label7.Text = "Version: 2.4";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Century Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label6.Location = new Point(22, 723);
            label6.Name = "label6";
            label6.Size = new Size(185, 20);
            label6.TabIndex = 4;
            label6.Text = "Contact: GALRITEC";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Arial", 9F);
            label5.ForeColor = Color.DarkSlateGray;
            label5.Location = new Point(25, 706);
            label5.Name = "label5";
            label5.Size = new Size(0, 17);
            label5.TabIndex = 3;
            // 
            // btnStart
            // 
            this.btnStart.BackColor = SystemColors.WindowFrame;
            this.btnStart.FlatAppearance.BorderSize = 0;
            this.btnStart.FlatStyle = FlatStyle.System;
            this.btnStart.Font = new Font("Arial", 10F, FontStyle.Bold);
            this.btnStart.ForeColor = Color.IndianRed;
            this.btnStart.Location = new Point(649, 422);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(253, 75);
            this.btnStart.TabIndex = 2;
            this.btnStart.Text = "Start Conversion";
            this.btnStart.UseVisualStyleBackColor = false;
            this.btnStart.Click += new EventHandler(this.BtnStart_Click);
            // 
            // groupInput
            // 
            this.groupInput.Controls.Add(this.tableLayoutInput);
            this.groupInput.Font = new Font("Arial", 9F, FontStyle.Bold);
            this.groupInput.ForeColor = Color.DarkSlateGray;
            this.groupInput.Location = new Point(19, 15);
            this.groupInput.Name = "groupInput";
            this.groupInput.Size = new Size(886, 371);
            this.groupInput.TabIndex = 0;
            this.groupInput.TabStop = false;
            this.groupInput.Text = "Text Input Settings";
            // 
            // tableLayoutInput
            // 
            this.tableLayoutInput.ColumnCount = 3;
            this.tableLayoutInput.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            this.tableLayoutInput.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 27.088036F));
            this.tableLayoutInput.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 52.934536F));
            this.tableLayoutInput.Controls.Add(this.txtInputText, 0, 0);
            this.tableLayoutInput.Controls.Add(this.btnSelectFile, 0, 1);
            this.tableLayoutInput.Controls.Add(this.btnClearText, 1, 1);
            this.tableLayoutInput.Controls.Add(this.lblCharCount, 2, 1);
            this.tableLayoutInput.Dock = DockStyle.Fill;
            this.tableLayoutInput.Location = new Point(3, 21);
            this.tableLayoutInput.Name = "tableLayoutInput";
            this.tableLayoutInput.RowCount = 2;
            this.tableLayoutInput.RowStyles.Add(new RowStyle(SizeType.Percent, 87.30159F));
            this.tableLayoutInput.RowStyles.Add(new RowStyle(SizeType.Percent, 12.698413F));
            this.tableLayoutInput.Size = new Size(880, 347);
            this.tableLayoutInput.TabIndex = 0;
            // 
            // txtInputText
            // 
            this.txtInputText.BorderStyle = BorderStyle.FixedSingle;
            this.tableLayoutInput.SetColumnSpan(this.txtInputText, 3);
            this.txtInputText.Dock = DockStyle.Fill;
            this.txtInputText.Font = new Font("Arial", 9F);
            this.txtInputText.Location = new Point(3, 3);
            this.txtInputText.Multiline = true;
            this.txtInputText.Name = "txtInputText";
            this.txtInputText.ScrollBars = ScrollBars.Vertical;
            this.txtInputText.Size = new Size(874, 296);
            this.txtInputText.TabIndex = 0;
            this.txtInputText.TextChanged += new EventHandler(this.TxtInputText_TextChanged);
            // 
            // btnSelectFile
            // 
            this.btnSelectFile.BackColor = Color.SteelBlue;
            this.btnSelectFile.Dock = DockStyle.Fill;
            this.btnSelectFile.FlatAppearance.BorderSize = 0;
            this.btnSelectFile.FlatStyle = FlatStyle.System;
            this.btnSelectFile.Font = new Font("Arial", 9F);
            this.btnSelectFile.ForeColor = Color.White;
            this.btnSelectFile.Location = new Point(3, 305);
            this.btnSelectFile.Name = "btnSelectFile";
            this.btnSelectFile.Size = new Size(169, 39);
            this.btnSelectFile.TabIndex = 1;
            this.btnSelectFile.Text = "Select File";
            this.btnSelectFile.UseVisualStyleBackColor = false;
            this.btnSelectFile.Click += new EventHandler(this.BtnSelectFile_Click);
            // 
            // btnClearText
            // 
            this.btnClearText.BackColor = Color.IndianRed;
            this.btnClearText.Dock = DockStyle.Fill;
            this.btnClearText.FlatAppearance.BorderSize = 0;
            this.btnClearText.FlatStyle = FlatStyle.System;
            this.btnClearText.Font = new Font("Arial", 9F);
            this.btnClearText.ForeColor = Color.White;
            this.btnClearText.Location = new Point(178, 305);
            this.btnClearText.Name = "btnClearText";
            this.btnClearText.Size = new Size(232, 39);
            this.btnClearText.TabIndex = 2;
            this.btnClearText.Text = "Clear Text";
            this.btnClearText.UseVisualStyleBackColor = false;
            this.btnClearText.Click += new EventHandler(this.BtnClearText_Click);
            // 
            // lblCharCount
            // 
            this.lblCharCount.AutoSize = true;
            this.lblCharCount.Dock = DockStyle.Fill;
            this.lblCharCount.Font = new Font("Arial", 9F);
            this.lblCharCount.ForeColor = Color.DarkSlateGray;
            this.lblCharCount.Location = new Point(416, 302);
            this.lblCharCount.Name = "lblCharCount";
            this.lblCharCount.Size = new Size(461, 45);
            this.lblCharCount.TabIndex = 3;
            this.lblCharCount.Text = "Characters: 0/84";
            this.lblCharCount.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // groupLog
            // 
            this.groupLog.Controls.Add(this.tableLayoutLog);
            this.groupLog.Font = new Font("Arial", 9F, FontStyle.Bold);
            this.groupLog.ForeColor = Color.DarkSlateGray;
            this.groupLog.Location = new Point(19, 510);
            this.groupLog.Name = "groupLog";
            this.groupLog.Size = new Size(886, 180);
            this.groupLog.TabIndex = 1;
            this.groupLog.TabStop = false;
            this.groupLog.Text = "Event Log";
            // 
            // tableLayoutLog
            // 
            this.tableLayoutLog.ColumnCount = 2;
            this.tableLayoutLog.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 77.878105F));
            this.tableLayoutLog.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22.121897F));
            this.tableLayoutLog.Controls.Add(this.logTextBox, 0, 0);
            this.tableLayoutLog.Controls.Add(this.panelLogButtons, 1, 0);
            this.tableLayoutLog.Dock = DockStyle.Fill;
            this.tableLayoutLog.Location = new Point(3, 21);
            this.tableLayoutLog.Name = "tableLayoutLog";
            this.tableLayoutLog.RowCount = 1;
            this.tableLayoutLog.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutLog.Size = new Size(880, 156);
            this.tableLayoutLog.TabIndex = 0;
            // 
            // logTextBox
            // 
            this.logTextBox.BackColor = Color.WhiteSmoke;
            this.logTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.logTextBox.Dock = DockStyle.Fill;
            this.logTextBox.Font = new Font("Arial", 8F);
            this.logTextBox.Location = new Point(3, 3);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = ScrollBars.Vertical;
            this.logTextBox.Size = new Size(679, 150);
            this.logTextBox.TabIndex = 0;
            // 
            // panelLogButtons
            // 
            this.panelLogButtons.Controls.Add(this.btnOutputFolder);
            this.panelLogButtons.Controls.Add(this.btnCleanLog);
            this.panelLogButtons.Controls.Add(this.labelLogSize);
            this.panelLogButtons.Dock = DockStyle.Fill;
            this.panelLogButtons.Location = new Point(688, 3);
            this.panelLogButtons.Name = "panelLogButtons";
            this.panelLogButtons.Size = new Size(189, 150);
            this.panelLogButtons.TabIndex = 1;
            // 
            // btnOutputFolder
            // 
            this.btnOutputFolder.BackColor = Color.SteelBlue;
            this.btnOutputFolder.FlatAppearance.BorderSize = 0;
            this.btnOutputFolder.FlatStyle = FlatStyle.System;
            this.btnOutputFolder.Font = new Font("Arial", 9F);
            this.btnOutputFolder.ForeColor = Color.White;
            this.btnOutputFolder.Location = new Point(15, 3);
            this.btnOutputFolder.Name = "btnOutputFolder";
            this.btnOutputFolder.Size = new Size(161, 43);
            this.btnOutputFolder.TabIndex = 0;
            this.btnOutputFolder.Text = "Output Folder";
            this.btnOutputFolder.UseVisualStyleBackColor = false;
            this.btnOutputFolder.Click += new EventHandler(this.BtnOutputFolder_Click);
            // 
            // btnCleanLog
            // 
            this.btnCleanLog.BackColor = Color.IndianRed;
            this.btnCleanLog.FlatAppearance.BorderSize = 0;
            this.btnCleanLog.FlatStyle = FlatStyle.System;
            this.btnCleanLog.Font = new Font("Arial", 9F);
            this.btnCleanLog.ForeColor = Color.White;
            this.btnCleanLog.Location = new Point(15, 64);
            this.btnCleanLog.Name = "btnCleanLog";
            this.btnCleanLog.Size = new Size(161, 43);
            this.btnCleanLog.TabIndex = 1;
            this.btnCleanLog.Text = "Clean Log";
            this.btnCleanLog.UseVisualStyleBackColor = false;
            this.btnCleanLog.Click += new EventHandler(this.BtnCleanLog_Click);
            // 
            // labelLogSize
            // 
            this.labelLogSize.AutoSize = true;
            this.labelLogSize.Font = new Font("Arial", 9F);
            this.labelLogSize.ForeColor = Color.DarkSlateGray;
            this.labelLogSize.Location = new Point(15, 125);
            this.labelLogSize.Name = "labelLogSize";
            this.labelLogSize.Size = new Size(104, 17);
            this.labelLogSize.TabIndex = 2;
            this.labelLogSize.Text = "FileLog Size: 0";
            // 
            // groupBoxAddVoice
            // 
            groupBoxAddVoice.Controls.Add(txtVoiceId);
            groupBoxAddVoice.Controls.Add(txtVoiceName);
            groupBoxAddVoice.Controls.Add(btnAddVoice);
            groupBoxAddVoice.Font = new Font("Arial", 9F, FontStyle.Bold);
            groupBoxAddVoice.ForeColor = Color.DarkSlateGray;
            groupBoxAddVoice.Location = new Point(20, 414);
            groupBoxAddVoice.Name = "groupBoxAddVoice";
            groupBoxAddVoice.Size = new Size(572, 85);
            groupBoxAddVoice.TabIndex = 6;
            groupBoxAddVoice.TabStop = false;
            groupBoxAddVoice.Text = "Add Voice";
            // 
            // txtVoiceId
            // 
            txtVoiceId.Location = new Point(10, 34);
            txtVoiceId.Name = "txtVoiceId";
            txtVoiceId.Size = new Size(209, 25);
            txtVoiceId.TabIndex = 0;
            // 
            // txtVoiceName
            // 
            txtVoiceName.Location = new Point(225, 34);
            txtVoiceName.Name = "txtVoiceName";
            txtVoiceName.Size = new Size(194, 25);
            txtVoiceName.TabIndex = 1;
            // 
            // btnAddVoice
            // 
            btnAddVoice.BackColor = Color.SteelBlue;
            btnAddVoice.FlatAppearance.BorderSize = 0;
            btnAddVoice.FlatStyle = FlatStyle.System;
            btnAddVoice.Font = new Font("Arial", 9F);
            btnAddVoice.ForeColor = Color.White;
            btnAddVoice.Location = new Point(430, 26);
            btnAddVoice.Name = "btnAddVoice";
            btnAddVoice.Size = new Size(122, 39);
            btnAddVoice.TabIndex = 2;
            btnAddVoice.Text = "Add Voice";
            btnAddVoice.UseVisualStyleBackColor = false;
            btnAddVoice.Click += new EventHandler(BtnAddVoice_Click);
            // 
            // panelRight
            // 
            panelRight.Controls.Add(label4);
            panelRight.Controls.Add(label3);
            panelRight.Controls.Add(label2);
            this.panelRight.Controls.Add(this.groupApi);
            this.panelRight.Controls.Add(this.groupVoice);
            this.panelRight.Controls.Add(this.groupSettings);
            this.panelRight.Controls.Add(this.groupProxy);
            this.panelRight.Controls.Add(this.lblSupportedFormats);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRight.Location = new System.Drawing.Point(942, 3);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(397, 785);
            this.panelRight.TabIndex = 1;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Arial", 9F, FontStyle.Italic, GraphicsUnit.Point, 0);
            label4.ForeColor = Color.DarkSlateGray;
            label4.Location = new Point(142, 708);
            label4.Name = "label4";
            label4.Size = new Size(48, 17);
            label4.TabIndex = 7;
            label4.Text = "ip:port";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Arial", 9F, FontStyle.Italic, GraphicsUnit.Point, 0);
            label3.ForeColor = Color.DarkSlateGray;
            label3.Location = new Point(142, 745);
            label3.Name = "label3";
            label3.Size = new Size(249, 17);
            label3.TabIndex = 6;
            label3.Text = "username:password@hostname:port";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Arial", 9F, FontStyle.Italic, GraphicsUnit.Point, 0);
            label2.ForeColor = Color.DarkSlateGray;
            label2.Location = new Point(142, 726);
            label2.Name = "label2";
            label2.Size = new Size(238, 17);
            label2.TabIndex = 5;
            label2.Text = "hostname:port:username:password";
            // 
            // groupApi
            // 
            this.groupApi.Controls.Add(this.tableLayoutApi);
            this.groupApi.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.groupApi.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.groupApi.Location = new System.Drawing.Point(19, 15);
            this.groupApi.MinimumSize = new System.Drawing.Size(352, 106);
            this.groupApi.Name = "groupApi";
            this.groupApi.Size = new System.Drawing.Size(352, 106);
            this.groupApi.TabIndex = 0;
            this.groupApi.TabStop = false;
            this.groupApi.Text = "Quota View";
            // 
            // tableLayoutApi
            // 
            this.tableLayoutApi.ColumnCount = 2;
            this.tableLayoutApi.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 55.780346F));
            this.tableLayoutApi.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 44.219654F));
            this.tableLayoutApi.Controls.Add(this.lblTotal, 0, 0);
            this.tableLayoutApi.Controls.Add(this.lblQuota, 0, 1);
            this.tableLayoutApi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutApi.Location = new System.Drawing.Point(3, 21);
            this.tableLayoutApi.Name = "tableLayoutApi";
            this.tableLayoutApi.RowCount = 2;
            this.tableLayoutApi.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 48.780487F));
            this.tableLayoutApi.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 51.219513F));
            this.tableLayoutApi.Size = new System.Drawing.Size(346, 82);
            this.tableLayoutApi.TabIndex = 0;
            // 
            // lblTotal
            // 
            this.lblTotal.AutoSize = true;
            this.lblTotal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTotal.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblTotal.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.lblTotal.Location = new System.Drawing.Point(3, 0);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(187, 40);
            this.lblTotal.TabIndex = 4;
            this.lblTotal.Text = "Total: 0";
            this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblQuota
            // 
            this.lblQuota.AutoSize = true;
            this.lblQuota.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblQuota.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblQuota.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.lblQuota.Location = new System.Drawing.Point(3, 40);
            this.lblQuota.Name = "lblQuota";
            this.lblQuota.Size = new System.Drawing.Size(187, 42);
            this.lblQuota.TabIndex = 3;
            this.lblQuota.Text = "Remaining: 0";
            this.lblQuota.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupVoice
            // 
            this.groupVoice.Controls.Add(this.tableLayoutVoice);
            this.groupVoice.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.groupVoice.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.groupVoice.Location = new System.Drawing.Point(19, 137);
            this.groupVoice.Name = "groupVoice";
            this.groupVoice.Size = new System.Drawing.Size(352, 109);
            this.groupVoice.TabIndex = 1;
            this.groupVoice.TabStop = false;
            this.groupVoice.Text = "Voice Selection";
            // 
            // tableLayoutVoice
            // 
            this.tableLayoutVoice.ColumnCount = 3;
            this.tableLayoutVoice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 21.093676F));
            this.tableLayoutVoice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 46.00071F));
            this.tableLayoutVoice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.905613F));
            this.tableLayoutVoice.Controls.Add(this.cmbVoices, 1, 0);
            this.tableLayoutVoice.Controls.Add(this.labelVoice, 0, 0);
            this.tableLayoutVoice.Controls.Add(this.btnPlay, 2, 0);
            this.tableLayoutVoice.Controls.Add(this.btnSetDefault, 2, 1);
            this.tableLayoutVoice.Controls.Add(this.btnSelectVoice, 1, 1);
            this.tableLayoutVoice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutVoice.Location = new System.Drawing.Point(3, 21);
            this.tableLayoutVoice.Name = "tableLayoutVoice";
            this.tableLayoutVoice.RowCount = 2;
            this.tableLayoutVoice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 44.827587F));
            this.tableLayoutVoice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 55.172413F));
            this.tableLayoutVoice.Size = new System.Drawing.Size(346, 85);
            this.tableLayoutVoice.TabIndex = 0;
            // 
            // cmbVoices
            // 
            this.cmbVoices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbVoices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVoices.FormattingEnabled = true;
            this.cmbVoices.Location = new System.Drawing.Point(75, 3);
            this.cmbVoices.Name = "cmbVoices";
            this.cmbVoices.Size = new System.Drawing.Size(153, 26);
            this.cmbVoices.TabIndex = 1;
            // 
            // labelVoice
            // 
            this.labelVoice.AutoSize = true;
            this.labelVoice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVoice.Font = new System.Drawing.Font("Arial", 9F);
            this.labelVoice.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelVoice.Location = new System.Drawing.Point(3, 0);
            this.labelVoice.Name = "labelVoice";
            this.labelVoice.Size = new System.Drawing.Size(66, 38);
            this.labelVoice.TabIndex = 0;
            this.labelVoice.Text = "Voice:";
            this.labelVoice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnPlay
            // 
            this.btnPlay.BackColor = System.Drawing.Color.SteelBlue;
            this.btnPlay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnPlay.FlatAppearance.BorderSize = 0;
            this.btnPlay.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnPlay.Font = new System.Drawing.Font("Arial", 9F);
            this.btnPlay.ForeColor = System.Drawing.Color.White;
            this.btnPlay.Location = new System.Drawing.Point(234, 3);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(109, 32);
            this.btnPlay.TabIndex = 2;
            this.btnPlay.Text = "Play";
            this.btnPlay.UseVisualStyleBackColor = false;
            this.btnPlay.Click += new System.EventHandler(this.BtnPlay_Click);
            // 
            // btnSetDefault
            // 
            this.btnSetDefault.BackColor = System.Drawing.Color.SteelBlue;
            this.btnSetDefault.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSetDefault.FlatAppearance.BorderSize = 0;
            this.btnSetDefault.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSetDefault.Font = new System.Drawing.Font("Arial", 9F);
            this.btnSetDefault.ForeColor = System.Drawing.Color.White;
            this.btnSetDefault.Location = new System.Drawing.Point(234, 41);
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.Size = new System.Drawing.Size(109, 41);
            this.btnSetDefault.TabIndex = 3;
            this.btnSetDefault.Text = "Set Default";
            this.btnSetDefault.UseVisualStyleBackColor = false;
            this.btnSetDefault.Click += new System.EventHandler(this.BtnSetDefault_Click);
            // 
            // btnSelectVoice
            // 
            this.btnSelectVoice.BackColor = System.Drawing.Color.SteelBlue;
            this.btnSelectVoice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSelectVoice.FlatAppearance.BorderSize = 0;
            this.btnSelectVoice.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSelectVoice.Font = new System.Drawing.Font("Arial", 9F);
            this.btnSelectVoice.ForeColor = System.Drawing.Color.White;
            this.btnSelectVoice.Location = new System.Drawing.Point(75, 41);
            this.btnSelectVoice.Name = "btnSelectVoice";
            this.btnSelectVoice.Size = new System.Drawing.Size(153, 41);
            this.btnSelectVoice.TabIndex = 2;
            this.btnSelectVoice.Text = "Select Voice";
            this.btnSelectVoice.UseVisualStyleBackColor = false;
            this.btnSelectVoice.Click += new System.EventHandler(this.BtnSelectVoice_Click);
            // 
            // groupSettings
            // 
            this.groupSettings.Controls.Add(this.tableLayoutSettings);
            this.groupSettings.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.groupSettings.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.groupSettings.Location = new System.Drawing.Point(19, 261);
            this.groupSettings.Name = "groupSettings";
            this.groupSettings.Size = new System.Drawing.Size(352, 242);
            this.groupSettings.TabIndex = 2;
            this.groupSettings.TabStop = false;
            this.groupSettings.Text = "Voice Settings";
            // 
            // tableLayoutSettings
            // 
            this.tableLayoutSettings.AutoSize = true;
            this.tableLayoutSettings.ColumnCount = 2;
            this.tableLayoutSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 46.24277F));
            this.tableLayoutSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 53.75723F));
            this.tableLayoutSettings.Controls.Add(this.labelStability, 0, 0);
            this.tableLayoutSettings.Controls.Add(this.numStability, 1, 0);
            this.tableLayoutSettings.Controls.Add(this.labelSimilarity, 0, 1);
            this.tableLayoutSettings.Controls.Add(this.numSimilarity, 1, 1);
            this.tableLayoutSettings.Controls.Add(this.labelStyle, 0, 2);
            this.tableLayoutSettings.Controls.Add(this.numStyle, 1, 2);
            this.tableLayoutSettings.Controls.Add(this.labelSpeed, 0, 3);
            this.tableLayoutSettings.Controls.Add(this.numSpeed, 1, 3);
            this.tableLayoutSettings.Controls.Add(this.labelModel, 0, 4);
            this.tableLayoutSettings.Controls.Add(this.cmbModel, 1, 4);
            this.tableLayoutSettings.Controls.Add(this.chkSpeakerBoost, 0, 5);
            this.tableLayoutSettings.Controls.Add(this.btnSaveVoiceSettings, 1, 5);
            this.tableLayoutSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutSettings.Location = new System.Drawing.Point(3, 21);
            this.tableLayoutSettings.Name = "tableLayoutSettings";
            this.tableLayoutSettings.RowCount = 6;
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.666668F));
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.666668F));
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15.865385F));
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 13.942307F));
            this.tableLayoutSettings.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 21.634615F));
            this.tableLayoutSettings.Size = new System.Drawing.Size(346, 218);
            this.tableLayoutSettings.TabIndex = 0;
            // 
            // labelStability
            // 
            this.labelStability.AutoSize = true;
            this.labelStability.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelStability.Font = new System.Drawing.Font("Arial", 9F);
            this.labelStability.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelStability.Location = new System.Drawing.Point(3, 0);
            this.labelStability.Name = "labelStability";
            this.labelStability.Size = new System.Drawing.Size(153, 35);
            this.labelStability.TabIndex = 1;
            this.labelStability.Text = "Stability";
            this.labelStability.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numStability
            // 
            this.numStability.DecimalPlaces = 2;
            this.numStability.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numStability.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numStability.Location = new System.Drawing.Point(162, 3);
            this.numStability.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numStability.Name = "numStability";
            this.numStability.Size = new System.Drawing.Size(181, 25);
            this.numStability.TabIndex = 0;
            this.numStability.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelSimilarity
            // 
            this.labelSimilarity.AutoSize = true;
            this.labelSimilarity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSimilarity.Font = new System.Drawing.Font("Arial", 9F);
            this.labelSimilarity.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelSimilarity.Location = new System.Drawing.Point(3, 35);
            this.labelSimilarity.Name = "labelSimilarity";
            this.labelSimilarity.Size = new System.Drawing.Size(153, 35);
            this.labelSimilarity.TabIndex = 3;
            this.labelSimilarity.Text = "Similarity";
            this.labelSimilarity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numSimilarity
            // 
            this.numSimilarity.DecimalPlaces = 2;
            this.numSimilarity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numSimilarity.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numSimilarity.Location = new System.Drawing.Point(162, 38);
            this.numSimilarity.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numSimilarity.Name = "numSimilarity";
            this.numSimilarity.Size = new System.Drawing.Size(181, 25);
            this.numSimilarity.TabIndex = 2;
            this.numSimilarity.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelStyle
            // 
            this.labelStyle.AutoSize = true;
            this.labelStyle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelStyle.Font = new System.Drawing.Font("Arial", 9F);
            this.labelStyle.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelStyle.Location = new System.Drawing.Point(3, 70);
            this.labelStyle.Name = "labelStyle";
            this.labelStyle.Size = new System.Drawing.Size(153, 35);
            this.labelStyle.TabIndex = 5;
            this.labelStyle.Text = "Style";
            this.labelStyle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numStyle
            // 
            this.numStyle.DecimalPlaces = 2;
            this.numStyle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numStyle.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numStyle.Location = new System.Drawing.Point(162, 73);
            this.numStyle.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numStyle.Name = "numStyle";
            this.numStyle.Size = new System.Drawing.Size(181, 25);
            this.numStyle.TabIndex = 4;
            this.numStyle.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelSpeed
            // 
            this.labelSpeed.AutoSize = true;
            this.labelSpeed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSpeed.Font = new System.Drawing.Font("Arial", 9F);
            this.labelSpeed.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelSpeed.Location = new System.Drawing.Point(3, 105);
            this.labelSpeed.Name = "labelSpeed";
            this.labelSpeed.Size = new System.Drawing.Size(153, 34);
            this.labelSpeed.TabIndex = 7;
            this.labelSpeed.Text = "Speed";
            this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numSpeed
            // 
            this.numSpeed.DecimalPlaces = 2;
            this.numSpeed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numSpeed.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numSpeed.Location = new System.Drawing.Point(162, 108);
            this.numSpeed.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            65536});
            this.numSpeed.Minimum = new decimal(new int[] {
            7,
            0,
            0,
            65536});
            this.numSpeed.Name = "numSpeed";
            this.numSpeed.Size = new System.Drawing.Size(181, 25);
            this.numSpeed.TabIndex = 6;
            this.numSpeed.Value = new decimal(new int[] {
            12,
            0,
            0,
            65536});
            // 
            // labelModel
            // 
            this.labelModel.AutoSize = true;
            this.labelModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelModel.Font = new System.Drawing.Font("Arial", 9F);
            this.labelModel.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.labelModel.Location = new System.Drawing.Point(3, 139);
            this.labelModel.Name = "labelModel";
            this.labelModel.Size = new System.Drawing.Size(153, 29);
            this.labelModel.TabIndex = 9;
            this.labelModel.Text = "Model";
            this.labelModel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbModel
            // 
            this.cmbModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbModel.FormattingEnabled = true;
            this.cmbModel.Location = new System.Drawing.Point(162, 142);
            this.cmbModel.Name = "cmbModel";
            this.cmbModel.Size = new System.Drawing.Size(181, 26);
            this.cmbModel.TabIndex = 10;
            // 
            // chkSpeakerBoost
            // 
            this.chkSpeakerBoost.AutoSize = true;
            this.chkSpeakerBoost.Checked = true;
            this.chkSpeakerBoost.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSpeakerBoost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkSpeakerBoost.Font = new System.Drawing.Font("Arial", 9F);
            this.chkSpeakerBoost.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.chkSpeakerBoost.Location = new System.Drawing.Point(3, 171);
            this.chkSpeakerBoost.Name = "chkSpeakerBoost";
            this.chkSpeakerBoost.Size = new System.Drawing.Size(153, 44);
            this.chkSpeakerBoost.TabIndex = 8;
            this.chkSpeakerBoost.Text = "Speaker Boost";
            this.chkSpeakerBoost.UseVisualStyleBackColor = true;
            // 
            // btnSaveVoiceSettings
            // 
            this.btnSaveVoiceSettings.BackColor = System.Drawing.Color.SteelBlue;
            this.btnSaveVoiceSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSaveVoiceSettings.FlatAppearance.BorderSize = 0;
            this.btnSaveVoiceSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSaveVoiceSettings.Font = new System.Drawing.Font("Arial", 9F);
            this.btnSaveVoiceSettings.ForeColor = System.Drawing.Color.White;
            this.btnSaveVoiceSettings.Location = new System.Drawing.Point(162, 171);
            this.btnSaveVoiceSettings.Name = "btnSaveVoiceSettings";
            this.btnSaveVoiceSettings.Size = new System.Drawing.Size(181, 44);
            this.btnSaveVoiceSettings.TabIndex = 9;
            this.btnSaveVoiceSettings.Text = "Save";
            this.btnSaveVoiceSettings.UseVisualStyleBackColor = false;
            this.btnSaveVoiceSettings.Click += new System.EventHandler(this.BtnSaveVoiceSettings_Click);
            // 
            // groupProxy
            // 
            this.groupProxy.AutoSize = false;
            this.groupProxy.Controls.Add(this.tableLayoutProxy);
            this.groupProxy.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.groupProxy.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.groupProxy.Location = new System.Drawing.Point(19, 518);
            this.groupProxy.Name = "groupProxy";
            this.groupProxy.Size = new System.Drawing.Size(352, 183);
            this.groupProxy.TabIndex = 3;
            this.groupProxy.TabStop = false;
            this.groupProxy.Text = "Proxy Settings";
            // 
            // tableLayoutProxy
            // 
            this.tableLayoutProxy.ColumnCount = 3;
            this.tableLayoutProxy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.80282F));
            this.tableLayoutProxy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.084507F));
            this.tableLayoutProxy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 31.830986F));
            this.tableLayoutProxy.Controls.Add(this.rbUseProxy, 0, 1);
            this.tableLayoutProxy.Controls.Add(this.rbNoProxy, 0, 0);
            this.tableLayoutProxy.Controls.Add(this.rbServerProxy, 0, 2);
            this.tableLayoutProxy.Controls.Add(this.txtProxyIp, 1, 1);
            this.tableLayoutProxy.Controls.Add(this.btnServerProxyPort1, 1, 2);
            this.tableLayoutProxy.Controls.Add(this.btnServerProxyPort2, 2, 2);
            this.tableLayoutProxy.Controls.Add(this.btnTestProxy, 1, 3);
            this.tableLayoutProxy.Controls.Add(this.lblProxyStatus, 2, 3);
            this.tableLayoutProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutProxy.Location = new System.Drawing.Point(3, 21);
            this.tableLayoutProxy.Name = "tableLayoutProxy";
            this.tableLayoutProxy.RowCount = 4;
            this.tableLayoutProxy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20.5298F));
            this.tableLayoutProxy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 23.756907F));
            this.tableLayoutProxy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28.301888F));
            this.tableLayoutProxy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28.301888F));
            this.tableLayoutProxy.Size = new System.Drawing.Size(346, 159);
            this.tableLayoutProxy.TabIndex = 0;
            // 
            // rbUseProxy
            // 
            this.rbUseProxy.AutoSize = true;
            this.rbUseProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbUseProxy.Font = new System.Drawing.Font("Arial", 9F);
            this.rbUseProxy.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.rbUseProxy.Location = new System.Drawing.Point(3, 35);
            this.rbUseProxy.Name = "rbUseProxy";
            this.rbUseProxy.Size = new System.Drawing.Size(111, 31);
            this.rbUseProxy.TabIndex = 0;
            this.rbUseProxy.TabStop = true;
            this.rbUseProxy.Text = "Use Proxy";
            this.rbUseProxy.UseVisualStyleBackColor = true;
            this.rbUseProxy.CheckedChanged += new System.EventHandler(this.ProxyModeChanged);
            // 
            // rbNoProxy
            // 
            this.rbNoProxy.AutoSize = true;
            this.rbNoProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbNoProxy.Font = new System.Drawing.Font("Arial", 9F);
            this.rbNoProxy.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.rbNoProxy.Location = new System.Drawing.Point(3, 3);
            this.rbNoProxy.Name = "rbNoProxy";
            this.rbNoProxy.Size = new System.Drawing.Size(111, 26);
            this.rbNoProxy.TabIndex = 1;
            this.rbNoProxy.TabStop = true;
            this.rbNoProxy.Text = "No Proxy";
            this.rbNoProxy.UseVisualStyleBackColor = true;
            this.rbNoProxy.CheckedChanged += new System.EventHandler(this.ProxyModeChanged);
            // 
            // rbServerProxy
            // 
            this.rbServerProxy.AutoSize = true;
            this.rbServerProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rbServerProxy.Font = new System.Drawing.Font("Arial", 9F);
            this.rbServerProxy.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.rbServerProxy.Location = new System.Drawing.Point(3, 72);
            this.rbServerProxy.Name = "rbServerProxy";
            this.rbServerProxy.Size = new System.Drawing.Size(111, 38);
            this.rbServerProxy.TabIndex = 2;
            this.rbServerProxy.Text = "Server Proxy";
            this.rbServerProxy.UseVisualStyleBackColor = true;
            this.rbServerProxy.CheckedChanged += new System.EventHandler(this.ProxyModeChanged);
            // 
            // txtProxyIp
            // 
            this.tableLayoutProxy.SetColumnSpan(this.txtProxyIp, 2);
            this.txtProxyIp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtProxyIp.Enabled = false;
            this.txtProxyIp.Location = new System.Drawing.Point(120, 35);
            this.txtProxyIp.Name = "txtProxyIp";
            this.txtProxyIp.Size = new System.Drawing.Size(223, 25);
            this.txtProxyIp.TabIndex = 3;
            this.txtProxyIp.Text = "rennodor-zone-r";
            // 
            // btnServerProxyPort1
            // 
            this.btnServerProxyPort1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnServerProxyPort1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnServerProxyPort1.FlatAppearance.BorderSize = 0;
            this.btnServerProxyPort1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnServerProxyPort1.Font = new System.Drawing.Font("Arial", 9F);
            this.btnServerProxyPort1.ForeColor = System.Drawing.Color.White;
            this.btnServerProxyPort1.Location = new System.Drawing.Point(120, 72);
            this.btnServerProxyPort1.Name = "btnServerProxyPort1";
            this.btnServerProxyPort1.Size = new System.Drawing.Size(112, 38);
            this.btnServerProxyPort1.TabIndex = 7;
            this.btnServerProxyPort1.Text = "Port 1";
            this.btnServerProxyPort1.UseVisualStyleBackColor = false;
            this.btnServerProxyPort1.Click += new System.EventHandler(this.BtnServerProxyPort1_Click);
            // 
            // btnServerProxyPort2
            // 
            this.btnServerProxyPort2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnServerProxyPort2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnServerProxyPort2.FlatAppearance.BorderSize = 0;
            this.btnServerProxyPort2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnServerProxyPort2.Font = new System.Drawing.Font("Arial", 9F);
            this.btnServerProxyPort2.ForeColor = System.Drawing.Color.White;
            this.btnServerProxyPort2.Location = new System.Drawing.Point(238, 72);
            this.btnServerProxyPort2.Name = "btnServerProxyPort2";
            this.btnServerProxyPort2.Size = new System.Drawing.Size(105, 38);
            this.btnServerProxyPort2.TabIndex = 8;
            this.btnServerProxyPort2.Text = "Port 2";
            this.btnServerProxyPort2.UseVisualStyleBackColor = false;
            this.btnServerProxyPort2.Click += new System.EventHandler(this.BtnServerProxyPort2_Click);
            // 
            // btnTestProxy
            // 
            this.btnTestProxy.BackColor = System.Drawing.Color.SteelBlue;
            this.btnTestProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTestProxy.FlatAppearance.BorderSize = 0;
            this.btnTestProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTestProxy.Font = new System.Drawing.Font("Arial", 9F);
            this.btnTestProxy.ForeColor = System.Drawing.Color.White;
            this.btnTestProxy.Location = new System.Drawing.Point(120, 116);
            this.btnTestProxy.Name = "btnTestProxy";
            this.btnTestProxy.Size = new System.Drawing.Size(112, 40);
            this.btnTestProxy.TabIndex = 6;
            this.btnTestProxy.Text = "Connect";
            this.btnTestProxy.UseVisualStyleBackColor = false;
            this.btnTestProxy.Click += new System.EventHandler(this.BtnTestProxy_Click);
            // 
            // lblProxyStatus
            // 
            this.lblProxyStatus.AutoSize = true;
            this.lblProxyStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProxyStatus.Font = new System.Drawing.Font("Arial", 9F);
            this.lblProxyStatus.ForeColor = System.Drawing.Color.DarkRed;
            this.lblProxyStatus.Location = new System.Drawing.Point(238, 113);
            this.lblProxyStatus.Name = "lblProxyStatus";
            this.lblProxyStatus.Size = new System.Drawing.Size(105, 46);
            this.lblProxyStatus.TabIndex = 5;
            this.lblProxyStatus.Text = "Proxy: N/A";
            this.lblProxyStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblProxyStatus.Visible = false;
            // 
            // lblSupportedFormats
            // 
            this.lblSupportedFormats.AutoSize = true;
            this.lblSupportedFormats.Font = new System.Drawing.Font("Arial", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblSupportedFormats.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.lblSupportedFormats.Location = new System.Drawing.Point(19, 728);
            this.lblSupportedFormats.Name = "lblSupportedFormats";
            this.lblSupportedFormats.Size = new System.Drawing.Size(118, 16);
            this.lblSupportedFormats.TabIndex = 4;
            this.lblSupportedFormats.Text = "Supported Proxy:";
            // 
            // tabVoiceList
            // 
            this.tabVoiceList.AutoScroll = true;
            this.tabVoiceList.Controls.Add(this.txtVoiceSearch);
            this.tabVoiceList.Controls.Add(this.dgvVoiceList);
            this.tabVoiceList.Location = new System.Drawing.Point(4, 29);
            this.tabVoiceList.Name = "tabVoiceList";
            this.tabVoiceList.Size = new System.Drawing.Size(1342, 788);
            this.tabVoiceList.TabIndex = 2;
            this.tabVoiceList.Text = "Voice List";
            // 
            // txtVoiceSearch
            // 
            this.txtVoiceSearch.Location = new System.Drawing.Point(16, 10);
            this.txtVoiceSearch.Name = "txtVoiceSearch";
            this.txtVoiceSearch.Size = new System.Drawing.Size(200, 25);
            this.txtVoiceSearch.TabIndex = 0;
            this.txtVoiceSearch.TextChanged += new System.EventHandler(this.TxtVoiceSearch_TextChanged);
            // 
            // dgvVoiceList
            // 
            this.dgvVoiceList.AllowUserToResizeRows = false;
            this.dgvVoiceList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvVoiceList.Font = new System.Drawing.Font("Arial", 9F);
            this.dgvVoiceList.Location = new System.Drawing.Point(16, 45);
            this.dgvVoiceList.Name = "dgvVoiceList";
            this.dgvVoiceList.RowHeadersWidth = 50;
            this.dgvVoiceList.RowTemplate.Height = 24;
            this.dgvVoiceList.Size = new System.Drawing.Size(1302, 709);
            this.dgvVoiceList.TabIndex = 1;
            this.dgvVoiceList.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvVoiceList_CellClick);
            // 
            // txtApiKey
            // 
            this.txtApiKey.Location = new System.Drawing.Point(0, 0);
            this.txtApiKey.Name = "txtApiKey";
            this.txtApiKey.Size = new System.Drawing.Size(100, 27);
            this.txtApiKey.TabIndex = 0;
            // 
            // labelApiKey
            // 
            this.labelApiKey.Location = new System.Drawing.Point(0, 0);
            this.labelApiKey.Name = "labelApiKey";
            this.labelApiKey.Size = new System.Drawing.Size(100, 23);
            this.labelApiKey.TabIndex = 0;
            // 
            // cmbApiKey
            // 
            this.cmbApiKey.Location = new System.Drawing.Point(0, 0);
            this.cmbApiKey.Name = "cmbApiKey";
            this.cmbApiKey.Size = new System.Drawing.Size(121, 28);
            this.cmbApiKey.TabIndex = 0;
            // 
            // tabApi
            // 
            this.tabApi.Location = new System.Drawing.Point(0, 0);
            this.tabApi.Name = "tabApi";
            this.tabApi.Size = new System.Drawing.Size(200, 100);
            this.tabApi.TabIndex = 0;
            // 
            // panelApiButtons
            // 
            this.panelApiButtons.Location = new System.Drawing.Point(0, 0);
            this.panelApiButtons.Name = "panelApiButtons";
            this.panelApiButtons.Size = new System.Drawing.Size(200, 100);
            this.panelApiButtons.TabIndex = 0;
            // 
            // btnImportApi
            // 
            this.btnImportApi.Location = new System.Drawing.Point(0, 0);
            this.btnImportApi.Name = "btnImportApi";
            this.btnImportApi.Size = new System.Drawing.Size(75, 23);
            this.btnImportApi.TabIndex = 0;
            // 
            // btnExportApi
            // 
            this.btnExportApi.Location = new System.Drawing.Point(0, 0);
            this.btnExportApi.Name = "btnExportApi";
            this.btnExportApi.Size = new System.Drawing.Size(75, 23);
            this.btnExportApi.TabIndex = 0;
            // 
            // btnRefreshApi
            // 
            this.btnRefreshApi.Location = new System.Drawing.Point(0, 0);
            this.btnRefreshApi.Name = "btnRefreshApi";
            this.btnRefreshApi.Size = new System.Drawing.Size(75, 23);
            this.btnRefreshApi.TabIndex = 0;
            // 
            // dgvApiHistory
            // 
            this.dgvApiHistory.ColumnHeadersHeight = 29;
            this.dgvApiHistory.Location = new System.Drawing.Point(0, 0);
            this.dgvApiHistory.Name = "dgvApiHistory";
            this.dgvApiHistory.RowHeadersWidth = 51;
            this.dgvApiHistory.Size = new System.Drawing.Size(240, 150);
            this.dgvApiHistory.TabIndex = 0;
            // 
            // dataGridViewApiKeys
            // 
            this.dataGridViewApiKeys.ColumnHeadersHeight = 29;
            this.dataGridViewApiKeys.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewApiKeys.Name = "dataGridViewApiKeys";
            this.dataGridViewApiKeys.RowHeadersWidth = 51;
            this.dataGridViewApiKeys.Size = new System.Drawing.Size(240, 150);
            this.dataGridViewApiKeys.TabIndex = 0;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(0, 0);
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(120, 27);
            this.numericUpDown1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = Color.White;
            this.ClientSize = new System.Drawing.Size(1350, 821);
            Controls.Add(tabControl);
            this.Font = new Font("Arial", 9F);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "TXT ➝ Multi SSML + MP3 Generator | Contact: LANTEDEX Media";
            Load += new EventHandler(MainForm_Load);
            this.tabControl.ResumeLayout(false);
            this.tabTts.ResumeLayout(false);
            this.mainLayout.ResumeLayout(false);
            this.panelLeft.ResumeLayout(false);
            this.panelLeft.PerformLayout();
            this.groupInput.ResumeLayout(false);
            this.tableLayoutInput.ResumeLayout(false);
            this.tableLayoutInput.PerformLayout();
            this.groupLog.ResumeLayout(false);
            this.tableLayoutLog.ResumeLayout(false);
            this.tableLayoutLog.PerformLayout();
            this.panelLogButtons.ResumeLayout(false);
            this.panelLogButtons.PerformLayout();
            this.groupBoxAddVoice.ResumeLayout(false);
            this.groupBoxAddVoice.PerformLayout();
            this.panelRight.ResumeLayout(false);
            this.panelRight.PerformLayout();
            this.groupApi.ResumeLayout(false);
            this.tableLayoutApi.ResumeLayout(false);
            this.tableLayoutApi.PerformLayout();
            this.groupVoice.ResumeLayout(false);
            this.tableLayoutVoice.ResumeLayout(false);
            this.tableLayoutVoice.PerformLayout();
            this.groupSettings.ResumeLayout(false);
            this.groupSettings.PerformLayout();
            this.tableLayoutSettings.ResumeLayout(false);
            this.tableLayoutSettings.PerformLayout();
            ((ISupportInitialize)(this.numStability)).EndInit();
            ((ISupportInitialize)(this.numSimilarity)).EndInit();
            ((ISupportInitialize)(this.numStyle)).EndInit();
            ((ISupportInitialize)(this.numSpeed)).EndInit();
            this.groupProxy.ResumeLayout(false);
            this.tableLayoutProxy.ResumeLayout(false);
            this.tableLayoutProxy.PerformLayout();
            this.tabVoiceList.ResumeLayout(false);
            this.tabVoiceList.PerformLayout();
            ((ISupportInitialize)(this.dgvVoiceList)).EndInit();
            ((ISupportInitialize)(this.dgvApiHistory)).EndInit();
            ((ISupportInitialize)(this.dataGridViewApiKeys)).EndInit();
            ((ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
