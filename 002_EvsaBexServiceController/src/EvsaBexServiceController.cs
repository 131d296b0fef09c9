/*
 * Runs a Windows Forms window that manages one Windows service through an EvsaBexServices object:
 * it installs, uninstalls, starts and stops the service, applies an update, edits the service's
 * configuration file, shows or clears its log, copies in a key file and triggers a send of all
 * messages. The Load handler builds the wrapper and a ten-minute timer, and ControlUpdate is the
 * one refresh path. ControlUpdate reads status, version, key-file presence and settings, then
 * enables only the controls valid for that status. The install, uninstall, start, stop, update and
 * send handlers first disable every control, call the wrapper, show its ErrorMessage on a false
 * result, then call ControlUpdate. Edits to settings set unsavedConfigChanges, which stops
 * refreshes from overwriting them and prompts a save before install or start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace EvsaBex.ServiceController {
	public class EvsaBexServiceController : Form {
		/// <summary>
		/// Created in the Load handler; if the constructor throws there, the timer is never enabled
		/// and no refresh runs.
		/// </summary>
		private EvsaBexServices vbService;
		private bool updateExists;
		private bool keyFileExists;
		/// <summary>
		/// Set by every wired settings change handler, including when ControlUpdate itself fills a
		/// field with a differing value; cleared only by Load and by a successful
		/// SaveConfigChanges.
		/// </summary>
		private bool unsavedConfigChanges;
		private Button CloseButton;
		private GroupBox ConfigGroupBox;
		private Label StatusLabel;
		private Button StartButton;
		private Button StopButton;
		private Button InstallButton;
		private Button UninstallButton;
		private Button UpdateButton;
		private Button ConfigUpdateButton;
		private Label LogLevelLabel;
		private Label LogFileNameLabel;
		private Label VbMessageFolderLabel;
		private Label DirRefreshLabel;
		private NumericUpDown directoryIntervalUpDown;
		private ComboBox cboLogLevel;
		private Button btnVbFolder;
		private TextBox txtVbMessageRootFolder;
		private TextBox txtLogFileName;
		private Label NameLabel;
		private Button ShowLogButton;
		private Button ClearLogButton;
		private NumericUpDown receiverIntervalUpDown;
		private Label ReceiverIntervalLabel;
		private NumericUpDown senderIntervalUpDown;
		private Label SenderIntervalLabel;
		private TextBox txtEndpointId;
		private Label FacilityLabel;
		private PictureBox pictureBox1;
		private Timer UpdateTimer;
		private Label KeyFileLabel;
		private Button LoadKeyFileButton;
		private OpenFileDialog openKeyFileDialog;
		private CheckBox archiveChkBox;
		private Button SendAllButton;
		/// <summary>
		/// Holds the timer, so disposing this container in Dispose also disposes the timer.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#region Form Initialization...

		public EvsaBexServiceController() {
			this.InitializeComponent();
		}

		private void ServiceControllerForm_Load(object sender, EventArgs e) {

			try {
				this.vbService = new EvsaBexServices(
					"HIM.exe",			// WinService Executable Name
					"HIM.exe.config",	// WinService Config File Name
					"EvsaBex",	// WinService Name
					"CALVADEX: EvsaBex", // WinService Display Name
					"VB.snk");		// Key File Name

				this.UpdateTimer.Enabled = true;
				// 600000 ms is ten minutes, so the status also refreshes on its own between user
				// actions.
				this.UpdateTimer.Interval = 600000;
				this.ControlUpdate();
				// Filling the settings fields in the first ControlUpdate fires their change
				// handlers, so the flag is reset here, otherwise the freshly loaded values would
				// count as edits.
				this.unsavedConfigChanges = false;
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "EvsaBex Service Controller: Form Loader", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion Form Initialization...

		#region Control Handlers...

		private void ControlUpdate() {

			// Everything is enabled recursively and then the eight action buttons are switched
			// off, so each refresh starts from one known state and re-enables only what the status
			// allows; if a wrapper call throws, the catch leaves the form in this state.
			this.EnableDisableAllControls(this, true);

			this.StartButton.Enabled = false;
			this.StopButton.Enabled = false;
			this.InstallButton.Enabled = false;
			this.UninstallButton.Enabled = false;
			this.ConfigUpdateButton.Enabled = false;
			this.UpdateButton.Enabled = false;
			this.LoadKeyFileButton.Enabled = false;
			this.SendAllButton.Enabled = false;

			try {
				this.updateExists = this.vbService.UpdateExists();
				this.keyFileExists = this.vbService.KeyFileExists();

				this.NameLabel.Text = $"Version {this.vbService.Version}{(this.updateExists ? " (UPDATE AVAILABLE)" : "")}";
				// The enum name is made readable, e.g. Not_Installed becomes "NOT INSTALLED".
				this.StatusLabel.Text = $"Current Status: {this.vbService.Status.ToString().Replace("_", " ").ToUpper()}";
				this.KeyFileLabel.Text = $"Key File: {(this.keyFileExists ? "OK" : "MISSING")}";

				// On a read error the settings fields keep their previous contents, because the
				// values from the service can't be relied on; so do unsaved edits.
				if (this.vbService.Status != EvsaBexServices.VbServiceStatus.Status_Read_Error) {
					if (!this.unsavedConfigChanges) {
						this.txtEndpointId.Text = this.vbService.EndpointID;
						this.directoryIntervalUpDown.Value = this.vbService.PollingInterval_Directory;
						this.senderIntervalUpDown.Value = this.vbService.PollingInterval_Sender;
						this.receiverIntervalUpDown.Value = this.vbService.PollingInterval_Receiver;
						this.archiveChkBox.Checked = this.vbService.ArchiveMessages;
						this.txtVbMessageRootFolder.Text = this.vbService.VbMessageRootFolder;
						this.txtLogFileName.Text = this.vbService.LogFileName;
						this.cboLogLevel.Text = this.vbService.LogLevel;
					}

					// For a running service this is the final value; the Stopped and Not_Installed
					// branches set it again, and on a read error it stays disabled from the reset
					// above.
					this.LoadKeyFileButton.Enabled = !this.keyFileExists;
				}

				// Running allows only stop and send-all; Stopped allows start, uninstall, config
				// save and update; Not_Installed allows install, config save and update; the
				// update button needs an available update in every branch.
				if (this.vbService.Status == EvsaBexServices.VbServiceStatus.Running) {
					this.StopButton.Enabled = true;
					this.SendAllButton.Enabled = true;
				} else if (this.vbService.Status == EvsaBexServices.VbServiceStatus.Stopped) {
					this.StartButton.Enabled = true;
					this.UninstallButton.Enabled = true;
					this.ConfigUpdateButton.Enabled = true;
					this.UpdateButton.Enabled = this.updateExists;
					this.LoadKeyFileButton.Enabled = !this.keyFileExists;
				} else if (this.vbService.Status == EvsaBexServices.VbServiceStatus.Not_Installed) {
					this.InstallButton.Enabled = true;
					this.ConfigUpdateButton.Enabled = true;
					this.UpdateButton.Enabled = this.updateExists;
					this.LoadKeyFileButton.Enabled = !this.keyFileExists;
				} else {
					this.ShowLogButton.Enabled = false;
					this.ClearLogButton.Enabled = false;
					this.UpdateButton.Enabled = this.updateExists;
				}

				// The settings inputs follow ConfigUpdateButton, so they are editable only while
				// the service is stopped or not installed.
				this.txtEndpointId.Enabled = this.ConfigUpdateButton.Enabled;
				this.directoryIntervalUpDown.Enabled = this.ConfigUpdateButton.Enabled;
				this.senderIntervalUpDown.Enabled = this.ConfigUpdateButton.Enabled;
				this.receiverIntervalUpDown.Enabled = this.ConfigUpdateButton.Enabled;
				this.txtVbMessageRootFolder.Enabled = this.ConfigUpdateButton.Enabled;
				this.btnVbFolder.Enabled = this.ConfigUpdateButton.Enabled;
				this.archiveChkBox.Enabled = this.ConfigUpdateButton.Enabled;
				this.txtLogFileName.Enabled = this.ConfigUpdateButton.Enabled;
				this.cboLogLevel.Enabled = this.ConfigUpdateButton.Enabled;
			}
			catch {
				// Do nothing...
			} finally {
				// In finally so the form repaints even when a wrapper call threw.
				Refresh();
			}
		}

		private void InstallButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);

			// Answering No keeps the edits and the flag; SaveConfigChanges reports its own
			// failures, and the install goes ahead either way.
			if (this.unsavedConfigChanges) {
				if (MessageBox.Show("Save Configuration File changes?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					this.SaveConfigChanges();
				}
			}

			if (!this.vbService.InstallService()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		private void UninstallButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);

			if (!this.vbService.UnInstallService()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		private void StartButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);

			if (this.unsavedConfigChanges) {
				if (MessageBox.Show("Save Configuration File changes?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
					this.SaveConfigChanges();
				}
			}

			// The key file is checked fresh here rather than through the cached keyFileExists,
			// which may be up to ten minutes old.
			if (!this.vbService.KeyFileExists()) {
				MessageBox.Show("Key File (VB.snk) missing - please load before starting the Service.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} else if (!this.vbService.StartService()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		private void StopButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);

			if (!this.vbService.StopService()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		/// <summary>
		/// Unlike the service actions, this does not disable the controls first; the final
		/// ControlUpdate reloads the fields only if the save cleared the flag.
		/// </summary>
		private void ConfigUpdateButton_Click(object sender, EventArgs e) {
			try {
				this.SaveConfigChanges();

			} catch (Exception ex) {
				MessageBox.Show(ex.Message, this.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				this.ControlUpdate();
			}
		}

		private void UpdateButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);

			if (!this.vbService.UpdateHandler()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		private void btnVbFolder_Click(object sender, EventArgs e) {
			FolderBrowserDialog folderDialog = new FolderBrowserDialog();

			folderDialog.Description = "Select the root folder for storing EvsaBex Messages.";
			if (folderDialog.ShowDialog(this) == DialogResult.OK){
				// Setting the text fires its TextChanged handler, which marks the folder as an
				// unsaved edit; Cancel leaves the field unchanged.
				this.txtVbMessageRootFolder.Text = folderDialog.SelectedPath;
			}
		}

		private void ShowLogButton_Click(object sender, EventArgs e) {
			try {
				// The two parts are joined without a separator, so RuntimeFolder must already end
				// with one.
				string filePath = this.vbService.RuntimeFolder + this.vbService.LogFileName;
				StringBuilder sb = new StringBuilder();

				if (File.Exists(filePath)) {
					string[] lines = File.ReadAllLines(filePath);
					int count = 0;
					int totalLines = lines.Length;

					foreach (string line in lines) {
						count++;
						if (totalLines - count <= 50) sb.AppendLine(line);
					}
				}

				MessageBox.Show(sb.ToString(), filePath, MessageBoxButtons.OK, MessageBoxIcon.Information);

			} catch (Exception ex) {
				MessageBox.Show(ex.Message, this.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ClearLogButton_Click(object sender, EventArgs e) {
			try {
				string filePath = this.vbService.RuntimeFolder + this.vbService.LogFileName;
				if (File.Exists(filePath)) {
					// Truncates the log to zero length but keeps the file; a missing file is left
					// alone.
					File.WriteAllText(filePath, string.Empty); 
				}

			} catch (Exception ex) {
				MessageBox.Show(ex.Message, this.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void CloseButton_Click(object sender, EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Copies every input into the wrapper's properties, then ConfigurationFileUpdate writes
		/// them; the flag is cleared only when that write reports success, so failed edits stay
		/// marked unsaved.
		/// </summary>
		private void SaveConfigChanges() {
			try {

				this.vbService.EndpointID = this.txtEndpointId.Text;
				// The up-down boxes allow only whole numbers up to 60 or 120, so the decimal
				// converts to int without loss.
				this.vbService.PollingInterval_Directory = Convert.ToInt32(this.directoryIntervalUpDown.Value);
				this.vbService.PollingInterval_Sender = Convert.ToInt32(this.senderIntervalUpDown.Value);
				this.vbService.PollingInterval_Receiver = Convert.ToInt32(this.receiverIntervalUpDown.Value);
				this.vbService.VbMessageRootFolder = this.txtVbMessageRootFolder.Text;
				this.vbService.LogFileName = this.txtLogFileName.Text;
				this.vbService.LogLevel = this.cboLogLevel.Text;
				this.vbService.ArchiveMessages = this.archiveChkBox.Checked;

				if (this.vbService.ConfigurationFileUpdate()) {
					this.unsavedConfigChanges = false;
				} else {
					MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

			} catch (Exception ex) {
				MessageBox.Show(ex.Message, this.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Sets each child's own Enabled flag, depth first, so the enable pass in ControlUpdate
		/// restores every nested control, not just the containers.
		/// </summary>
		private void EnableDisableAllControls(Control cont, bool enable) {
			foreach (Control child in cont.Controls) {
				this.EnableDisableAllControls(child, enable);
			}

			cont.Enabled = enable;
		}

		private void updateTimer_Tick(object sender, System.EventArgs e) {
			this.ControlUpdate();
		}

		private void LoadKeyFileButton_Click(object sender, EventArgs e) {
			// The dialog result is not checked; on Cancel FileName keeps its previous value, which
			// starts as the designer's default.
			this.openKeyFileDialog.ShowDialog();
			string keyPath = this.openKeyFileDialog.FileName;

			try {
				// Only a file whose path ends with the wrapper's key file name is copied;
				// File.Copy without overwrite throws if the target already exists, and that is
				// shown as an error.
				if ((!string.IsNullOrEmpty(keyPath)) && keyPath.EndsWith(this.vbService.ServiceKeyFile)) {
					File.Copy(keyPath, this.vbService.RuntimeFolder + this.vbService.ServiceKeyFile);
				}
			} catch (Exception ex) {
				MessageBox.Show("Error copying Key File: " + ex.Message, this.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		private void SendAllButton_Click(object sender, EventArgs e) {
			this.EnableDisableAllControls(this, false);
			
			if (!this.vbService.SendAllMessages()) {
				MessageBox.Show(this.vbService.ErrorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.ControlUpdate();
		}

		/// <summary>
		/// This and the handlers below only raise the unsaved flag; ControlUpdate and the start and
		/// install prompts act on it.
		/// </summary>
		private void txtEndpointId_TextChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void directoryIntervalUpDown_ValueChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void senderIntervalUpDown_ValueChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void receiverIntervalUpDown_ValueChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void txtEdiMessageOutRootFolder_TextChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void txtVbMessageRootFolder_TextChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void txtLogFileName_TextChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void cboLogLevel_SelectedIndexChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		private void archiveChkBox_CheckedChanged(object sender, EventArgs e) {
			this.unsavedConfigChanges = true;
		}

		#endregion Control Handlers...
		#region System Initialization...
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. Each int[] passed to decimal is the decimal's raw bits, so
		/// {120,0,0,0} is 120: the directory interval runs 0 to 60 and the sender and receiver
		/// intervals 0 to 120 in steps of 5. Initial values are assigned before the change handlers
		/// are attached, so they do not set the unsaved flag.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvsaBexServiceController));
			this.CloseButton = new System.Windows.Forms.Button();
			this.ConfigGroupBox = new System.Windows.Forms.GroupBox();
			this.archiveChkBox = new System.Windows.Forms.CheckBox();
			this.txtEndpointId = new System.Windows.Forms.TextBox();
			this.FacilityLabel = new System.Windows.Forms.Label();
			this.receiverIntervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.ReceiverIntervalLabel = new System.Windows.Forms.Label();
			this.senderIntervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.SenderIntervalLabel = new System.Windows.Forms.Label();
			this.txtLogFileName = new System.Windows.Forms.TextBox();
			this.btnVbFolder = new System.Windows.Forms.Button();
			this.txtVbMessageRootFolder = new System.Windows.Forms.TextBox();
			this.cboLogLevel = new System.Windows.Forms.ComboBox();
			this.directoryIntervalUpDown = new System.Windows.Forms.NumericUpDown();
			this.LogLevelLabel = new System.Windows.Forms.Label();
			this.LogFileNameLabel = new System.Windows.Forms.Label();
			this.VbMessageFolderLabel = new System.Windows.Forms.Label();
			this.DirRefreshLabel = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.StartButton = new System.Windows.Forms.Button();
			this.StopButton = new System.Windows.Forms.Button();
			this.InstallButton = new System.Windows.Forms.Button();
			this.UninstallButton = new System.Windows.Forms.Button();
			this.UpdateButton = new System.Windows.Forms.Button();
			this.ConfigUpdateButton = new System.Windows.Forms.Button();
			this.NameLabel = new System.Windows.Forms.Label();
			this.ShowLogButton = new System.Windows.Forms.Button();
			this.ClearLogButton = new System.Windows.Forms.Button();
			this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.KeyFileLabel = new System.Windows.Forms.Label();
			this.LoadKeyFileButton = new System.Windows.Forms.Button();
			this.openKeyFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SendAllButton = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.ConfigGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.receiverIntervalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.senderIntervalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.directoryIntervalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// CloseButton
			// 
			this.CloseButton.Location = new System.Drawing.Point(497, 333);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(75, 23);
			this.CloseButton.TabIndex = 1;
			this.CloseButton.Text = "Close";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// ConfigGroupBox
			// 
			this.ConfigGroupBox.Controls.Add(this.archiveChkBox);
			this.ConfigGroupBox.Controls.Add(this.txtEndpointId);
			this.ConfigGroupBox.Controls.Add(this.FacilityLabel);
			this.ConfigGroupBox.Controls.Add(this.receiverIntervalUpDown);
			this.ConfigGroupBox.Controls.Add(this.ReceiverIntervalLabel);
			this.ConfigGroupBox.Controls.Add(this.senderIntervalUpDown);
			this.ConfigGroupBox.Controls.Add(this.SenderIntervalLabel);
			this.ConfigGroupBox.Controls.Add(this.txtLogFileName);
			this.ConfigGroupBox.Controls.Add(this.btnVbFolder);
			this.ConfigGroupBox.Controls.Add(this.txtVbMessageRootFolder);
			this.ConfigGroupBox.Controls.Add(this.cboLogLevel);
			this.ConfigGroupBox.Controls.Add(this.directoryIntervalUpDown);
			this.ConfigGroupBox.Controls.Add(this.LogLevelLabel);
			this.ConfigGroupBox.Controls.Add(this.LogFileNameLabel);
			this.ConfigGroupBox.Controls.Add(this.VbMessageFolderLabel);
			this.ConfigGroupBox.Controls.Add(this.DirRefreshLabel);
			this.ConfigGroupBox.Location = new System.Drawing.Point(253, 12);
			this.ConfigGroupBox.Name = "ConfigGroupBox";
			this.ConfigGroupBox.Size = new System.Drawing.Size(319, 305);
			this.ConfigGroupBox.TabIndex = 13;
			this.ConfigGroupBox.TabStop = false;
			this.ConfigGroupBox.Text = "Configuration File Settings:";
			// 
			// archiveChkBox
			// 
			this.archiveChkBox.AutoSize = true;
			this.archiveChkBox.Location = new System.Drawing.Point(23, 154);
			this.archiveChkBox.Name = "archiveChkBox";
			this.archiveChkBox.Size = new System.Drawing.Size(158, 17);
			this.archiveChkBox.TabIndex = 8;
			this.archiveChkBox.Text = "Archive All Sent Messages?";
			this.archiveChkBox.UseVisualStyleBackColor = true;
			this.archiveChkBox.CheckedChanged += new System.EventHandler(this.archiveChkBox_CheckedChanged);
			// 
			// txtEndpointId
			// 
			this.txtEndpointId.Enabled = false;
			this.txtEndpointId.Location = new System.Drawing.Point(129, 31);
			this.txtEndpointId.MaxLength = 50;
			this.txtEndpointId.Name = "txtEndpointId";
			this.txtEndpointId.Size = new System.Drawing.Size(168, 20);
			this.txtEndpointId.TabIndex = 1;
			this.txtEndpointId.TextChanged += new System.EventHandler(this.txtEndpointId_TextChanged);
			// 
			// FacilityLabel
			// 
			this.FacilityLabel.AutoSize = true;
			this.FacilityLabel.Location = new System.Drawing.Point(20, 34);
			this.FacilityLabel.Name = "FacilityLabel";
			this.FacilityLabel.Size = new System.Drawing.Size(103, 13);
			this.FacilityLabel.TabIndex = 0;
			this.FacilityLabel.Text = "Endpoint System ID:";
			// 
			// receiverIntervalUpDown
			// 
			this.receiverIntervalUpDown.Enabled = false;
			this.receiverIntervalUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.receiverIntervalUpDown.Location = new System.Drawing.Point(244, 112);
			this.receiverIntervalUpDown.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
			this.receiverIntervalUpDown.Name = "receiverIntervalUpDown";
			this.receiverIntervalUpDown.Size = new System.Drawing.Size(53, 20);
			this.receiverIntervalUpDown.TabIndex = 7;
			this.receiverIntervalUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
			this.receiverIntervalUpDown.ValueChanged += new System.EventHandler(this.receiverIntervalUpDown_ValueChanged);
			// 
			// ReceiverIntervalLabel
			// 
			this.ReceiverIntervalLabel.AutoSize = true;
			this.ReceiverIntervalLabel.Location = new System.Drawing.Point(18, 114);
			this.ReceiverIntervalLabel.Name = "ReceiverIntervalLabel";
			this.ReceiverIntervalLabel.Size = new System.Drawing.Size(187, 13);
			this.ReceiverIntervalLabel.TabIndex = 6;
			this.ReceiverIntervalLabel.Text = "Message Receiving Interval (minutes):";
			// 
			// senderIntervalUpDown
			// 
			this.senderIntervalUpDown.Enabled = false;
			this.senderIntervalUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.senderIntervalUpDown.Location = new System.Drawing.Point(244, 85);
			this.senderIntervalUpDown.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
			this.senderIntervalUpDown.Name = "senderIntervalUpDown";
			this.senderIntervalUpDown.Size = new System.Drawing.Size(53, 20);
			this.senderIntervalUpDown.TabIndex = 5;
			this.senderIntervalUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.senderIntervalUpDown.ValueChanged += new System.EventHandler(this.senderIntervalUpDown_ValueChanged);
			// 
			// SenderIntervalLabel
			// 
			this.SenderIntervalLabel.AutoSize = true;
			this.SenderIntervalLabel.Location = new System.Drawing.Point(18, 87);
			this.SenderIntervalLabel.Name = "SenderIntervalLabel";
			this.SenderIntervalLabel.Size = new System.Drawing.Size(178, 13);
			this.SenderIntervalLabel.TabIndex = 4;
			this.SenderIntervalLabel.Text = "Message Sending Interval (minutes):";
			// 
			// txtLogFileName
			// 
			this.txtLogFileName.Enabled = false;
			this.txtLogFileName.Location = new System.Drawing.Point(102, 240);
			this.txtLogFileName.MaxLength = 300;
			this.txtLogFileName.Name = "txtLogFileName";
			this.txtLogFileName.Size = new System.Drawing.Size(195, 20);
			this.txtLogFileName.TabIndex = 13;
			this.txtLogFileName.TextChanged += new System.EventHandler(this.txtLogFileName_TextChanged);
			// 
			// btnVbFolder
			// 
			this.btnVbFolder.Enabled = false;
			this.btnVbFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnVbFolder.Location = new System.Drawing.Point(269, 205);
			this.btnVbFolder.Name = "btnVbFolder";
			this.btnVbFolder.Size = new System.Drawing.Size(28, 20);
			this.btnVbFolder.TabIndex = 11;
			this.btnVbFolder.Text = "...";
			this.btnVbFolder.UseVisualStyleBackColor = true;
			this.btnVbFolder.Click += new System.EventHandler(this.btnVbFolder_Click);
			// 
			// txtVbMessageRootFolder
			// 
			this.txtVbMessageRootFolder.Enabled = false;
			this.txtVbMessageRootFolder.Location = new System.Drawing.Point(21, 206);
			this.txtVbMessageRootFolder.MaxLength = 300;
			this.txtVbMessageRootFolder.Name = "txtVbMessageRootFolder";
			this.txtVbMessageRootFolder.Size = new System.Drawing.Size(242, 20);
			this.txtVbMessageRootFolder.TabIndex = 10;
			this.txtVbMessageRootFolder.TextChanged += new System.EventHandler(this.txtVbMessageRootFolder_TextChanged);
			// 
			// cboLogLevel
			// 
			this.cboLogLevel.Enabled = false;
			this.cboLogLevel.FormattingEnabled = true;
			this.cboLogLevel.Items.AddRange(new object[] {
            "Detailed",
            "ExceptionOnly",
            "Normal"});
			this.cboLogLevel.Location = new System.Drawing.Point(102, 266);
			this.cboLogLevel.Name = "cboLogLevel";
			this.cboLogLevel.Size = new System.Drawing.Size(195, 21);
			this.cboLogLevel.TabIndex = 15;
			this.cboLogLevel.SelectedIndexChanged += new System.EventHandler(this.cboLogLevel_SelectedIndexChanged);
			// 
			// directoryIntervalUpDown
			// 
			this.directoryIntervalUpDown.Enabled = false;
			this.directoryIntervalUpDown.Location = new System.Drawing.Point(244, 59);
			this.directoryIntervalUpDown.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.directoryIntervalUpDown.Name = "directoryIntervalUpDown";
			this.directoryIntervalUpDown.Size = new System.Drawing.Size(53, 20);
			this.directoryIntervalUpDown.TabIndex = 3;
			this.directoryIntervalUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.directoryIntervalUpDown.ValueChanged += new System.EventHandler(this.directoryIntervalUpDown_ValueChanged);
			// 
			// LogLevelLabel
			// 
			this.LogLevelLabel.AutoSize = true;
			this.LogLevelLabel.Location = new System.Drawing.Point(18, 269);
			this.LogLevelLabel.Name = "LogLevelLabel";
			this.LogLevelLabel.Size = new System.Drawing.Size(77, 13);
			this.LogLevelLabel.TabIndex = 14;
			this.LogLevelLabel.Text = "Logging Level:";
			// 
			// LogFileNameLabel
			// 
			this.LogFileNameLabel.AutoSize = true;
			this.LogFileNameLabel.Location = new System.Drawing.Point(18, 243);
			this.LogFileNameLabel.Name = "LogFileNameLabel";
			this.LogFileNameLabel.Size = new System.Drawing.Size(78, 13);
			this.LogFileNameLabel.TabIndex = 12;
			this.LogFileNameLabel.Text = "Log File Name:";
			// 
			// VbMessageFolderLabel
			// 
			this.VbMessageFolderLabel.AutoSize = true;
			this.VbMessageFolderLabel.Location = new System.Drawing.Point(18, 188);
			this.VbMessageFolderLabel.Name = "VbMessageFolderLabel";
			this.VbMessageFolderLabel.Size = new System.Drawing.Size(184, 13);
			this.VbMessageFolderLabel.TabIndex = 9;
			this.VbMessageFolderLabel.Text = "EvsaBex Messages - Root Folder";
			// 
			// DirRefreshLabel
			// 
			this.DirRefreshLabel.AutoSize = true;
			this.DirRefreshLabel.Location = new System.Drawing.Point(18, 61);
			this.DirRefreshLabel.Name = "DirRefreshLabel";
			this.DirRefreshLabel.Size = new System.Drawing.Size(175, 13);
			this.DirRefreshLabel.TabIndex = 2;
			this.DirRefreshLabel.Text = "Directory Refresh Interval (minutes):";
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StatusLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(87)))), ((int)(((byte)(144)))));
			this.StatusLabel.Location = new System.Drawing.Point(12, 45);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(47, 13);
			this.StatusLabel.TabIndex = 1;
			this.StatusLabel.Text = "Status:";
			// 
			// StartButton
			// 
			this.StartButton.Enabled = false;
			this.StartButton.Location = new System.Drawing.Point(15, 195);
			this.StartButton.Name = "StartButton";
			this.StartButton.Size = new System.Drawing.Size(106, 23);
			this.StartButton.TabIndex = 7;
			this.StartButton.Text = "Start Service";
			this.StartButton.UseVisualStyleBackColor = true;
			this.StartButton.Click += new System.EventHandler(this.StartButton_Click);
			// 
			// StopButton
			// 
			this.StopButton.Enabled = false;
			this.StopButton.Location = new System.Drawing.Point(15, 231);
			this.StopButton.Name = "StopButton";
			this.StopButton.Size = new System.Drawing.Size(106, 23);
			this.StopButton.TabIndex = 9;
			this.StopButton.Text = "Stop Service";
			this.StopButton.UseVisualStyleBackColor = true;
			this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
			// 
			// InstallButton
			// 
			this.InstallButton.Enabled = false;
			this.InstallButton.Location = new System.Drawing.Point(12, 110);
			this.InstallButton.Name = "InstallButton";
			this.InstallButton.Size = new System.Drawing.Size(106, 23);
			this.InstallButton.TabIndex = 3;
			this.InstallButton.Text = "Install Service";
			this.InstallButton.UseVisualStyleBackColor = true;
			this.InstallButton.Click += new System.EventHandler(this.InstallButton_Click);
			// 
			// UninstallButton
			// 
			this.UninstallButton.Enabled = false;
			this.UninstallButton.Location = new System.Drawing.Point(12, 145);
			this.UninstallButton.Name = "UninstallButton";
			this.UninstallButton.Size = new System.Drawing.Size(106, 23);
			this.UninstallButton.TabIndex = 5;
			this.UninstallButton.Text = "Uninstall Service";
			this.UninstallButton.UseVisualStyleBackColor = true;
			this.UninstallButton.Click += new System.EventHandler(this.UninstallButton_Click);
			// 
			// UpdateButton
			// 
			this.UpdateButton.Enabled = false;
			this.UpdateButton.Location = new System.Drawing.Point(141, 144);
			this.UpdateButton.Name = "UpdateButton";
			this.UpdateButton.Size = new System.Drawing.Size(106, 23);
			this.UpdateButton.TabIndex = 6;
			this.UpdateButton.Text = "Install Update";
			this.UpdateButton.UseVisualStyleBackColor = true;
			this.UpdateButton.Click += new System.EventHandler(this.UpdateButton_Click);
			// 
			// ConfigUpdateButton
			// 
			this.ConfigUpdateButton.Enabled = false;
			this.ConfigUpdateButton.Location = new System.Drawing.Point(253, 333);
			this.ConfigUpdateButton.Name = "ConfigUpdateButton";
			this.ConfigUpdateButton.Size = new System.Drawing.Size(145, 23);
			this.ConfigUpdateButton.TabIndex = 14;
			this.ConfigUpdateButton.Text = "Update Configuration File";
			this.ConfigUpdateButton.UseVisualStyleBackColor = true;
			this.ConfigUpdateButton.Click += new System.EventHandler(this.ConfigUpdateButton_Click);
			// 
			// NameLabel
			// 
			this.NameLabel.AutoSize = true;
			this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.NameLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(87)))), ((int)(((byte)(144)))));
			this.NameLabel.Location = new System.Drawing.Point(12, 12);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(88, 13);
			this.NameLabel.TabIndex = 0;
			this.NameLabel.Text = "Display Name:";
			// 
			// ShowLogButton
			// 
			this.ShowLogButton.Enabled = false;
			this.ShowLogButton.Location = new System.Drawing.Point(141, 195);
			this.ShowLogButton.Name = "ShowLogButton";
			this.ShowLogButton.Size = new System.Drawing.Size(106, 23);
			this.ShowLogButton.TabIndex = 8;
			this.ShowLogButton.Text = "Show Log";
			this.ShowLogButton.UseVisualStyleBackColor = true;
			this.ShowLogButton.Click += new System.EventHandler(this.ShowLogButton_Click);
			// 
			// ClearLogButton
			// 
			this.ClearLogButton.Enabled = false;
			this.ClearLogButton.Location = new System.Drawing.Point(141, 231);
			this.ClearLogButton.Name = "ClearLogButton";
			this.ClearLogButton.Size = new System.Drawing.Size(106, 23);
			this.ClearLogButton.TabIndex = 10;
			this.ClearLogButton.Text = "Clear Log";
			this.ClearLogButton.UseVisualStyleBackColor = true;
			this.ClearLogButton.Click += new System.EventHandler(this.ClearLogButton_Click);
			// 
			// UpdateTimer
			// 
			this.UpdateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
			// 
			// KeyFileLabel
			// 
			this.KeyFileLabel.AutoSize = true;
			this.KeyFileLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.KeyFileLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(87)))), ((int)(((byte)(144)))));
			this.KeyFileLabel.Location = new System.Drawing.Point(12, 78);
			this.KeyFileLabel.Name = "KeyFileLabel";
			this.KeyFileLabel.Size = new System.Drawing.Size(56, 13);
			this.KeyFileLabel.TabIndex = 2;
			this.KeyFileLabel.Text = "Key File:";
			// 
			// LoadKeyFileButton
			// 
			this.LoadKeyFileButton.Enabled = false;
			this.LoadKeyFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LoadKeyFileButton.Location = new System.Drawing.Point(141, 110);
			this.LoadKeyFileButton.Name = "LoadKeyFileButton";
			this.LoadKeyFileButton.Size = new System.Drawing.Size(106, 20);
			this.LoadKeyFileButton.TabIndex = 4;
			this.LoadKeyFileButton.Text = "Load Key File";
			this.LoadKeyFileButton.UseVisualStyleBackColor = true;
			this.LoadKeyFileButton.Click += new System.EventHandler(this.LoadKeyFileButton_Click);
			// 
			// openKeyFileDialog
			// 
			this.openKeyFileDialog.FileName = "HIM.snk";
			// 
			// SendAllButton
			// 
			this.SendAllButton.Enabled = false;
			this.SendAllButton.Location = new System.Drawing.Point(414, 332);
			this.SendAllButton.Name = "SendAllButton";
			this.SendAllButton.Size = new System.Drawing.Size(67, 23);
			this.SendAllButton.TabIndex = 0;
			this.SendAllButton.Text = "Send ALL";
			this.SendAllButton.UseVisualStyleBackColor = true;
			this.SendAllButton.Click += new System.EventHandler(this.SendAllButton_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::EvsaBex.ServiceController.Properties.Resources.EvsaBex_logo_Text;
			this.pictureBox1.InitialImage = global::EvsaBex.ServiceController.Properties.Resources.EvsaBex_logo_Text;
			this.pictureBox1.Location = new System.Drawing.Point(12, 260);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(235, 96);
			this.pictureBox1.TabIndex = 13;
			this.pictureBox1.TabStop = false;
			// 
			// EvsaBexServiceController
			// 
			this.ClientSize = new System.Drawing.Size(584, 367);
			this.Controls.Add(this.SendAllButton);
			this.Controls.Add(this.LoadKeyFileButton);
			this.Controls.Add(this.KeyFileLabel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.ClearLogButton);
			this.Controls.Add(this.ShowLogButton);
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.ConfigUpdateButton);
			this.Controls.Add(this.UpdateButton);
			this.Controls.Add(this.UninstallButton);
			this.Controls.Add(this.InstallButton);
			this.Controls.Add(this.StopButton);
			this.Controls.Add(this.StartButton);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.ConfigGroupBox);
			this.Controls.Add(this.CloseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "EvsaBexServiceController";
			this.Text = "EvsaBex: Service Controller";
			this.Load += new System.EventHandler(this.ServiceControllerForm_Load);
			this.ConfigGroupBox.ResumeLayout(false);
			this.ConfigGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.receiverIntervalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.senderIntervalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.directoryIntervalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion System Initialization...
	}
}
