using System;
using System.Windows.Forms;
using VAkos;

namespace mCamView
{
	/// <summary>
	/// Dialog for a camera's name, CamID and password. Without an entry it adds a new Item to
	/// the mCamView section and the list; with one it edits that entry and its list item. It
	/// writes nothing to disk: the callers save.
	/// </summary>
	public class CamIDInfo : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label camname_label;
		private System.Windows.Forms.TextBox camname_textBox;
		private System.Windows.Forms.Label camid_label;
		private System.Windows.Forms.TextBox camid_textBox;
		private System.Windows.Forms.Label password_label;
		private System.Windows.Forms.TextBox password_textBox;
		private System.Windows.Forms.Button btn_ok;
		private System.Windows.Forms.Button btn_cancel;
		private ListView				camListView;
		private Xmlconfig				xmlconfig;
		private ConfigSetting			camEntry;
		private bool					done = false;

		public CamIDInfo(ListView listView, Xmlconfig config) : this(listView, config, null)
		{
		}

		public CamIDInfo(ListView listView, Xmlconfig config, ConfigSetting entry)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			camListView = listView;
			xmlconfig = config;
			camEntry = entry;
			if(camEntry != null)
			{
				camname_textBox.Text = camEntry["CamName"].Value;
				camid_textBox.Text = camEntry["CamID"].Value;
				password_textBox.Text = camEntry["Password"].Value;
			}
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.camname_label = new System.Windows.Forms.Label();
			this.camname_textBox = new System.Windows.Forms.TextBox();
			this.camid_label = new System.Windows.Forms.Label();
			this.camid_textBox = new System.Windows.Forms.TextBox();
			this.password_label = new System.Windows.Forms.Label();
			this.password_textBox = new System.Windows.Forms.TextBox();
			this.btn_ok = new System.Windows.Forms.Button();
			this.btn_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// camname_label
			// 
			this.camname_label.Location = new System.Drawing.Point(24, 16);
			this.camname_label.Name = "camname_label";
			this.camname_label.Size = new System.Drawing.Size(61, 20);
			this.camname_label.Text = "Name";
			// 
			// camname_textBox
			// 
			this.camname_textBox.Location = new System.Drawing.Point(107, 13);
			this.camname_textBox.MaxLength = 20;
			this.camname_textBox.Name = "camname_textBox";
			this.camname_textBox.Size = new System.Drawing.Size(100, 21);
			this.camname_textBox.TabIndex = 27;
			// 
			// camid_label
			// 
			this.camid_label.Location = new System.Drawing.Point(24, 57);
			this.camid_label.Name = "camid_label";
			this.camid_label.Size = new System.Drawing.Size(61, 20);
			this.camid_label.Text = "CamID";
			// 
			// camid_textBox
			// 
			this.camid_textBox.Location = new System.Drawing.Point(107, 54);
			this.camid_textBox.MaxLength = 20;
			this.camid_textBox.Name = "camid_textBox";
			this.camid_textBox.Size = new System.Drawing.Size(100, 21);
			this.camid_textBox.TabIndex = 28;
			// 
			// password_label
			// 
			this.password_label.Location = new System.Drawing.Point(24, 98);
			this.password_label.Name = "password_label";
			this.password_label.Size = new System.Drawing.Size(61, 20);
			this.password_label.Text = "Password";
			// 
			// password_textBox
			// 
			this.password_textBox.Location = new System.Drawing.Point(107, 95);
			this.password_textBox.MaxLength = 20;
			this.password_textBox.Name = "password_textBox";
			this.password_textBox.PasswordChar = '*';
			this.password_textBox.Size = new System.Drawing.Size(100, 21);
			this.password_textBox.TabIndex = 29;
			// 
			// btn_ok
			// 
			this.btn_ok.Location = new System.Drawing.Point(34, 144);
			this.btn_ok.Name = "btn_ok";
			this.btn_ok.Size = new System.Drawing.Size(72, 20);
			this.btn_ok.TabIndex = 30;
			this.btn_ok.Text = "OK";
			this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
			// 
			// btn_cancel
			// 
			this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_cancel.Location = new System.Drawing.Point(135, 144);
			this.btn_cancel.Name = "btn_cancel";
			this.btn_cancel.Size = new System.Drawing.Size(72, 20);
			this.btn_cancel.TabIndex = 31;
			this.btn_cancel.Text = "Cancel";
			// 
			// CamIDInfo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btn_cancel);
			this.Controls.Add(this.btn_ok);
			this.Controls.Add(this.password_label);
			this.Controls.Add(this.password_textBox);
			this.Controls.Add(this.camid_label);
			this.Controls.Add(this.camid_textBox);
			this.Controls.Add(this.camname_label);
			this.Controls.Add(this.camname_textBox);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "CamIDInfo";
			this.Text = "CamID";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CamIDInfo_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Any close other than a successful OK reports Cancel and changes nothing.
		/// </summary>
		private void CamIDInfo_Closing(object sender, 
			System.ComponentModel.CancelEventArgs e)
		{
			if(done == false)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// The name must be non-empty and the CamID 9 characters long, since every request sends
		/// it as 9 + 1 bytes. On failure the dialog stays open.
		/// </summary>
		private void btn_ok_Click(object sender, System.EventArgs e)
		{
			if(camname_textBox.Text.Length == 0)
			{
				MessageBox.Show("Name is required!");
				return;
			}
			if(camid_textBox.Text.Length != 9)
			{
				MessageBox.Show("CamID is not 9 digit-long!");
				return;
			}
			ListViewItem item = null;
			if(camEntry == null)
			{
				camEntry = xmlconfig.Settings["mCamView"].AddChild("Item");
				item = new ListViewItem();
				item.Tag = camEntry;
				camListView.Items.Add(item);
				item.ImageIndex = 0;
			}
			else
			{
				foreach(ListViewItem listItem in camListView.Items)
				{
					if(listItem.Tag == camEntry)
					{
						item = listItem;
					}
				}
			}
			camEntry["CamName"].Value = camname_textBox.Text;
			camEntry["CamID"].Value = camid_textBox.Text;
			camEntry["Password"].Value = password_textBox.Text;
			if(item != null)
			{
				item.Text = camname_textBox.Text;
			}
			// done must be true before the Closing handler runs, or OK would become Cancel.
			done = true;
			DialogResult = DialogResult.OK;
		}
	}
}
