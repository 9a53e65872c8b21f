/*
 * Shows a tip string, looked up in the resources by name, in a yellow read-only text box that
 * fills the control. AddTip sets the text and shows or hides the control, and releasing a mouse
 * button over the text box hides it again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DocMaker
{
    public class TipControl : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox TextBox;

        public TipControl()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region コンポーネント デザイナで生成されたコード 
        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.TextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // TextBox
            // 
            this.TextBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
            this.TextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.TextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBox.Location = new System.Drawing.Point(0, 0);
            this.TextBox.Multiline = true;
            this.TextBox.Name = "TextBox";
            this.TextBox.ReadOnly = true;
            this.TextBox.Size = new System.Drawing.Size(304, 48);
            this.TextBox.TabIndex = 0;
            this.TextBox.Text = "";
            this.TextBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // TipControl
            // 
            this.Controls.Add(this.TextBox);
            this.Name = "TipControl";
            this.Size = new System.Drawing.Size(304, 48);
            this.ResumeLayout(false);

        }
        #endregion

        private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Visible = false;
        }

        public void AddTip(string name)
        {
            // A null name hides the control but leaves the previous text in the box.
            if( name == null ) {
                Visible = false;
                return;
            }

            string text = Resources.GetString(name);
            TextBox.Text = text;
            // A name with no resource entry gives null, so the control stays hidden.
            Visible = (text != null);
        }
    }
}
