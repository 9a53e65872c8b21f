/*
 * Shows a modal error dialog for an exception and, if the user confirms, sends an XML error report
 * to a web service and shows the server's reply. The report is built by the static GetErrorString
 * methods: an errorinfo root holding environment values from four static collections, then the
 * exception chain. Values added with AddErrorInfo either persist across reports or are written
 * once and cleared by the next report. TrySend is the entry point; it creates the dialog, sends,
 * and may copy the report to the clipboard.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using ObvaDex;
using System.Globalization;

namespace ObvaDex
{
	/// <summary>
	/// Form whose constructor is private, so instances are created only through TrySend; the static
	/// members also serve as a report builder without any form.
	/// </summary>
	public class AppMessage : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox txtMailAddress;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.CheckBox chkMail;
		private System.Windows.Forms.PictureBox pctIcon;
		private System.Windows.Forms.Label lMessage;

		/// <summary>
		/// Exception passed to the constructor; the instance Send serializes this, not a new
		/// argument.
		/// </summary>
		private Exception Error;
		private System.Windows.Forms.Label label1;
		private Button bBreak;

		/////////////////////////////////////////////////////////////////////////////////////////////
		// Construction
		//
		private AppMessage(string message, Exception e)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Stored before the rest of setup so that a later Send has the exception to report.
			Error = e;
			IntializeMessage(message, e);
            // The break button is shown only while a debugger is attached to the process.
            this.bBreak.Visible = Debugger.IsAttached;

			// Syncs the address box with the check box, which InitializeComponent leaves checked,
			// so the box starts enabled.
			OnUpdateEnabled(null, null);
		}

        /////////////////////////////////////////////////////////////////////////////////////////////
        // Clean up any resources being used.
        // 
        protected override void Dispose( bool disposing )
        {
            // Designer components are released only on an explicit Dispose, not from the finalizer
            // path.
            if( disposing )
                if( components != null )
                    components.Dispose();
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (AppMessage));
            this.lMessage = new System.Windows.Forms.Label();
            this.pctIcon = new System.Windows.Forms.PictureBox();
            this.txtMailAddress = new System.Windows.Forms.TextBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.chkMail = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.bBreak = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lMessage
            // 
            this.lMessage.AccessibleDescription = resources.GetString("lMessage.AccessibleDescription");
            this.lMessage.AccessibleName = resources.GetString("lMessage.AccessibleName");
            this.lMessage.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("lMessage.Anchor")));
            this.lMessage.AutoSize = ((bool) (resources.GetObject("lMessage.AutoSize")));
            this.lMessage.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("lMessage.Dock")));
            this.lMessage.Enabled = ((bool) (resources.GetObject("lMessage.Enabled")));
            this.lMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lMessage.Font = ((System.Drawing.Font) (resources.GetObject("lMessage.Font")));
            this.lMessage.Image = ((System.Drawing.Image) (resources.GetObject("lMessage.Image")));
            this.lMessage.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("lMessage.ImageAlign")));
            this.lMessage.ImageIndex = ((int) (resources.GetObject("lMessage.ImageIndex")));
            this.lMessage.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("lMessage.ImeMode")));
            this.lMessage.Location = ((System.Drawing.Point) (resources.GetObject("lMessage.Location")));
            this.lMessage.Name = "lMessage";
            this.lMessage.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("lMessage.RightToLeft")));
            this.lMessage.Size = ((System.Drawing.Size) (resources.GetObject("lMessage.Size")));
            this.lMessage.TabIndex = ((int) (resources.GetObject("lMessage.TabIndex")));
            this.lMessage.Text = resources.GetString("lMessage.Text");
            this.lMessage.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("lMessage.TextAlign")));
            this.lMessage.UseMnemonic = false;
            this.lMessage.Visible = ((bool) (resources.GetObject("lMessage.Visible")));
            // 
            // pctIcon
            // 
            this.pctIcon.AccessibleDescription = resources.GetString("pctIcon.AccessibleDescription");
            this.pctIcon.AccessibleName = resources.GetString("pctIcon.AccessibleName");
            this.pctIcon.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("pctIcon.Anchor")));
            this.pctIcon.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("pctIcon.BackgroundImage")));
            this.pctIcon.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("pctIcon.Dock")));
            this.pctIcon.Enabled = ((bool) (resources.GetObject("pctIcon.Enabled")));
            this.pctIcon.Font = ((System.Drawing.Font) (resources.GetObject("pctIcon.Font")));
            this.pctIcon.Image = ((System.Drawing.Image) (resources.GetObject("pctIcon.Image")));
            this.pctIcon.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("pctIcon.ImeMode")));
            this.pctIcon.Location = ((System.Drawing.Point) (resources.GetObject("pctIcon.Location")));
            this.pctIcon.Name = "pctIcon";
            this.pctIcon.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("pctIcon.RightToLeft")));
            this.pctIcon.Size = ((System.Drawing.Size) (resources.GetObject("pctIcon.Size")));
            this.pctIcon.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode) (resources.GetObject("pctIcon.SizeMode")));
            this.pctIcon.TabIndex = ((int) (resources.GetObject("pctIcon.TabIndex")));
            this.pctIcon.TabStop = false;
            this.pctIcon.Text = resources.GetString("pctIcon.Text");
            this.pctIcon.Visible = ((bool) (resources.GetObject("pctIcon.Visible")));
            // 
            // txtMailAddress
            // 
            this.txtMailAddress.AccessibleDescription = resources.GetString("txtMailAddress.AccessibleDescription");
            this.txtMailAddress.AccessibleName = resources.GetString("txtMailAddress.AccessibleName");
            this.txtMailAddress.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("txtMailAddress.Anchor")));
            this.txtMailAddress.AutoSize = ((bool) (resources.GetObject("txtMailAddress.AutoSize")));
            this.txtMailAddress.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("txtMailAddress.BackgroundImage")));
            this.txtMailAddress.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("txtMailAddress.Dock")));
            this.txtMailAddress.Enabled = ((bool) (resources.GetObject("txtMailAddress.Enabled")));
            this.txtMailAddress.Font = ((System.Drawing.Font) (resources.GetObject("txtMailAddress.Font")));
            this.txtMailAddress.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("txtMailAddress.ImeMode")));
            this.txtMailAddress.Location = ((System.Drawing.Point) (resources.GetObject("txtMailAddress.Location")));
            this.txtMailAddress.MaxLength = ((int) (resources.GetObject("txtMailAddress.MaxLength")));
            this.txtMailAddress.Multiline = ((bool) (resources.GetObject("txtMailAddress.Multiline")));
            this.txtMailAddress.Name = "txtMailAddress";
            this.txtMailAddress.PasswordChar = ((char) (resources.GetObject("txtMailAddress.PasswordChar")));
            this.txtMailAddress.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("txtMailAddress.RightToLeft")));
            this.txtMailAddress.ScrollBars = ((System.Windows.Forms.ScrollBars) (resources.GetObject("txtMailAddress.ScrollBars")));
            this.txtMailAddress.Size = ((System.Drawing.Size) (resources.GetObject("txtMailAddress.Size")));
            this.txtMailAddress.TabIndex = ((int) (resources.GetObject("txtMailAddress.TabIndex")));
            this.txtMailAddress.Text = resources.GetString("txtMailAddress.Text");
            this.txtMailAddress.TextAlign = ((System.Windows.Forms.HorizontalAlignment) (resources.GetObject("txtMailAddress.TextAlign")));
            this.txtMailAddress.Visible = ((bool) (resources.GetObject("txtMailAddress.Visible")));
            this.txtMailAddress.WordWrap = ((bool) (resources.GetObject("txtMailAddress.WordWrap")));
            // 
            // bOK
            // 
            this.bOK.AccessibleDescription = resources.GetString("bOK.AccessibleDescription");
            this.bOK.AccessibleName = resources.GetString("bOK.AccessibleName");
            this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bOK.Anchor")));
            this.bOK.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bOK.BackgroundImage")));
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bOK.Dock")));
            this.bOK.Enabled = ((bool) (resources.GetObject("bOK.Enabled")));
            this.bOK.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bOK.FlatStyle")));
            this.bOK.Font = ((System.Drawing.Font) (resources.GetObject("bOK.Font")));
            this.bOK.Image = ((System.Drawing.Image) (resources.GetObject("bOK.Image")));
            this.bOK.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOK.ImageAlign")));
            this.bOK.ImageIndex = ((int) (resources.GetObject("bOK.ImageIndex")));
            this.bOK.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bOK.ImeMode")));
            this.bOK.Location = ((System.Drawing.Point) (resources.GetObject("bOK.Location")));
            this.bOK.Name = "bOK";
            this.bOK.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bOK.RightToLeft")));
            this.bOK.Size = ((System.Drawing.Size) (resources.GetObject("bOK.Size")));
            this.bOK.TabIndex = ((int) (resources.GetObject("bOK.TabIndex")));
            this.bOK.Text = resources.GetString("bOK.Text");
            this.bOK.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bOK.TextAlign")));
            this.bOK.Visible = ((bool) (resources.GetObject("bOK.Visible")));
            // 
            // bCancel
            // 
            this.bCancel.AccessibleDescription = resources.GetString("bCancel.AccessibleDescription");
            this.bCancel.AccessibleName = resources.GetString("bCancel.AccessibleName");
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bCancel.Anchor")));
            this.bCancel.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bCancel.BackgroundImage")));
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bCancel.Dock")));
            this.bCancel.Enabled = ((bool) (resources.GetObject("bCancel.Enabled")));
            this.bCancel.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bCancel.FlatStyle")));
            this.bCancel.Font = ((System.Drawing.Font) (resources.GetObject("bCancel.Font")));
            this.bCancel.Image = ((System.Drawing.Image) (resources.GetObject("bCancel.Image")));
            this.bCancel.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCancel.ImageAlign")));
            this.bCancel.ImageIndex = ((int) (resources.GetObject("bCancel.ImageIndex")));
            this.bCancel.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bCancel.ImeMode")));
            this.bCancel.Location = ((System.Drawing.Point) (resources.GetObject("bCancel.Location")));
            this.bCancel.Name = "bCancel";
            this.bCancel.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bCancel.RightToLeft")));
            this.bCancel.Size = ((System.Drawing.Size) (resources.GetObject("bCancel.Size")));
            this.bCancel.TabIndex = ((int) (resources.GetObject("bCancel.TabIndex")));
            this.bCancel.Text = resources.GetString("bCancel.Text");
            this.bCancel.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bCancel.TextAlign")));
            this.bCancel.Visible = ((bool) (resources.GetObject("bCancel.Visible")));
            // 
            // chkMail
            // 
            this.chkMail.AccessibleDescription = resources.GetString("chkMail.AccessibleDescription");
            this.chkMail.AccessibleName = resources.GetString("chkMail.AccessibleName");
            this.chkMail.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("chkMail.Anchor")));
            this.chkMail.Appearance = ((System.Windows.Forms.Appearance) (resources.GetObject("chkMail.Appearance")));
            this.chkMail.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("chkMail.BackgroundImage")));
            this.chkMail.CheckAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("chkMail.CheckAlign")));
            this.chkMail.Checked = true;
            this.chkMail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMail.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("chkMail.Dock")));
            this.chkMail.Enabled = ((bool) (resources.GetObject("chkMail.Enabled")));
            this.chkMail.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("chkMail.FlatStyle")));
            this.chkMail.Font = ((System.Drawing.Font) (resources.GetObject("chkMail.Font")));
            this.chkMail.Image = ((System.Drawing.Image) (resources.GetObject("chkMail.Image")));
            this.chkMail.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("chkMail.ImageAlign")));
            this.chkMail.ImageIndex = ((int) (resources.GetObject("chkMail.ImageIndex")));
            this.chkMail.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("chkMail.ImeMode")));
            this.chkMail.Location = ((System.Drawing.Point) (resources.GetObject("chkMail.Location")));
            this.chkMail.Name = "chkMail";
            this.chkMail.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("chkMail.RightToLeft")));
            this.chkMail.Size = ((System.Drawing.Size) (resources.GetObject("chkMail.Size")));
            this.chkMail.TabIndex = ((int) (resources.GetObject("chkMail.TabIndex")));
            this.chkMail.Text = resources.GetString("chkMail.Text");
            this.chkMail.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("chkMail.TextAlign")));
            this.chkMail.Visible = ((bool) (resources.GetObject("chkMail.Visible")));
            this.chkMail.CheckedChanged += new System.EventHandler(this.OnUpdateEnabled);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
            this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool) (resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool) (resources.GetObject("label1.Enabled")));
            this.label1.Font = ((System.Drawing.Font) (resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image) (resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int) (resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("label1.ImeMode")));
            this.label1.Location = ((System.Drawing.Point) (resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size) (resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int) (resources.GetObject("label1.TabIndex")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool) (resources.GetObject("label1.Visible")));
            // 
            // bBreak
            // 
            this.bBreak.AccessibleDescription = resources.GetString("bBreak.AccessibleDescription");
            this.bBreak.AccessibleName = resources.GetString("bBreak.AccessibleName");
            this.bBreak.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject("bBreak.Anchor")));
            this.bBreak.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("bBreak.BackgroundImage")));
            this.bBreak.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject("bBreak.Dock")));
            this.bBreak.Enabled = ((bool) (resources.GetObject("bBreak.Enabled")));
            this.bBreak.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject("bBreak.FlatStyle")));
            this.bBreak.Font = ((System.Drawing.Font) (resources.GetObject("bBreak.Font")));
            this.bBreak.Image = ((System.Drawing.Image) (resources.GetObject("bBreak.Image")));
            this.bBreak.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bBreak.ImageAlign")));
            this.bBreak.ImageIndex = ((int) (resources.GetObject("bBreak.ImageIndex")));
            this.bBreak.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("bBreak.ImeMode")));
            this.bBreak.Location = ((System.Drawing.Point) (resources.GetObject("bBreak.Location")));
            this.bBreak.Name = "bBreak";
            this.bBreak.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("bBreak.RightToLeft")));
            this.bBreak.Size = ((System.Drawing.Size) (resources.GetObject("bBreak.Size")));
            this.bBreak.TabIndex = ((int) (resources.GetObject("bBreak.TabIndex")));
            this.bBreak.Text = resources.GetString("bBreak.Text");
            this.bBreak.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject("bBreak.TextAlign")));
            this.bBreak.Visible = ((bool) (resources.GetObject("bBreak.Visible")));
            this.bBreak.Click += new System.EventHandler(this.bBreak_Click);
            // 
            // AppMessage
            // 
            this.AcceptButton = this.bOK;
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size) (resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool) (resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size) (resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size) (resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.bCancel;
            this.ClientSize = ((System.Drawing.Size) (resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.bBreak);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkMail);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.txtMailAddress);
            this.Controls.Add(this.pctIcon);
            this.Controls.Add(this.lMessage);
            this.Enabled = ((bool) (resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font) (resources.GetObject("$this.Font")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point) (resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size) (resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size) (resources.GetObject("$this.MinimumSize")));
            this.Name = "AppMessage";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition) (resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.ResumeLayout(false);

        }
        #endregion

		/// <summary>
		/// Handles CheckedChanged and is also called once from the constructor with null arguments.
		/// </summary>
		private void OnUpdateEnabled(object sender, System.EventArgs e)
		{
			txtMailAddress.Enabled = chkMail.Checked;
		}

		private void IntializeMessage(string message, Exception e)
		{
			// When the title is null, the title loaded from the form's resources is kept.
			string title = Application2.Title;
			if (title != null)
				this.Text = Resources.Format("ErrorTitle", new object[] { title });

			pctIcon.Image = SystemIcons.Error.ToBitmap();
			// e.Message is read here, so this path needs a non-null exception.
			lMessage.Text = message + "\n\n" + Resources.Format("ErrorText", new object[] { e.Message });
			txtMailAddress.Text = Register.MailAddress;
		}

		/// <summary>
		/// Gives the empty string when the user unchecks the box, and ToString then leaves the mail
		/// entry out of the report.
		/// </summary>
		private string MailAddress
		{
			get 
			{
				if (!chkMail.Checked)
					return "";

				return txtMailAddress.Text;
			}
			set { txtMailAddress.Text=value; }
		}

		public static string IeVersion
		{
			get
			{
				try 
				{
                    // Any failure returns null: OpenSubKey gives null for a missing key, and a
                    // missing Version value makes ToString throw; both land in the catch.
                    using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                        return registryKey.GetValue("Version").ToString();
				}
				catch
				{
					return null;
				}
			}
		}
        
		/// <summary>
		/// Send an error message to the registration server
		/// </summary>
		/// <returns></returns>
		private static XmlNode Send(IWin32Window owner, XmlNode node)
		{
			// The connection object wraps the whole retry loop, while a new proxy is made on each
			// attempt.
			using (new NorneRio.Internet.Connection(owner))
			{
				while (true)
				{
					try
					{
						using(Solveto.Web.Services.Corp.Reg reg = new Solveto.Web.Services.Corp.Reg()) 
						{
							return reg.AppMessageXml2(node);
						}
					}
					catch (Exception ex)
					{
						// When the handler returns true the call is retried; otherwise the
						// original exception propagates to the caller.
						if (Solveto.Net.WebLoader.HandleError(owner, ex))
							continue;
						throw;
					}
				}
			}
		}

		private XmlNode Send(IWin32Window owner)
		{
			return Send(owner, ToNode(Error));
		}

		/// <summary>
		/// Make a node out of an exception
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		private XmlNode ToNode(Exception e)
		{
			// Builds from the stored Error, and the result becomes the root of a fresh
			// XmlDocument, which is returned as the node.
			string xml = ToString(Error);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
		
			return doc;
		}

		/// <summary>
		/// Make a string out of an exception 
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		private string ToString(Exception e)
		{
			StringBuilder sb = new StringBuilder();

			// Added as non-persistent, so it appears only in the report built by the next line and
			// is then cleared.
			string mailAddress = MailAddress;
			if (mailAddress != null && mailAddress.Length > 0)
				AddErrorInfo("mail", mailAddress, false);

			GetErrorString(sb, e);
			return sb.ToString();
		}


		public static void CopyErrorString(Exception e)
		{
			// Copies only while the hidden key is pressed; building the report clears the
			// non-persistent entries as a side effect.
			if (!Application2.IsHiddenKeyPressed)
				return;

			string errorString = GetErrorString(e);
			Clipboard.SetDataObject(errorString);
		}

		public static string GetErrorString(Exception e)
		{
			StringBuilder sb = new StringBuilder();
			GetErrorString(sb, e);
			return sb.ToString();
		}

		/// <summary>
		/// Application Version Hash Table
		/// </summary>
		public static Hashtable Versions
		{
			get 
			{
				// Refreshes the seven fixed keys on every read, so a persistent custom entry
				// stored under one of those names is overwritten.
				EnsureSystemVersions();
				return _sysenv;
			}
		}

		private static void EnsureSystemVersions()
		{
			_sysenv["Product"] = Application2.ProductName;
			_sysenv["Version"] = Application2.ProductVersion;
			_sysenv["Config"] = Application2.Configuration;
			_sysenv["AppSettings"] = Register.AppSettingsVersion;
			_sysenv["OS"] = Environment.OSVersion;
			_sysenv["IE"] = IeVersion;
			_sysenv["CLR"] = Environment.Version;
		}

		/// <summary>
		/// Add an extra VALUE to error output.
		/// </summary>
		/// <param name="key">The name of the error value</param>
		/// <param name="value">the value to store</param>
		/// <param name="fPersist">set true to persist across calls</param>
		public static void AddErrorInfo(string key, object value, bool fPersist)
		{
			// Persistent entries go through Versions into the same table as the fixed keys; a
			// repeated key replaces the earlier value.
			if (fPersist)
				Versions[key] = value;
			else
				_sysenvNoPersist[key] = value;
		}

		/// <summary>
		/// Add an extra array VALUE to error output
		/// </summary>
		/// <param name="value">The value as an unnamed value in an array</param>
		/// <param name="fPersist">set true to persist across calls</param>
		public static void AddErrorInfo(object value, bool fPersist)
		{
			// Array entries are appended, so duplicates are kept and each is written as its own
			// element.
			if (fPersist)
				_sysenvArray.Add(value);
			else
				_sysenvArrayNoPersist.Add(value);
		}

		public static event EventHandler BeforeSendError;

		private static void OnBeforeSendError()
		{
			// Locale IDs are re-added before every report because non-persistent entries are
			// cleared after each one.
			AddErrorInfo("LCID", CultureInfo.CurrentCulture.LCID, false);
			AddErrorInfo("UILCID", CultureInfo.CurrentUICulture.LCID, false);
			if (BeforeSendError != null)
			{
				try
				{
					BeforeSendError(null, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					// A subscriber's exception is recorded in the report instead of escaping; as
					// with any multicast delegate, later subscribers are skipped after a throw.
					AddErrorInfo("beforeSendError", ex, false);
				}
			}
		}

		public static void GetErrorString(StringBuilder msg, Exception e)
		{
			OnBeforeSendError();

			// The writer appends to the caller's builder, and no XML declaration is written, so
			// LoadXml in ToNode accepts the text.
			StringWriter tw = new StringWriter(msg);
			XmlTextWriter xml = new XmlTextWriter(tw);
			xml.Formatting = Formatting.Indented;

			xml.WriteStartElement("errorinfo");

			// now build information about this exception
			GetErrorString(xml, "environment", "persist", "true", Versions);
			// Four environment elements are always written, even when a collection is empty; for
			// example an empty table gives an empty environment element.
			GetErrorString(xml, "environment", "persist", "true", _sysenvArray);

			// now include any nonpersistend stuff
			GetErrorString(xml, "environment", _sysenvNoPersist);
			// Cleared right after writing, so a value added with fPersist false appears in exactly
			// one report.
			_sysenvNoPersist.Clear();
			GetErrorString(xml, "environment", _sysenvArrayNoPersist);
			_sysenvArrayNoPersist.Clear();

			// The exception is written last, with stack traces, after all environment data.
			GetErrorString(xml, e, true);

			xml.WriteEndElement();

			xml.Close();
			tw.Close();
		}

		private static void GetErrorString(System.Xml.XmlWriter xml, object key, object value)
		{
			GetErrorString(xml, key, null, null, value);
		}

		private static void GetErrorString(System.Xml.XmlWriter xml, object key, string keyAttributeName, string keyAttributeValue, object value)
		{
			// With no key the element is named after the value's type, so AddErrorInfo(42, false)
			// writes an Int32 element holding 42; if both key and value are null, nothing is
			// written.
			if (key == null)
			{
				if (value == null) return;
				key = value.GetType().Name;
			}

			// Keys are turned into element names with ToString.
			xml.WriteStartElement(key.ToString());
			if (keyAttributeName != null && keyAttributeValue != null) 
				xml.WriteAttributeString(keyAttributeName, keyAttributeValue);


			// handle null values
			if (value == null)
			{
				xml.WriteEndElement();
				return;
			}

			// handle thread information, cant let it write the whole object out
			// because it's too deep
			if (value is Thread)
			{
				Thread t = (Thread)value;
				try
				{
					string name = t.Name;
					if (name != null && name.Length > 0)
						xml.WriteAttributeString("name", name );
					xml.WriteAttributeString("state", t.ThreadState.ToString());
					xml.WriteAttributeString("apartment", t.ApartmentState.ToString());
					if (t.IsAlive)
						xml.WriteAttributeString("alive", "true");
					if (t.IsBackground)
						xml.WriteAttributeString("background", "true");
					if (t.IsThreadPoolThread)
						xml.WriteAttributeString("threadpool", "true");
					// Another thread is suspended while its stack is captured; the current thread
					// is skipped.
					if (t != Thread.CurrentThread)
					{
						bool fResume=false;
						try
						{
							t.Suspend();
							fResume = true;
						}
						catch
						{
						}

						try
						{
							StackTrace stackTrace = new StackTrace(t, true);
							xml.WriteElementString("stacktrace", stackTrace.ToString().Trim() );
						}
						catch
						{
						}

						// Resumes only when Suspend succeeded, so a failed suspend leaves the
						// thread as it was.
						if (fResume)
							t.Resume();
					}
				}
				
				catch (Exception ex)
				{
					// A failure while reading thread details is written as a nested exception
					// element without a stack trace.
					GetErrorString(xml, ex, false);
				}

				xml.WriteEndElement();
				return;
			}

			// handle exception information, cant let it write the whole object out
			// because it's too deep
			if (value is Exception)
			{
				// The exception is nested inside the key element, keeping its name, for example
				// beforeSendError.
				Exception ex = (Exception)value;
				GetErrorString(xml, ex, true);
				xml.WriteEndElement();
				return;
			}

			// handle dictionaries
			if (value is IDictionary)
			{
				// Checked before the general IEnumerable case; otherwise each DictionaryEntry
				// would be written as an untyped element.
				IDictionary list = (IDictionary)value;
				foreach (DictionaryEntry entry in list)
				{
					GetErrorString(xml, entry.Key, entry.Value);
				}
				xml.WriteEndElement();
				return;
			}

			// handle lists
			if (!(value is string) && value is IEnumerable)
			{
				IEnumerable list = (IEnumerable)value;
				foreach (object item in list)
				{
					GetErrorString(xml, null, item);
				}
				xml.WriteEndElement();
				return;
			}

			// use standard formatting for everything else
			if (value != null) xml.WriteString(value.ToString());
			xml.WriteEndElement();
		}

		private static void GetErrorString(System.Xml.XmlWriter xml, Exception err, bool fIncludeStackTrace)
		{
			if (err == null)
				return;

			xml.WriteStartElement("exception");
			xml.WriteAttributeString("type", err.GetType().ToString());
			// "X" prints the HRESULT as two's-complement hex, so -1 becomes 0xFFFFFFFF.
			xml.WriteAttributeString("hresult", "0x" + Marshal.GetHRForException(err).ToString("X"));

			Win32Exception win32 = err as Win32Exception;
			if (win32 != null)
				xml.WriteAttributeString("win32", win32.NativeErrorCode.ToString());

			xml.WriteElementString("message", err.Message);

			if (fIncludeStackTrace && err.StackTrace != null)
				xml.WriteElementString("stacktrace", err.StackTrace.Trim() );

			// write inner exceptions
			GetErrorString(xml, err.InnerException, fIncludeStackTrace);

			xml.WriteEndElement();
		}



		public static void TrySend(IWin32Window owner, string message, Exception e)
		{
			// Disposing the form after the send keeps its Text available as the caption of the
			// follow-up message boxes.
			using (AppMessage form = new AppMessage(message, e))
			{
				DialogResult dlr = form.ShowDialog(owner);
				// The copy is made after the send, so the sent report still carries the
				// non-persistent entries added before TrySend.
				if (dlr != DialogResult.OK)
				{
					CopyErrorString(e);
					return;
				}

				try
				{
					XmlNode xmlReturn = form.Send(owner);

					string userMessage = null;
					string userRedirect = null;
					if (xmlReturn != null)
					{
						// Both paths are relative to the reply node, so the service reply is
						// expected to hold a usermsg child with text and an optional href
						// attribute.
						XmlNode node = xmlReturn.SelectSingleNode("usermsg/text()");
						if (node != null) userMessage = node.Value;

						XmlNode nodeLink = xmlReturn.SelectSingleNode("usermsg/@href");
						if (nodeLink != null) userRedirect = nodeLink.Value;
					}

					// A missing or empty server message falls back to the SendSucceeded resource
					// text.
					if (userMessage == null || userMessage.Length == 0)
						userMessage = Resources.GetString("SendSucceeded");

					if (userRedirect == null || userRedirect.Length == 0)
						MessageBox.Show(owner, userMessage, form.Text);
					else
						if (MessageBox.Show(owner, userMessage + Resources.GetString("AskBrowseNow"), form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
						    Solveto.Web.Services.Corp.Redir.GoToWeb(userRedirect);
				}
				catch (Exception ex)
				{
					// Send failures are shown to the user and not rethrown, so TrySend does not
					// raise on a failed send.
					MessageBox.Show(owner, Resources.GetString("SendFailed") + "\n\n" + ex.Message, form.Text);
				}
				CopyErrorString(e);
			}
		}

		public static void TrySend(IWin32Window owner, Exception e)
		{
			TrySend(owner, Resources.GetString("UnexpectedError"), e);
		}

		/// <summary>
		/// These four static collections are shared by every report in the process, not per form.
		/// </summary>
		private static Hashtable    _sysenv=new Hashtable();
		private static Hashtable    _sysenvNoPersist=new Hashtable();
		private static ArrayList    _sysenvArray=new ArrayList();
		private static ArrayList    _sysenvArrayNoPersist=new ArrayList();

        private void bBreak_Click(object sender, EventArgs e)
        {
            // Stops in the attached debugger; the button is visible only when one is present.
            Debugger.Break();
        }
    }
}
