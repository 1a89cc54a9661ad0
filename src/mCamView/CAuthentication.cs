/*
 * Defines two plain holders for keyboard hook data and a modal dialog that collects an admin
 * username and password. The caller shows the dialog, checks for DialogResult.OK, and then reads
 * Admin_user and Admin_passwd. OK is returned only when the username is non-empty. Any other close
 * reports Cancel, because the done flag is still false.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace mCamView
{
	/// <summary>
	/// Define event argument for low-level keyboard hook.
	/// </summary>
	public class HookEventArgs:EventArgs
	{
		public Int32	Code;
		public IntPtr	wParam;
		public IntPtr	lParam;
		public HookEventArgs()
		{
		}
	}



	/// <summary>
	/// Provides information of keyboard events.
	/// </summary>
	public class KeyBoardInfo
	{
		public int vkCode;
		public int scanCode;
		public int flags;
		public int time;
		public KeyBoardInfo()
		{
		}
	}
	/// <summary>
	/// Summary description for CAuthentication.
	/// </summary>
	public class CAuthentication : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label password_label;
		private System.Windows.Forms.TextBox password_textBox;
		private System.Windows.Forms.Label username_label;
		private System.Windows.Forms.TextBox username_textBox;
		private System.Windows.Forms.Button btn_ok;
		private System.Windows.Forms.Button btn_cancel;
		private string		            admin_user = "";
		private string		            admin_passwd   = "";
		/// <summary>
		/// Becomes true only after an accepted OK click. The Closing handler uses it to tell an
		/// accepted close from any other close.
		/// </summary>
		private bool					done = false;

		public CAuthentication()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		public string Admin_user
		{
			get
			{
				return admin_user;
			} 
			set
			{
				admin_user = value;
			}
		}

		public string Admin_passwd
		{
			get
			{
				return admin_passwd;
			} 
			set
			{
				admin_passwd = value;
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
			this.password_label = new System.Windows.Forms.Label();
			this.password_textBox = new System.Windows.Forms.TextBox();
			this.username_label = new System.Windows.Forms.Label();
			this.username_textBox = new System.Windows.Forms.TextBox();
			this.btn_ok = new System.Windows.Forms.Button();
			this.btn_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// password_label
			// 
			this.password_label.Location = new System.Drawing.Point(24, 57);
			this.password_label.Name = "password_label";
			this.password_label.Size = new System.Drawing.Size(61, 20);
			this.password_label.Text = "Password";
			// 
			// password_textBox
			// 
			this.password_textBox.Location = new System.Drawing.Point(107, 54);
			this.password_textBox.MaxLength = 20;
			this.password_textBox.Name = "password_textBox";
			this.password_textBox.PasswordChar = '*';
			this.password_textBox.Size = new System.Drawing.Size(100, 21);
			this.password_textBox.TabIndex = 28;
			// 
			// username_label
			// 
			this.username_label.Location = new System.Drawing.Point(24, 16);
			this.username_label.Name = "username_label";
			this.username_label.Size = new System.Drawing.Size(61, 20);
			this.username_label.Text = "Username";
			// 
			// username_textBox
			// 
			this.username_textBox.Location = new System.Drawing.Point(107, 13);
			this.username_textBox.MaxLength = 20;
			this.username_textBox.Name = "username_textBox";
			this.username_textBox.Size = new System.Drawing.Size(100, 21);
			this.username_textBox.TabIndex = 27;
			// 
			// btn_ok
			// 
			this.btn_ok.Location = new System.Drawing.Point(34, 103);
			this.btn_ok.Name = "btn_ok";
			this.btn_ok.Size = new System.Drawing.Size(72, 20);
			this.btn_ok.TabIndex = 30;
			this.btn_ok.Text = "OK";
			this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
			// 
			// btn_cancel
			// 
			this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_cancel.Location = new System.Drawing.Point(135, 103);
			this.btn_cancel.Name = "btn_cancel";
			this.btn_cancel.Size = new System.Drawing.Size(72, 20);
			this.btn_cancel.TabIndex = 31;
			this.btn_cancel.Text = "Cancel";
			// 
			// CAuthentication
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.btn_cancel);
			this.Controls.Add(this.btn_ok);
			this.Controls.Add(this.password_label);
			this.Controls.Add(this.password_textBox);
			this.Controls.Add(this.username_label);
			this.Controls.Add(this.username_textBox);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "CAuthentication";
			this.Text = "Authentication";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CAuthentication_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// A close that did not come through an accepted OK click, such as the window's close box,
		/// reports Cancel, so the caller's OK check fails.
		/// </summary>
		private void CAuthentication_Closing(object sender, 
			System.ComponentModel.CancelEventArgs e)
		{
			if(done == false)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		private void btn_ok_Click(object sender, System.EventArgs e)
		{
			// Only the username is required; the password may be empty.
			if(username_textBox.Text.Length > 0)
			{
				admin_user = username_textBox.Text;
				admin_passwd = password_textBox.Text;
				done = true;
				DialogResult = DialogResult.OK;
			}
			else
			{
				// Because no DialogResult is set, the dialog stays open; clearing the fields
				// leaves the properties empty after a rejected attempt.
				admin_user = "";
				admin_passwd = "";
				MessageBox.Show("Admin username is required!");
			}
		}
	}
}
