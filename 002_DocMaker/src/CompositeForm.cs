/*
 * A modal dialog that edits the compositing settings of the capture item selected in the owning
 * main form: how many earlier items it is drawn over, and whether it is drawn over the previous
 * item. Each button or checkbox handler writes to the selected item and then calls
 * OnSelectedItemChanged. That method notifies the main form and re-derives which controls are
 * enabled from the item's new state. The form depends on its Owner being a MainForm.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DocMaker
{
	public class CompositeForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button bIncDrawOver;
		private System.Windows.Forms.Button bDecDrawOver;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button bClear;
		private System.Windows.Forms.CheckBox chkDrawOver;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CompositeForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.bOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.bIncDrawOver = new System.Windows.Forms.Button();
			this.bDecDrawOver = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.bClear = new System.Windows.Forms.Button();
			this.chkDrawOver = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(256, 200);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 13;
			this.bOK.Text = "&OK";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 120);
			this.label1.TabIndex = 10;
			this.label1.Text = @"By using this tab, you can combine two captured images in sequence. For example: A full frame capture and a dialog capture of the dialog that is brought up by the full frame. This allows you to show smaller in-place dialogs that can be condensed into a single image.

To do this, select an item in the main listview control, and then press ""Draw Over Previous"" until the item is properly positioned. This mini-UI should remain in effect for future captures.";
			// 
			// bIncDrawOver
			// 
			this.bIncDrawOver.Location = new System.Drawing.Point(8, 16);
			this.bIncDrawOver.Name = "bIncDrawOver";
			this.bIncDrawOver.Size = new System.Drawing.Size(128, 32);
			this.bIncDrawOver.TabIndex = 11;
			this.bIncDrawOver.Text = "Draw Over Previous +";
			this.bIncDrawOver.Click += new System.EventHandler(this.bIncDrawOver_Click);
			// 
			// bDecDrawOver
			// 
			this.bDecDrawOver.Location = new System.Drawing.Point(152, 16);
			this.bDecDrawOver.Name = "bDecDrawOver";
			this.bDecDrawOver.Size = new System.Drawing.Size(128, 32);
			this.bDecDrawOver.TabIndex = 12;
			this.bDecDrawOver.Text = "Draw Over Previous -";
			this.bDecDrawOver.Click += new System.EventHandler(this.bDecDrawOver_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.bClear,
																					this.bIncDrawOver,
																					this.bDecDrawOver});
			this.groupBox1.Location = new System.Drawing.Point(16, 152);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(368, 64);
			this.groupBox1.TabIndex = 14;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "In-Place Dialogs/Forms";
			// 
			// bClear
			// 
			this.bClear.Location = new System.Drawing.Point(296, 16);
			this.bClear.Name = "bClear";
			this.bClear.Size = new System.Drawing.Size(64, 32);
			this.bClear.TabIndex = 13;
			this.bClear.Text = "Clear";
			this.bClear.Click += new System.EventHandler(this.bClear_Click);
			// 
			// chkDrawOver
			// 
			this.chkDrawOver.Location = new System.Drawing.Point(16, 128);
			this.chkDrawOver.Name = "chkDrawOver";
			this.chkDrawOver.Size = new System.Drawing.Size(368, 24);
			this.chkDrawOver.TabIndex = 15;
			this.chkDrawOver.Text = "Draw Over Previous Item";
			this.chkDrawOver.CheckedChanged += new System.EventHandler(this.chkDrawOver_CheckedChanged);
			// 
			// CompositeForm
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bOK;
			this.ClientSize = new System.Drawing.Size(402, 242);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1,
																		  this.label1,
																		  this.bOK,
																		  this.chkDrawOver});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CompositeForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Composite Shot";
			this.Load += new System.EventHandler(this.CompositeForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Blocks until the dialog closes, then disposes it. The owner passed here becomes Owner,
		/// which the MainForm property casts back.
		/// </summary>
		public static void ShowCompositeForm( IWin32Window owner )
		{
			CompositeForm form = new CompositeForm();
			form.ShowDialog( owner );
			form.Dispose();
		}

		MainForm MainForm
		{
			// The cast throws if the owner is not a MainForm, and a null owner makes SelectedItem
			// fail.
			get { return (MainForm) Owner; }
		}

		#region SelectedItem
		DocMakerHook.CaptureItem SelectedItem
		{
			get { return MainForm.SelectedItem;	}
		}

		/// <summary>
		/// All four controls are first enabled only when an item is selected. Decrease and Clear
		/// are then narrowed to DrawOverCount &gt; 0. For example, a count of 0 leaves only the
		/// increase button and the checkbox enabled.
		/// </summary>
		void OnSelectedItemChanged( object sender, EventArgs e )
		{
			MainForm.OnSelectedItemChanged();
			DocMakerHook.CaptureItem item = SelectedItem;
			bIncDrawOver.Enabled = bDecDrawOver.Enabled = bClear.Enabled = chkDrawOver.Enabled = ( item != null );

			if( item == null )
				return;

			// decrease draw over count is valid only if the draw over count > 0
			bDecDrawOver.Enabled = bClear.Enabled = item.DrawOverCount > 0;
			// When the value is unchanged, no second CheckedChanged round trip follows.
			chkDrawOver.Checked = item.DrawOverPrevItem;
		}

		private void CompositeForm_Load(object sender, System.EventArgs e)
		{
			DocMakerHook.CaptureItem item = SelectedItem;
			if( item != null )
			{
				// The primary child, if present, is made visible in preference to the item itself.
				DocMakerHook.CaptureItem child = item.PrimaryChild;

				if( child != null )
					child.MakeVisible();
				else
					item.MakeVisible();
			}

			// Syncs control state once before the user interacts.
			OnSelectedItemChanged( sender, e );
		}
		#endregion

		/// <summary>
		/// d is +1 or -1 from the two buttons; the control state is refreshed afterwards.
		/// </summary>
		private void AddDrawOverCount( object sender, EventArgs e, int d )
		{
			DocMakerHook.CaptureItem item = SelectedItem;
			if( item == null )
				return;

			item.AddDrawOverCount( d, false );
			OnSelectedItemChanged( sender, e );
		}

		private void bIncDrawOver_Click(object sender, System.EventArgs e)
		{
			AddDrawOverCount( sender, e, 1 );
		}

		private void bDecDrawOver_Click(object sender, System.EventArgs e)
		{
			AddDrawOverCount( sender, e, -1 );
		}

		private void bClear_Click(object sender, System.EventArgs e)
		{
			DocMakerHook.CaptureItem item = SelectedItem;
			if( item == null )
				return;

			// Resets the count in one step instead of decrementing.
			item.DrawOverCount = 0;
			OnSelectedItemChanged( sender, e );
		}

		private void chkDrawOver_CheckedChanged(object sender, System.EventArgs e)
		{
			DocMakerHook.CaptureItem item = SelectedItem;
			if( item == null )
				return;

			// Writes the checkbox state to the item before refreshing, so the refresh reads back
			// the same value.
			item.DrawOverPrevItem = chkDrawOver.Checked;
			OnSelectedItemChanged( sender, e );
		}
	}
}
