namespace ImageClassifierFormPPE;

partial class Defender
{
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        lostPanel1 = new ReaLTaiizor.Controls.LostPanel();
        lostPanel2 = new ReaLTaiizor.Controls.LostPanel();
        labelEdit1 = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit6 = new ReaLTaiizor.Controls.LabelEdit();
        lostBorderPanel1 = new ReaLTaiizor.Controls.LostBorderPanel();
        panel1 = new ReaLTaiizor.Controls.Panel();
        pictureBox2 = new System.Windows.Forms.PictureBox();
        btnChooseFolder = new ReaLTaiizor.Controls.CyberButton();
        pictureBox3 = new System.Windows.Forms.PictureBox();
        btnImageGallery = new ReaLTaiizor.Controls.CyberButton();
        pictureBox5 = new System.Windows.Forms.PictureBox();
        btnResultsFolder = new ReaLTaiizor.Controls.CyberButton();
        pictureBox1 = new System.Windows.Forms.PictureBox();
        btnMenuSettings = new ReaLTaiizor.Controls.CyberButton();
        pictureBox6 = new System.Windows.Forms.PictureBox();
        btnAbout = new ReaLTaiizor.Controls.CyberButton();
        pictureBox4 = new System.Windows.Forms.PictureBox();
        labelEdit14 = new ReaLTaiizor.Controls.LabelEdit();
        label1 = new System.Windows.Forms.Label();
        panelSelectFolder = new ReaLTaiizor.Controls.LostBorderPanel();
        hopePictureBox1 = new ReaLTaiizor.Controls.HopePictureBox();
        labelEdit10 = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit11 = new ReaLTaiizor.Controls.LabelEdit();
        btnSelectFolder = new ReaLTaiizor.Controls.CyberButton();
        lblSelectedFolderHeader = new ReaLTaiizor.Controls.LabelEdit();
        lblSelectedFolder = new ReaLTaiizor.Controls.LabelEdit();
        pnlScanOptions = new ReaLTaiizor.Controls.LostBorderPanel();
        hopePictureBox2 = new ReaLTaiizor.Controls.HopePictureBox();
        labelEdit2 = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit3 = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit13 = new ReaLTaiizor.Controls.LabelEdit();
        swtchAutoOpenGallery = new ReaLTaiizor.Controls.HopeSwitch();
        pnlIncludeSubfolders = new ReaLTaiizor.Controls.LostBorderPanel();
        labelEdit7 = new ReaLTaiizor.Controls.LabelEdit();
        swtchIncludeSubFolders = new ReaLTaiizor.Controls.HopeSwitch();
        btnStartFullScan = new ReaLTaiizor.Controls.CyberButton();
        lblStartFullScan = new ReaLTaiizor.Controls.LabelEdit();
        lblBeginScanningSelectedFolder = new ReaLTaiizor.Controls.LabelEdit();
        progressBar = new System.Windows.Forms.ProgressBar();
        pnlLoggingOptions = new ReaLTaiizor.Controls.LostBorderPanel();
        pictureBox7 = new System.Windows.Forms.PictureBox();
        labelEdit4 = new ReaLTaiizor.Controls.LabelEdit();
        switchVerboseLogs = new ReaLTaiizor.Controls.HopeSwitch();
        labelEdit5 = new ReaLTaiizor.Controls.LabelEdit();
        chkIsGPUEnabled = new ReaLTaiizor.Controls.CyberCheckBox();
        pnlAPIActivation = new ReaLTaiizor.Controls.LostBorderPanel();
        pictureBox8 = new System.Windows.Forms.PictureBox();
        lblActivateAPI = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit12 = new ReaLTaiizor.Controls.LabelEdit();
        swtchAPIActivationToggle = new ReaLTaiizor.Controls.HopeSwitch();
        lblCurrentAPIStatus = new ReaLTaiizor.Controls.LabelEdit();
        imgAPIRunning = new System.Windows.Forms.PictureBox();
        pnlLoggingPanelBottom = new ReaLTaiizor.Controls.LostBorderPanel();
        labelEdit8 = new ReaLTaiizor.Controls.LabelEdit();
        labelEdit9 = new ReaLTaiizor.Controls.LabelEdit();
        lblInfoMessage = new ReaLTaiizor.Controls.LabelEdit();
        txtTextBoxLogger = new System.Windows.Forms.RichTextBox();
        SuspendLayout();
        //
        // lostPanel1
        //
        lostPanel1.Name = "lostPanel1";
        lostPanel1.Location = new System.Drawing.Point(0, 0);
        lostPanel1.Size = new System.Drawing.Size(220, 700);
        //
        // lostPanel2
        //
        lostPanel2.Name = "lostPanel2";
        lostPanel2.Location = new System.Drawing.Point(220, 0);
        lostPanel2.Size = new System.Drawing.Size(864, 700);
        //
        // labelEdit1
        //
        labelEdit1.Name = "labelEdit1";
        labelEdit1.Location = new System.Drawing.Point(16, 16);
        labelEdit1.Size = new System.Drawing.Size(188, 28);
        labelEdit1.Text = "SiteSafe";
        lostPanel1.Controls.Add(labelEdit1);
        //
        // labelEdit6
        //
        labelEdit6.Name = "labelEdit6";
        labelEdit6.Location = new System.Drawing.Point(16, 46);
        labelEdit6.Size = new System.Drawing.Size(188, 20);
        labelEdit6.Text = "Content Scanner";
        lostPanel1.Controls.Add(labelEdit6);
        //
        // lostBorderPanel1
        //
        lostBorderPanel1.Name = "lostBorderPanel1";
        lostBorderPanel1.Location = new System.Drawing.Point(0, 84);
        lostBorderPanel1.Size = new System.Drawing.Size(220, 245);
        lostPanel1.Controls.Add(lostBorderPanel1);
        //
        // panel1
        //
        panel1.Name = "panel1";
        panel1.Location = new System.Drawing.Point(0, 3);
        panel1.Size = new System.Drawing.Size(4, 44);
        lostBorderPanel1.Controls.Add(panel1);
        //
        // pictureBox2
        //
        pictureBox2.Name = "pictureBox2";
        pictureBox2.Location = new System.Drawing.Point(12, 9);
        pictureBox2.Size = new System.Drawing.Size(32, 32);
        lostBorderPanel1.Controls.Add(pictureBox2);
        //
        // btnChooseFolder
        //
        btnChooseFolder.Name = "btnChooseFolder";
        btnChooseFolder.Location = new System.Drawing.Point(52, 3);
        btnChooseFolder.Size = new System.Drawing.Size(160, 44);
        btnChooseFolder.Text = "Choose Folder";
        btnChooseFolder.FlatStyle = FlatStyle.Flat;
        btnChooseFolder.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnChooseFolder.ForeColor = System.Drawing.Color.White;
        lostBorderPanel1.Controls.Add(btnChooseFolder);
        //
        // pictureBox3
        //
        pictureBox3.Name = "pictureBox3";
        pictureBox3.Location = new System.Drawing.Point(12, 57);
        pictureBox3.Size = new System.Drawing.Size(32, 32);
        lostBorderPanel1.Controls.Add(pictureBox3);
        //
        // btnImageGallery
        //
        btnImageGallery.Name = "btnImageGallery";
        btnImageGallery.Location = new System.Drawing.Point(52, 51);
        btnImageGallery.Size = new System.Drawing.Size(160, 44);
        btnImageGallery.Text = "Image Gallery";
        btnImageGallery.FlatStyle = FlatStyle.Flat;
        btnImageGallery.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnImageGallery.ForeColor = System.Drawing.Color.White;
        lostBorderPanel1.Controls.Add(btnImageGallery);
        //
        // pictureBox5
        //
        pictureBox5.Name = "pictureBox5";
        pictureBox5.Location = new System.Drawing.Point(12, 105);
        pictureBox5.Size = new System.Drawing.Size(32, 32);
        lostBorderPanel1.Controls.Add(pictureBox5);
        //
        // btnResultsFolder
        //
        btnResultsFolder.Name = "btnResultsFolder";
        btnResultsFolder.Location = new System.Drawing.Point(52, 99);
        btnResultsFolder.Size = new System.Drawing.Size(160, 44);
        btnResultsFolder.Text = "Results Folder";
        btnResultsFolder.FlatStyle = FlatStyle.Flat;
        btnResultsFolder.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnResultsFolder.ForeColor = System.Drawing.Color.White;
        lostBorderPanel1.Controls.Add(btnResultsFolder);
        //
        // pictureBox1
        //
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Location = new System.Drawing.Point(12, 153);
        pictureBox1.Size = new System.Drawing.Size(32, 32);
        lostBorderPanel1.Controls.Add(pictureBox1);
        //
        // btnMenuSettings
        //
        btnMenuSettings.Name = "btnMenuSettings";
        btnMenuSettings.Location = new System.Drawing.Point(52, 147);
        btnMenuSettings.Size = new System.Drawing.Size(160, 44);
        btnMenuSettings.Text = "Settings";
        btnMenuSettings.FlatStyle = FlatStyle.Flat;
        btnMenuSettings.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnMenuSettings.ForeColor = System.Drawing.Color.White;
        lostBorderPanel1.Controls.Add(btnMenuSettings);
        //
        // pictureBox6
        //
        pictureBox6.Name = "pictureBox6";
        pictureBox6.Location = new System.Drawing.Point(12, 201);
        pictureBox6.Size = new System.Drawing.Size(32, 32);
        lostBorderPanel1.Controls.Add(pictureBox6);
        //
        // btnAbout
        //
        btnAbout.Name = "btnAbout";
        btnAbout.Location = new System.Drawing.Point(52, 195);
        btnAbout.Size = new System.Drawing.Size(160, 44);
        btnAbout.Text = "About";
        btnAbout.FlatStyle = FlatStyle.Flat;
        btnAbout.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnAbout.ForeColor = System.Drawing.Color.White;
        lostBorderPanel1.Controls.Add(btnAbout);
        //
        // pictureBox4
        //
        pictureBox4.Name = "pictureBox4";
        pictureBox4.Location = new System.Drawing.Point(16, 600);
        pictureBox4.Size = new System.Drawing.Size(188, 56);
        lostPanel1.Controls.Add(pictureBox4);
        //
        // labelEdit14
        //
        labelEdit14.Name = "labelEdit14";
        labelEdit14.Location = new System.Drawing.Point(16, 662);
        labelEdit14.Size = new System.Drawing.Size(188, 20);
        labelEdit14.Text = "Visit our web site";
        lostPanel1.Controls.Add(labelEdit14);
        //
        // label1
        //
        label1.Name = "label1";
        label1.Location = new System.Drawing.Point(24, 16);
        label1.Size = new System.Drawing.Size(800, 28);
        label1.Text = "AI-Powered Content Scanner";
        lostPanel2.Controls.Add(label1);
        //
        // panelSelectFolder
        //
        panelSelectFolder.Name = "panelSelectFolder";
        panelSelectFolder.Location = new System.Drawing.Point(24, 56);
        panelSelectFolder.Size = new System.Drawing.Size(400, 150);
        lostPanel2.Controls.Add(panelSelectFolder);
        //
        // hopePictureBox1
        //
        hopePictureBox1.Name = "hopePictureBox1";
        hopePictureBox1.Location = new System.Drawing.Point(16, 16);
        hopePictureBox1.Size = new System.Drawing.Size(40, 40);
        panelSelectFolder.Controls.Add(hopePictureBox1);
        //
        // labelEdit10
        //
        labelEdit10.Name = "labelEdit10";
        labelEdit10.Location = new System.Drawing.Point(68, 16);
        labelEdit10.Size = new System.Drawing.Size(320, 22);
        labelEdit10.Text = "Step 1 - Select Folder";
        panelSelectFolder.Controls.Add(labelEdit10);
        //
        // labelEdit11
        //
        labelEdit11.Name = "labelEdit11";
        labelEdit11.Location = new System.Drawing.Point(68, 42);
        labelEdit11.Size = new System.Drawing.Size(320, 20);
        labelEdit11.Text = "Choose the folder of site photos";
        panelSelectFolder.Controls.Add(labelEdit11);
        //
        // btnSelectFolder
        //
        btnSelectFolder.Name = "btnSelectFolder";
        btnSelectFolder.Location = new System.Drawing.Point(68, 70);
        btnSelectFolder.Size = new System.Drawing.Size(140, 32);
        btnSelectFolder.Text = "Select Folder";
        btnSelectFolder.FlatStyle = FlatStyle.Flat;
        btnSelectFolder.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnSelectFolder.ForeColor = System.Drawing.Color.White;
        panelSelectFolder.Controls.Add(btnSelectFolder);
        //
        // lblSelectedFolderHeader
        //
        lblSelectedFolderHeader.Name = "lblSelectedFolderHeader";
        lblSelectedFolderHeader.Location = new System.Drawing.Point(16, 118);
        lblSelectedFolderHeader.Size = new System.Drawing.Size(100, 20);
        lblSelectedFolderHeader.Text = "Selected folder:";
        panelSelectFolder.Controls.Add(lblSelectedFolderHeader);
        //
        // lblSelectedFolder
        //
        lblSelectedFolder.Name = "lblSelectedFolder";
        lblSelectedFolder.Location = new System.Drawing.Point(120, 118);
        lblSelectedFolder.Size = new System.Drawing.Size(270, 20);
        lblSelectedFolder.Text = "";
        panelSelectFolder.Controls.Add(lblSelectedFolder);
        //
        // pnlScanOptions
        //
        pnlScanOptions.Name = "pnlScanOptions";
        pnlScanOptions.Location = new System.Drawing.Point(440, 56);
        pnlScanOptions.Size = new System.Drawing.Size(400, 150);
        lostPanel2.Controls.Add(pnlScanOptions);
        //
        // hopePictureBox2
        //
        hopePictureBox2.Name = "hopePictureBox2";
        hopePictureBox2.Location = new System.Drawing.Point(16, 16);
        hopePictureBox2.Size = new System.Drawing.Size(40, 40);
        pnlScanOptions.Controls.Add(hopePictureBox2);
        //
        // labelEdit2
        //
        labelEdit2.Name = "labelEdit2";
        labelEdit2.Location = new System.Drawing.Point(68, 16);
        labelEdit2.Size = new System.Drawing.Size(320, 22);
        labelEdit2.Text = "Step 2 - Scan Options";
        pnlScanOptions.Controls.Add(labelEdit2);
        //
        // labelEdit3
        //
        labelEdit3.Name = "labelEdit3";
        labelEdit3.Location = new System.Drawing.Point(68, 42);
        labelEdit3.Size = new System.Drawing.Size(320, 20);
        labelEdit3.Text = "Choose how the folder is scanned";
        pnlScanOptions.Controls.Add(labelEdit3);
        //
        // labelEdit13
        //
        labelEdit13.Name = "labelEdit13";
        labelEdit13.Location = new System.Drawing.Point(16, 76);
        labelEdit13.Size = new System.Drawing.Size(260, 20);
        labelEdit13.Text = "Open the gallery when done";
        pnlScanOptions.Controls.Add(labelEdit13);
        //
        // swtchAutoOpenGallery
        //
        swtchAutoOpenGallery.Name = "swtchAutoOpenGallery";
        swtchAutoOpenGallery.Location = new System.Drawing.Point(330, 72);
        swtchAutoOpenGallery.Size = new System.Drawing.Size(48, 24);
        pnlScanOptions.Controls.Add(swtchAutoOpenGallery);
        //
        // pnlIncludeSubfolders
        //
        pnlIncludeSubfolders.Name = "pnlIncludeSubfolders";
        pnlIncludeSubfolders.Location = new System.Drawing.Point(8, 106);
        pnlIncludeSubfolders.Size = new System.Drawing.Size(384, 36);
        pnlScanOptions.Controls.Add(pnlIncludeSubfolders);
        //
        // labelEdit7
        //
        labelEdit7.Name = "labelEdit7";
        labelEdit7.Location = new System.Drawing.Point(8, 8);
        labelEdit7.Size = new System.Drawing.Size(260, 20);
        labelEdit7.Text = "Include subfolders";
        pnlIncludeSubfolders.Controls.Add(labelEdit7);
        //
        // swtchIncludeSubFolders
        //
        swtchIncludeSubFolders.Name = "swtchIncludeSubFolders";
        swtchIncludeSubFolders.Location = new System.Drawing.Point(322, 6);
        swtchIncludeSubFolders.Size = new System.Drawing.Size(48, 24);
        pnlIncludeSubfolders.Controls.Add(swtchIncludeSubFolders);
        //
        // btnStartFullScan
        //
        btnStartFullScan.Name = "btnStartFullScan";
        btnStartFullScan.Location = new System.Drawing.Point(24, 222);
        btnStartFullScan.Size = new System.Drawing.Size(816, 76);
        btnStartFullScan.Text = "";
        btnStartFullScan.FlatStyle = FlatStyle.Flat;
        btnStartFullScan.BackColor = System.Drawing.Color.FromArgb(40, 55, 90);
        btnStartFullScan.ForeColor = System.Drawing.Color.White;
        lostPanel2.Controls.Add(btnStartFullScan);
        //
        // lblStartFullScan
        //
        lblStartFullScan.Name = "lblStartFullScan";
        lblStartFullScan.Location = new System.Drawing.Point(110, 10);
        lblStartFullScan.Size = new System.Drawing.Size(400, 24);
        lblStartFullScan.Text = "Step 3 - Start Full Scan";
        btnStartFullScan.Controls.Add(lblStartFullScan);
        //
        // lblBeginScanningSelectedFolder
        //
        lblBeginScanningSelectedFolder.Name = "lblBeginScanningSelectedFolder";
        lblBeginScanningSelectedFolder.Location = new System.Drawing.Point(100, 40);
        lblBeginScanningSelectedFolder.Size = new System.Drawing.Size(400, 20);
        lblBeginScanningSelectedFolder.Text = "Begin scanning the selected folder";
        btnStartFullScan.Controls.Add(lblBeginScanningSelectedFolder);
        //
        // progressBar
        //
        progressBar.Name = "progressBar";
        progressBar.Location = new System.Drawing.Point(24, 306);
        progressBar.Size = new System.Drawing.Size(816, 12);
        lostPanel2.Controls.Add(progressBar);
        //
        // pnlLoggingOptions
        //
        pnlLoggingOptions.Name = "pnlLoggingOptions";
        pnlLoggingOptions.Location = new System.Drawing.Point(24, 328);
        pnlLoggingOptions.Size = new System.Drawing.Size(400, 70);
        lostPanel2.Controls.Add(pnlLoggingOptions);
        //
        // pictureBox7
        //
        pictureBox7.Name = "pictureBox7";
        pictureBox7.Location = new System.Drawing.Point(12, 19);
        pictureBox7.Size = new System.Drawing.Size(32, 32);
        pnlLoggingOptions.Controls.Add(pictureBox7);
        //
        // labelEdit4
        //
        labelEdit4.Name = "labelEdit4";
        labelEdit4.Location = new System.Drawing.Point(56, 12);
        labelEdit4.Size = new System.Drawing.Size(250, 20);
        labelEdit4.Text = "Verbose logging";
        pnlLoggingOptions.Controls.Add(labelEdit4);
        //
        // switchVerboseLogs
        //
        switchVerboseLogs.Name = "switchVerboseLogs";
        switchVerboseLogs.Location = new System.Drawing.Point(330, 8);
        switchVerboseLogs.Size = new System.Drawing.Size(48, 24);
        pnlLoggingOptions.Controls.Add(switchVerboseLogs);
        //
        // labelEdit5
        //
        labelEdit5.Name = "labelEdit5";
        labelEdit5.Location = new System.Drawing.Point(56, 40);
        labelEdit5.Size = new System.Drawing.Size(250, 20);
        labelEdit5.Text = "GPU acceleration";
        pnlLoggingOptions.Controls.Add(labelEdit5);
        //
        // chkIsGPUEnabled
        //
        chkIsGPUEnabled.Name = "chkIsGPUEnabled";
        chkIsGPUEnabled.Location = new System.Drawing.Point(330, 38);
        chkIsGPUEnabled.Size = new System.Drawing.Size(24, 24);
        pnlLoggingOptions.Controls.Add(chkIsGPUEnabled);
        //
        // pnlAPIActivation
        //
        pnlAPIActivation.Name = "pnlAPIActivation";
        pnlAPIActivation.Location = new System.Drawing.Point(440, 328);
        pnlAPIActivation.Size = new System.Drawing.Size(400, 70);
        lostPanel2.Controls.Add(pnlAPIActivation);
        //
        // pictureBox8
        //
        pictureBox8.Name = "pictureBox8";
        pictureBox8.Location = new System.Drawing.Point(12, 19);
        pictureBox8.Size = new System.Drawing.Size(32, 32);
        pnlAPIActivation.Controls.Add(pictureBox8);
        //
        // lblActivateAPI
        //
        lblActivateAPI.Name = "lblActivateAPI";
        lblActivateAPI.Location = new System.Drawing.Point(56, 10);
        lblActivateAPI.Size = new System.Drawing.Size(160, 20);
        lblActivateAPI.Text = "REST API";
        pnlAPIActivation.Controls.Add(lblActivateAPI);
        //
        // labelEdit12
        //
        labelEdit12.Name = "labelEdit12";
        labelEdit12.Location = new System.Drawing.Point(220, 10);
        labelEdit12.Size = new System.Drawing.Size(100, 20);
        labelEdit12.Text = "Enterprise";
        pnlAPIActivation.Controls.Add(labelEdit12);
        //
        // swtchAPIActivationToggle
        //
        swtchAPIActivationToggle.Name = "swtchAPIActivationToggle";
        swtchAPIActivationToggle.Location = new System.Drawing.Point(330, 8);
        swtchAPIActivationToggle.Size = new System.Drawing.Size(48, 24);
        pnlAPIActivation.Controls.Add(swtchAPIActivationToggle);
        //
        // lblCurrentAPIStatus
        //
        lblCurrentAPIStatus.Name = "lblCurrentAPIStatus";
        lblCurrentAPIStatus.Location = new System.Drawing.Point(56, 36);
        lblCurrentAPIStatus.Size = new System.Drawing.Size(300, 30);
        lblCurrentAPIStatus.Text = "API is currently inactive. Toggle to enable REST service calls";
        pnlAPIActivation.Controls.Add(lblCurrentAPIStatus);
        //
        // imgAPIRunning
        //
        imgAPIRunning.Name = "imgAPIRunning";
        imgAPIRunning.Location = new System.Drawing.Point(362, 38);
        imgAPIRunning.Size = new System.Drawing.Size(24, 24);
        pnlAPIActivation.Controls.Add(imgAPIRunning);
        //
        // pnlLoggingPanelBottom
        //
        pnlLoggingPanelBottom.Name = "pnlLoggingPanelBottom";
        pnlLoggingPanelBottom.Location = new System.Drawing.Point(24, 410);
        pnlLoggingPanelBottom.Size = new System.Drawing.Size(816, 270);
        lostPanel2.Controls.Add(pnlLoggingPanelBottom);
        //
        // labelEdit8
        //
        labelEdit8.Name = "labelEdit8";
        labelEdit8.Location = new System.Drawing.Point(12, 8);
        labelEdit8.Size = new System.Drawing.Size(100, 20);
        labelEdit8.Text = "Activity log";
        pnlLoggingPanelBottom.Controls.Add(labelEdit8);
        //
        // labelEdit9
        //
        labelEdit9.Name = "labelEdit9";
        labelEdit9.Location = new System.Drawing.Point(120, 8);
        labelEdit9.Size = new System.Drawing.Size(60, 20);
        labelEdit9.Text = "Status:";
        pnlLoggingPanelBottom.Controls.Add(labelEdit9);
        //
        // lblInfoMessage
        //
        lblInfoMessage.Name = "lblInfoMessage";
        lblInfoMessage.Location = new System.Drawing.Point(180, 8);
        lblInfoMessage.Size = new System.Drawing.Size(620, 20);
        lblInfoMessage.Text = "";
        pnlLoggingPanelBottom.Controls.Add(lblInfoMessage);
        //
        // txtTextBoxLogger
        //
        txtTextBoxLogger.Name = "txtTextBoxLogger";
        txtTextBoxLogger.Location = new System.Drawing.Point(12, 34);
        txtTextBoxLogger.Size = new System.Drawing.Size(792, 224);
        pnlLoggingPanelBottom.Controls.Add(txtTextBoxLogger);
        //
        // extras
        //
        lostPanel1.BackColor = System.Drawing.Color.FromArgb(24, 34, 58);
        lostPanel1.ForeColor = System.Drawing.Color.White;
        lostPanel2.BackColor = System.Drawing.Color.FromArgb(11, 17, 33);
        lostPanel2.ForeColor = System.Drawing.Color.White;
        panel1.BackColor = System.Drawing.Color.FromArgb(87, 227, 201);
        labelEdit1.Font = new System.Drawing.Font(Font.FontFamily, 14F, System.Drawing.FontStyle.Bold);
        label1.Font = new System.Drawing.Font(Font.FontFamily, 12F, System.Drawing.FontStyle.Bold);
        lblStartFullScan.Font = new System.Drawing.Font(Font.FontFamily, 12F, System.Drawing.FontStyle.Bold);
        txtTextBoxLogger.BackColor = System.Drawing.Color.FromArgb(19, 28, 49);
        txtTextBoxLogger.ForeColor = System.Drawing.Color.White;
        txtTextBoxLogger.ReadOnly = true;
        //
        // events
        //
        btnStartFullScan.Click += btnStartFullScan_Click;
        lblStartFullScan.Click += lblStartFullScan_Click;
        lblBeginScanningSelectedFolder.Click += lblBeginScanningSelectedFolder_Click;
        btnChooseFolder.Click += btnChooseFolder_Click;
        btnSelectFolder.Click += btnSelectFolder_Click;
        switchVerboseLogs.CheckedChanged += switchVerboseLogs_CheckedChanged;
        swtchIncludeSubFolders.CheckedChanged += swtchIncludeSubFolders_CheckedChanged;
        swtchAutoOpenGallery.CheckedChanged += swtchAutoOpenGallery_CheckedChanged;
        btnImageGallery.Click += btnImageGallery_Click;
        btnResultsFolder.Click += btnResultsFolder_Click;
        btnMenuSettings.Click += btnMenuSettings_Click;
        btnAbout.Click += btnAbout_Click;
        pictureBox2.Click += PictureBox2_Click;
        pictureBox3.Click += PictureBox3_Click;
        pictureBox5.Click += PictureBox5_Click;
        pictureBox6.Click += PictureBox6_Click;
        pictureBox4.Click += pictureBox4_Click_1;
        //
        // Defender
        //
        AutoScaleMode = AutoScaleMode.None;
        ClientSize = new System.Drawing.Size(1084, 700);
        BackColor = System.Drawing.Color.FromArgb(11, 17, 33);
        ForeColor = System.Drawing.Color.White;
        Controls.Add(lostPanel2);
        Controls.Add(lostPanel1);
        Name = "Defender";
        StartPosition = FormStartPosition.CenterScreen;
        FormClosing += Defender_FormClosing;
        Load += Defender_Load;
        ResumeLayout(false);
    }
}
