/*
 * User control pairing a text box with a browse button; its Text is the inner text box's text. An
 * optional CheckBox or RadioButton set as EnableControl switches Enabled through CheckedChanged,
 * and at Load its checked state is set from whether text is present.
 */
namespace ObvaDex
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// ファイル参照用のコントロール
	/// </summary>
	public class ReferTextBox : System.Windows.Forms.UserControl {
		private System.Windows.Forms.Button bRefer;
		private System.Windows.Forms.TextBox TextBox;
		private ButtonBase _EnableControl;

		private System.ComponentModel.Container components = null;

		public ReferTextBox() {
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ReferTextBox));
			this.TextBox = new System.Windows.Forms.TextBox();
			this.bRefer = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TextBox
			// 
			this.TextBox.AccessibleDescription = ((string)(resources.GetObject("TextBox.AccessibleDescription")));
			this.TextBox.AccessibleName = ((string)(resources.GetObject("TextBox.AccessibleName")));
			this.TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("TextBox.Anchor")));
			this.TextBox.AutoSize = ((bool)(resources.GetObject("TextBox.AutoSize")));
			this.TextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("TextBox.BackgroundImage")));
			this.TextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("TextBox.Dock")));
			this.TextBox.Enabled = ((bool)(resources.GetObject("TextBox.Enabled")));
			this.TextBox.Font = ((System.Drawing.Font)(resources.GetObject("TextBox.Font")));
			this.TextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("TextBox.ImeMode")));
			this.TextBox.Location = ((System.Drawing.Point)(resources.GetObject("TextBox.Location")));
			this.TextBox.MaxLength = ((int)(resources.GetObject("TextBox.MaxLength")));
			this.TextBox.Multiline = ((bool)(resources.GetObject("TextBox.Multiline")));
			this.TextBox.Name = "TextBox";
			this.TextBox.PasswordChar = ((char)(resources.GetObject("TextBox.PasswordChar")));
			this.TextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("TextBox.RightToLeft")));
			this.TextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("TextBox.ScrollBars")));
			this.TextBox.Size = ((System.Drawing.Size)(resources.GetObject("TextBox.Size")));
			this.TextBox.TabIndex = ((int)(resources.GetObject("TextBox.TabIndex")));
			this.TextBox.Text = resources.GetString("TextBox.Text");
			this.TextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("TextBox.TextAlign")));
			this.TextBox.Visible = ((bool)(resources.GetObject("TextBox.Visible")));
			this.TextBox.WordWrap = ((bool)(resources.GetObject("TextBox.WordWrap")));
			// 
			// bRefer
			// 
			this.bRefer.AccessibleDescription = ((string)(resources.GetObject("bRefer.AccessibleDescription")));
			this.bRefer.AccessibleName = ((string)(resources.GetObject("bRefer.AccessibleName")));
			this.bRefer.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bRefer.Anchor")));
			this.bRefer.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bRefer.BackgroundImage")));
			this.bRefer.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bRefer.Dock")));
			this.bRefer.Enabled = ((bool)(resources.GetObject("bRefer.Enabled")));
			this.bRefer.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bRefer.FlatStyle")));
			this.bRefer.Font = ((System.Drawing.Font)(resources.GetObject("bRefer.Font")));
			this.bRefer.Image = ((System.Drawing.Image)(resources.GetObject("bRefer.Image")));
			this.bRefer.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bRefer.ImageAlign")));
			this.bRefer.ImageIndex = ((int)(resources.GetObject("bRefer.ImageIndex")));
			this.bRefer.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bRefer.ImeMode")));
			this.bRefer.Location = ((System.Drawing.Point)(resources.GetObject("bRefer.Location")));
			this.bRefer.Name = "bRefer";
			this.bRefer.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bRefer.RightToLeft")));
			this.bRefer.Size = ((System.Drawing.Size)(resources.GetObject("bRefer.Size")));
			this.bRefer.TabIndex = ((int)(resources.GetObject("bRefer.TabIndex")));
			this.bRefer.Text = resources.GetString("bRefer.Text");
			this.bRefer.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bRefer.TextAlign")));
			this.bRefer.Visible = ((bool)(resources.GetObject("bRefer.Visible")));
			this.bRefer.Click += new System.EventHandler(this.OnBrowse);
			// 
			// ReferTextBox
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.bRefer,
			this.TextBox});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "ReferTextBox";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.TabIndex = ((int)(resources.GetObject("$this.TabIndex")));
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}

		public override string Text {
			get { return TextBox.Text; }
			set {
				TextBox.Text = value;
			}
		}

		/// <summary>
		/// EnabledがFalseならば空文字、Trueならば入力された文字列を返す。
		/// </summary>
		public string EnabledText {
			get {
				if (!Enabled) {
					return string.Empty;
				}
				return this.Text; 
			}
		}

		/// <summary>
		/// 実行時にはオブジェクトの生成と設定の後にLoadイベントが発生する。
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e) {
			ButtonBase cbox = _EnableControl;
			if (cbox != null) {
				bool check = ( this.Text != null && this.Text.Length > 0);
				if (cbox is CheckBox) {
					((CheckBox)cbox).Checked = check;
				}
				else  if (cbox is RadioButton) {
					((RadioButton)cbox).Checked = check;
				}
				// Setting Checked raises CheckedChanged only when the value changes, so this
				// direct call makes Enabled match even when it was already right.
				OnCheckedChanged(_EnableControl, null);
			}
		}

		[DefaultValue(null)]
		public ButtonBase EnableControl {
			get { return _EnableControl; }
			set {
				// The handler leaves the old button before the new one is hooked. Other ButtonBase
				// types are stored but not hooked, and OnLoad then throws ArgumentException for
				// them.
				ButtonBase cbox = _EnableControl;
				if (cbox != null) {
					if (cbox is CheckBox) {
						((CheckBox)cbox).CheckedChanged -= new System.EventHandler(OnCheckedChanged);
					}
					else if (cbox is RadioButton) {
						((RadioButton)cbox).CheckedChanged -= new System.EventHandler(OnCheckedChanged);
					}
				}
				cbox = _EnableControl = value;
				if (cbox != null) {
					if (cbox is CheckBox) {
						((CheckBox)cbox).CheckedChanged += new System.EventHandler(OnCheckedChanged);
					}
					else if (cbox is RadioButton) {
						((RadioButton)cbox).CheckedChanged += new System.EventHandler(OnCheckedChanged);
					}
				}
			}
		}
		private void OnCheckedChanged(object sender, System.EventArgs e) {
			if (sender is CheckBox) {
				this.Enabled = ((CheckBox)sender).Checked;
			}
			else if (sender is RadioButton) {
				this.Enabled = ((RadioButton)sender).Checked;
			}
			else {
				throw new System.ArgumentException("EnableControl needs to be either CheckBox or RadioButton");
			}
		}
		/// <summary>
		/// Runs on the button click; empty here, for a subclass to fill.
		/// </summary>
		protected virtual void OnBrowse(object sender, System.EventArgs e) {
		}
	}
}
