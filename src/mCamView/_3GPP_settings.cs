/*
 * Edits the 3GPP video settings for one camera and hands the result to the mCamView instance given
 * to the constructor. The handlers read camID_str, video_system and mic_visible, so these public
 * fields must be set before the dialog is shown. The Enable/Disable radio buttons and the
 * auto-select combo turn the dependent controls on and off. Update asks for admin credentials
 * through CAuthentication. If they are accepted, it sends every selection as a byte index to
 * Set3GPPSettings. The Closing handler clears camID_str on every close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Sockets;

namespace mCamView
{
	/// <summary>
	/// Summary description for _3GPP_settings.
	/// </summary>
	public class _3GPP_settings : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		public System.Windows.Forms.ContextMenu contextMenu1;
		public System.Windows.Forms.Label _3gpp_enabled_label;
		public System.Windows.Forms.RadioButton _3gpp_enable_btn;
		/// <summary>
		/// Only this button has a CheckedChanged handler. The two radio buttons uncheck each other,
		/// so it fires on every switch between Enable and Disable.
		/// </summary>
		public System.Windows.Forms.RadioButton _3gpp_disable_btn;
		public System.Windows.Forms.Label _3gpp_bandwidth_label;
		public System.Windows.Forms.ComboBox _3gpp_bandwidth_comboBox;
		public System.Windows.Forms.Label _3gpp_auto_select_label;
		public System.Windows.Forms.ComboBox _3gpp_auto_select_comboBox;
		public System.Windows.Forms.ComboBox _3gpp_resolution_comboBox;
		public System.Windows.Forms.Label _3gpp_resolution_label;
		public System.Windows.Forms.Label _3gpp_frame_rate_label;
		public System.Windows.Forms.ComboBox _3gpp_frame_rate_comboBox;
		public System.Windows.Forms.ComboBox _3gpp_mic_comboBox;
		public System.Windows.Forms.Label _3gpp_mic_label;
		public System.Windows.Forms.Button _3gpp_update_btn;
		public System.Windows.Forms.Button _3gpp_cancel_btn;
		/// <summary>
		/// Receives the final settings in the Update handler, so it must be non-null by the time
		/// Update is clicked.
		/// </summary>
		public mCamView mCamView_ptr;
		/// <summary>
		/// Identifies the target camera for Set3GPPSettings and is reset to null whenever the
		/// dialog finishes.
		/// </summary>
		public string	camID_str = "";
        public bool   vs316_model = false;
        /// <summary>
        /// Passed unchanged as a byte in the settings call; no control on this form edits it.
        /// </summary>
        public int    video_system;
		/// <summary>
		/// When false, switching 3GPP back on leaves the microphone combo and label disabled.
		/// </summary>
		public bool   mic_visible = true;

		/// <summary>
		/// _3GPP_settings constructor.
		/// 
		///<param name="ptr">Reference of Winform</param>
		/// </summary>
		public _3GPP_settings(mCamView ptr)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			mCamView_ptr = ptr;
		}


		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows Form Designer generated code


		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this._3gpp_enabled_label = new System.Windows.Forms.Label();
            this._3gpp_enable_btn = new System.Windows.Forms.RadioButton();
            this._3gpp_disable_btn = new System.Windows.Forms.RadioButton();
            this._3gpp_bandwidth_label = new System.Windows.Forms.Label();
            this._3gpp_bandwidth_comboBox = new System.Windows.Forms.ComboBox();
            this._3gpp_auto_select_label = new System.Windows.Forms.Label();
            this._3gpp_auto_select_comboBox = new System.Windows.Forms.ComboBox();
            this._3gpp_resolution_comboBox = new System.Windows.Forms.ComboBox();
            this._3gpp_resolution_label = new System.Windows.Forms.Label();
            this._3gpp_frame_rate_label = new System.Windows.Forms.Label();
            this._3gpp_frame_rate_comboBox = new System.Windows.Forms.ComboBox();
            this._3gpp_mic_comboBox = new System.Windows.Forms.ComboBox();
            this._3gpp_mic_label = new System.Windows.Forms.Label();
            this._3gpp_update_btn = new System.Windows.Forms.Button();
            this._3gpp_cancel_btn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _3gpp_enabled_label
            // 
            this._3gpp_enabled_label.Location = new System.Drawing.Point(18, 6);
            this._3gpp_enabled_label.Name = "_3gpp_enabled_label";
            this._3gpp_enabled_label.Size = new System.Drawing.Size(39, 22);
            this._3gpp_enabled_label.Text = "3GPP";
            // 
            // _3gpp_enable_btn
            // 
            this._3gpp_enable_btn.Checked = true;
            this._3gpp_enable_btn.Location = new System.Drawing.Point(73, 4);
            this._3gpp_enable_btn.Name = "_3gpp_enable_btn";
            this._3gpp_enable_btn.Size = new System.Drawing.Size(66, 22);
            this._3gpp_enable_btn.TabIndex = 1;
            this._3gpp_enable_btn.Text = "Enable";
            // 
            // _3gpp_disable_btn
            // 
            this._3gpp_disable_btn.Location = new System.Drawing.Point(154, 4);
            this._3gpp_disable_btn.Name = "_3gpp_disable_btn";
            this._3gpp_disable_btn.Size = new System.Drawing.Size(66, 22);
            this._3gpp_disable_btn.TabIndex = 2;
            this._3gpp_disable_btn.TabStop = false;
            this._3gpp_disable_btn.Text = "Disable";
            this._3gpp_disable_btn.CheckedChanged += new System.EventHandler(this._3gpp_disenb_btn_CheckedChanged);
            // 
            // _3gpp_bandwidth_label
            // 
            this._3gpp_bandwidth_label.Location = new System.Drawing.Point(24, 34);
            this._3gpp_bandwidth_label.Name = "_3gpp_bandwidth_label";
            this._3gpp_bandwidth_label.Size = new System.Drawing.Size(72, 20);
            this._3gpp_bandwidth_label.Text = "Bandwidth";
            // 
            // _3gpp_bandwidth_comboBox
            // 
            this._3gpp_bandwidth_comboBox.Items.Add("32 Kb");
            this._3gpp_bandwidth_comboBox.Items.Add("64 Kb");
            this._3gpp_bandwidth_comboBox.Items.Add("128 Kb");
            this._3gpp_bandwidth_comboBox.Items.Add("192 Kb");
            this._3gpp_bandwidth_comboBox.Items.Add("256 Kb");
            this._3gpp_bandwidth_comboBox.Location = new System.Drawing.Point(107, 31);
            this._3gpp_bandwidth_comboBox.Name = "_3gpp_bandwidth_comboBox";
            this._3gpp_bandwidth_comboBox.Size = new System.Drawing.Size(62, 22);
            this._3gpp_bandwidth_comboBox.TabIndex = 5;
            // 
            // _3gpp_auto_select_label
            // 
            this._3gpp_auto_select_label.Location = new System.Drawing.Point(24, 64);
            this._3gpp_auto_select_label.Name = "_3gpp_auto_select_label";
            this._3gpp_auto_select_label.Size = new System.Drawing.Size(72, 22);
            this._3gpp_auto_select_label.Text = "Auto select";
            // 
            // _3gpp_auto_select_comboBox
            // 
            this._3gpp_auto_select_comboBox.Items.Add("Disable");
            this._3gpp_auto_select_comboBox.Items.Add("Enable");
            this._3gpp_auto_select_comboBox.Location = new System.Drawing.Point(107, 62);
            this._3gpp_auto_select_comboBox.Name = "_3gpp_auto_select_comboBox";
            this._3gpp_auto_select_comboBox.Size = new System.Drawing.Size(62, 22);
            this._3gpp_auto_select_comboBox.TabIndex = 8;
            this._3gpp_auto_select_comboBox.SelectedIndexChanged += new System.EventHandler(this._3gpp_auto_select_comboBox_SelectedIndexChanged);
            // 
            // _3gpp_resolution_comboBox
            // 
            this._3gpp_resolution_comboBox.Items.Add("160 x 120");
            this._3gpp_resolution_comboBox.Items.Add("320 x 240");
            this._3gpp_resolution_comboBox.Location = new System.Drawing.Point(107, 93);
            this._3gpp_resolution_comboBox.Name = "_3gpp_resolution_comboBox";
            this._3gpp_resolution_comboBox.Size = new System.Drawing.Size(89, 22);
            this._3gpp_resolution_comboBox.TabIndex = 10;
            // 
            // _3gpp_resolution_label
            // 
            this._3gpp_resolution_label.Location = new System.Drawing.Point(24, 96);
            this._3gpp_resolution_label.Name = "_3gpp_resolution_label";
            this._3gpp_resolution_label.Size = new System.Drawing.Size(72, 22);
            this._3gpp_resolution_label.Text = "Resolution";
            // 
            // _3gpp_frame_rate_label
            // 
            this._3gpp_frame_rate_label.Location = new System.Drawing.Point(24, 127);
            this._3gpp_frame_rate_label.Name = "_3gpp_frame_rate_label";
            this._3gpp_frame_rate_label.Size = new System.Drawing.Size(72, 22);
            this._3gpp_frame_rate_label.Text = "Frame Rate";
            // 
            // _3gpp_frame_rate_comboBox
            // 
            this._3gpp_frame_rate_comboBox.Items.Add("1");
            this._3gpp_frame_rate_comboBox.Items.Add("2");
            this._3gpp_frame_rate_comboBox.Items.Add("3");
            this._3gpp_frame_rate_comboBox.Items.Add("4");
            this._3gpp_frame_rate_comboBox.Items.Add("5");
            this._3gpp_frame_rate_comboBox.Items.Add("10");
            this._3gpp_frame_rate_comboBox.Items.Add("15");
            this._3gpp_frame_rate_comboBox.Items.Add("20");
            this._3gpp_frame_rate_comboBox.Items.Add("25");
            this._3gpp_frame_rate_comboBox.Items.Add("30");
            this._3gpp_frame_rate_comboBox.Location = new System.Drawing.Point(107, 124);
            this._3gpp_frame_rate_comboBox.Name = "_3gpp_frame_rate_comboBox";
            this._3gpp_frame_rate_comboBox.Size = new System.Drawing.Size(62, 22);
            this._3gpp_frame_rate_comboBox.TabIndex = 14;
            // 
            // _3gpp_audio_comboBox
            // 
            this._3gpp_mic_comboBox.Items.Add("Disable");
            this._3gpp_mic_comboBox.Items.Add("Enable");
            this._3gpp_mic_comboBox.Location = new System.Drawing.Point(107, 155);
            this._3gpp_mic_comboBox.Name = "_3gpp_audio_comboBox";
            this._3gpp_mic_comboBox.Size = new System.Drawing.Size(62, 22);
            this._3gpp_mic_comboBox.TabIndex = 16;
            // 
            // _3gpp_audio_label
            // 
            this._3gpp_mic_label.Location = new System.Drawing.Point(24, 159);
            this._3gpp_mic_label.Name = "_3gpp_audio_label";
            this._3gpp_mic_label.Size = new System.Drawing.Size(72, 22);
            this._3gpp_mic_label.Text = "Microphone";
            // 
            // _3gpp_update_btn
            // 
            this._3gpp_update_btn.Location = new System.Drawing.Point(32, 200);
            this._3gpp_update_btn.Name = "_3gpp_update_btn";
            this._3gpp_update_btn.Size = new System.Drawing.Size(72, 20);
            this._3gpp_update_btn.TabIndex = 21;
            this._3gpp_update_btn.Text = "Update";
            this._3gpp_update_btn.Click += new System.EventHandler(this._3GPP_update_btn_Click);
            // 
            // _3gpp_cancel_btn
            // 
            this._3gpp_cancel_btn.Location = new System.Drawing.Point(132, 200);
            this._3gpp_cancel_btn.Name = "_3gpp_cancel_btn";
            this._3gpp_cancel_btn.Size = new System.Drawing.Size(72, 20);
            this._3gpp_cancel_btn.TabIndex = 22;
            this._3gpp_cancel_btn.Text = "Cancel";
            this._3gpp_cancel_btn.Click += new System.EventHandler(this._3gpp_cancel_btn_Click);
            // 
            // _3GPP_settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this._3gpp_cancel_btn);
            this.Controls.Add(this._3gpp_update_btn);
            this.Controls.Add(this._3gpp_mic_comboBox);
            this.Controls.Add(this._3gpp_mic_label);
            this.Controls.Add(this._3gpp_frame_rate_comboBox);
            this.Controls.Add(this._3gpp_frame_rate_label);
            this.Controls.Add(this._3gpp_resolution_comboBox);
            this.Controls.Add(this._3gpp_resolution_label);
            this.Controls.Add(this._3gpp_auto_select_comboBox);
            this.Controls.Add(this._3gpp_auto_select_label);
            this.Controls.Add(this._3gpp_bandwidth_comboBox);
            this.Controls.Add(this._3gpp_bandwidth_label);
            this.Controls.Add(this._3gpp_disable_btn);
            this.Controls.Add(this._3gpp_enable_btn);
            this.Controls.Add(this._3gpp_enabled_label);
            this.Menu = this.mainMenu1;
            this.Name = "_3GPP_settings";
            this.Text = "Video Settings";
            this.Closing += new System.ComponentModel.CancelEventHandler(this._3GPP_settings_Closing);
            this.ResumeLayout(false);
		}
		#endregion

		private void _3gpp_auto_select_comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 1 is the "Enable" item. With it selected, or with 3GPP disabled, resolution
			// and frame rate are locked. For example, index 0 with Enable checked unlocks both.
			if((1 == _3gpp_auto_select_comboBox.SelectedIndex) ||
				 (_3gpp_disable_btn.Checked))
			{
				_3gpp_frame_rate_label.Enabled = false;
				_3gpp_frame_rate_comboBox.Enabled = false;
				_3gpp_resolution_label.Enabled = false;
				_3gpp_resolution_comboBox.Enabled = false;
			}
			else
			{
				_3gpp_frame_rate_label.Enabled = true;
				_3gpp_frame_rate_comboBox.Enabled = true;
				_3gpp_resolution_label.Enabled = true;
				_3gpp_resolution_comboBox.Enabled = true;
			}
		}

		private void _3GPP_update_btn_Click(object sender, System.EventArgs e)
		{
			CAuthentication authDlg = new CAuthentication();
			DialogResult result = authDlg.ShowDialog();
			if(DialogResult.OK == result)
			{
				// The byte is the inverse of the radio buttons: a checked Enable sends 0 and
				// Disable sends 1.
				byte enable;
				if(_3gpp_enable_btn.Checked)
					enable = 0;
				else
					enable = 1;

				// Each combo's SelectedIndex is cast to byte, so an unselected combo's -1 becomes
				// 255. The indices follow the item lists in InitializeComponent; for example,
				// bandwidth index 2 is the "128 Kb" item.
				mCamView_ptr.Set3GPPSettings(this.camID_str, authDlg.Admin_user, authDlg.Admin_passwd,
					enable, (byte)_3gpp_bandwidth_comboBox.SelectedIndex, (byte)_3gpp_auto_select_comboBox.SelectedIndex,
					(byte)_3gpp_resolution_comboBox.SelectedIndex, (byte)video_system, (byte)_3gpp_frame_rate_comboBox.SelectedIndex,
					(byte)_3gpp_mic_comboBox.SelectedIndex);
				// The id is cleared before DialogResult closes the modal form, matching the other
				// exit paths.
				this.camID_str = null;
				this.DialogResult = DialogResult.OK;
			}
			// This runs whether or not the credentials were accepted. A cancelled authentication
			// leaves this dialog open.
			authDlg.Dispose();
			authDlg = null;
		}

		private void _3gpp_disenb_btn_CheckedChanged(object sender, System.EventArgs e)
		{
			// Testing the bandwidth combo's Enabled state makes each branch run only on a real
			// change: controls are disabled only while they are on, and re-enabled only while they
			// are off.
			if((_3gpp_disable_btn.Checked) && 
				 _3gpp_bandwidth_comboBox.Enabled)
			{
				_3gpp_mic_comboBox.Enabled = false;
				_3gpp_mic_label.Enabled = false;
				_3gpp_auto_select_comboBox.Enabled = false;
				_3gpp_auto_select_label.Enabled = false;
				_3gpp_bandwidth_comboBox.Enabled = false;
				_3gpp_bandwidth_label.Enabled = false;
				_3gpp_frame_rate_comboBox.Enabled = false;
				_3gpp_frame_rate_label.Enabled = false;
				_3gpp_resolution_comboBox.Enabled = false;
				_3gpp_resolution_label.Enabled = false;
			}
			else if(!_3gpp_disable_btn.Checked && 
				!_3gpp_bandwidth_comboBox.Enabled)
			{
				if(mic_visible)
				{
					_3gpp_mic_comboBox.Enabled = true;
					_3gpp_mic_label.Enabled = true;
				}
				_3gpp_auto_select_comboBox.Enabled = true;
				_3gpp_auto_select_label.Enabled = true;
				_3gpp_bandwidth_comboBox.Enabled = true;
				_3gpp_bandwidth_label.Enabled = true;
				// Reapplies the auto-select rule from the SelectedIndexChanged handler, so turning
				// 3GPP on does not unlock resolution and frame rate while index 1 is selected.
				if(1 == _3gpp_auto_select_comboBox.SelectedIndex)
				{
					_3gpp_frame_rate_comboBox.Enabled = false;
					_3gpp_frame_rate_label.Enabled = false;
					_3gpp_resolution_comboBox.Enabled = false;
					_3gpp_resolution_label.Enabled = false;
				}
				else
				{
					_3gpp_frame_rate_comboBox.Enabled = true;
					_3gpp_frame_rate_label.Enabled = true;
					_3gpp_resolution_comboBox.Enabled = true;
					_3gpp_resolution_label.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Setting DialogResult closes the form, which also raises the Closing handler and clears
		/// camID_str a second time.
		/// </summary>
		private void _3gpp_cancel_btn_Click(object sender, System.EventArgs e)
		{
			this.camID_str = null;
			this.DialogResult = DialogResult.Cancel;
		}

		// Closing event
		private void _3GPP_settings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Covers closes that bypass both buttons, such as the form's own close box.
			this.camID_str = null;
		}
	}
}
