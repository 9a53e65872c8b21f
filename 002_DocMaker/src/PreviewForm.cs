/*
 * Shows a read-only rich-text preview of the text built from the owner main form's capture
 * options. The constructor places the form over the owner and builds the text at once, and ticking
 * or clearing the image checkbox rebuilds it through the same handler. ShowPreviewForm shows the
 * form modally and disposes it when the dialog ends. If building fails, the form closes itself and
 * the main form reports the error.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DocMaker
{
    /// <summary>
    /// テキストのプレビュー フォームです。
    /// </summary>
    public class PreviewForm : System.Windows.Forms.Form
    {
        #region コンストラクタ

        //テキスト作成に必要な情報を保持しているメイン フォーム。
        private MainForm MainForm;

        /// <summary>
        /// PreviewForm クラスのインスタンスを初期化します。
        /// </summary>
        public PreviewForm(MainForm owner)
        {
            // Creates rtf and chkShowImage, so it must run before the RefreshPreview call below,
            // which reads both.
            InitializeComponent();

            //テキスト作成に必要な情報を保持。
            MainForm = owner;

            //メイン フォームの下に重なるように配置する。
            Location = owner.Location;
            Size = owner.Size;

            //テキスト作成。
            RefreshPreview(null, null);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// 使用されているすべてのリソースをクリーンアップします。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Designer により生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PreviewForm));
            this.rtf = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkShowImage = new System.Windows.Forms.CheckBox();
            this.bClose = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtf
            // 
            this.rtf.AccessibleDescription = ((string)(resources.GetObject("rtf.AccessibleDescription")));
            this.rtf.AccessibleName = ((string)(resources.GetObject("rtf.AccessibleName")));
            this.rtf.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("rtf.Anchor")));
            this.rtf.AutoSize = ((bool)(resources.GetObject("rtf.AutoSize")));
            this.rtf.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("rtf.BackgroundImage")));
            this.rtf.BulletIndent = ((int)(resources.GetObject("rtf.BulletIndent")));
            this.rtf.DetectUrls = false;
            this.rtf.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("rtf.Dock")));
            this.rtf.Enabled = ((bool)(resources.GetObject("rtf.Enabled")));
            this.rtf.Font = ((System.Drawing.Font)(resources.GetObject("rtf.Font")));
            this.rtf.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("rtf.ImeMode")));
            this.rtf.Location = ((System.Drawing.Point)(resources.GetObject("rtf.Location")));
            this.rtf.MaxLength = ((int)(resources.GetObject("rtf.MaxLength")));
            this.rtf.Multiline = ((bool)(resources.GetObject("rtf.Multiline")));
            this.rtf.Name = "rtf";
            this.rtf.RightMargin = ((int)(resources.GetObject("rtf.RightMargin")));
            this.rtf.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("rtf.RightToLeft")));
            this.rtf.ScrollBars = ((System.Windows.Forms.RichTextBoxScrollBars)(resources.GetObject("rtf.ScrollBars")));
            this.rtf.Size = ((System.Drawing.Size)(resources.GetObject("rtf.Size")));
            this.rtf.TabIndex = ((int)(resources.GetObject("rtf.TabIndex")));
            this.rtf.Text = resources.GetString("rtf.Text");
            this.rtf.Visible = ((bool)(resources.GetObject("rtf.Visible")));
            this.rtf.WordWrap = ((bool)(resources.GetObject("rtf.WordWrap")));
            this.rtf.ZoomFactor = ((float)(resources.GetObject("rtf.ZoomFactor")));
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = ((string)(resources.GetObject("panel1.AccessibleDescription")));
            this.panel1.AccessibleName = ((string)(resources.GetObject("panel1.AccessibleName")));
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panel1.Anchor")));
            this.panel1.AutoScroll = ((bool)(resources.GetObject("panel1.AutoScroll")));
            this.panel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMargin")));
            this.panel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panel1.AutoScrollMinSize")));
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                 this.chkShowImage,
                                                                                 this.bClose});
            this.panel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panel1.Dock")));
            this.panel1.Enabled = ((bool)(resources.GetObject("panel1.Enabled")));
            this.panel1.Font = ((System.Drawing.Font)(resources.GetObject("panel1.Font")));
            this.panel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panel1.ImeMode")));
            this.panel1.Location = ((System.Drawing.Point)(resources.GetObject("panel1.Location")));
            this.panel1.Name = "panel1";
            this.panel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panel1.RightToLeft")));
            this.panel1.Size = ((System.Drawing.Size)(resources.GetObject("panel1.Size")));
            this.panel1.TabIndex = ((int)(resources.GetObject("panel1.TabIndex")));
            this.panel1.Text = resources.GetString("panel1.Text");
            this.panel1.Visible = ((bool)(resources.GetObject("panel1.Visible")));
            // 
            // chkShowImage
            // 
            this.chkShowImage.AccessibleDescription = ((string)(resources.GetObject("chkShowImage.AccessibleDescription")));
            this.chkShowImage.AccessibleName = ((string)(resources.GetObject("chkShowImage.AccessibleName")));
            this.chkShowImage.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkShowImage.Anchor")));
            this.chkShowImage.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkShowImage.Appearance")));
            this.chkShowImage.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkShowImage.BackgroundImage")));
            this.chkShowImage.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowImage.CheckAlign")));
            this.chkShowImage.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkShowImage.Dock")));
            this.chkShowImage.Enabled = ((bool)(resources.GetObject("chkShowImage.Enabled")));
            this.chkShowImage.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkShowImage.FlatStyle")));
            this.chkShowImage.Font = ((System.Drawing.Font)(resources.GetObject("chkShowImage.Font")));
            this.chkShowImage.Image = ((System.Drawing.Image)(resources.GetObject("chkShowImage.Image")));
            this.chkShowImage.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowImage.ImageAlign")));
            this.chkShowImage.ImageIndex = ((int)(resources.GetObject("chkShowImage.ImageIndex")));
            this.chkShowImage.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkShowImage.ImeMode")));
            this.chkShowImage.Location = ((System.Drawing.Point)(resources.GetObject("chkShowImage.Location")));
            this.chkShowImage.Name = "chkShowImage";
            this.chkShowImage.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkShowImage.RightToLeft")));
            this.chkShowImage.Size = ((System.Drawing.Size)(resources.GetObject("chkShowImage.Size")));
            this.chkShowImage.TabIndex = ((int)(resources.GetObject("chkShowImage.TabIndex")));
            this.chkShowImage.Text = resources.GetString("chkShowImage.Text");
            this.chkShowImage.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkShowImage.TextAlign")));
            this.chkShowImage.Visible = ((bool)(resources.GetObject("chkShowImage.Visible")));
            this.chkShowImage.CheckedChanged += new System.EventHandler(this.RefreshPreview);
            // 
            // bClose
            // 
            this.bClose.AccessibleDescription = ((string)(resources.GetObject("bClose.AccessibleDescription")));
            this.bClose.AccessibleName = ((string)(resources.GetObject("bClose.AccessibleName")));
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bClose.Anchor")));
            this.bClose.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bClose.BackgroundImage")));
            this.bClose.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bClose.Dock")));
            this.bClose.Enabled = ((bool)(resources.GetObject("bClose.Enabled")));
            this.bClose.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bClose.FlatStyle")));
            this.bClose.Font = ((System.Drawing.Font)(resources.GetObject("bClose.Font")));
            this.bClose.Image = ((System.Drawing.Image)(resources.GetObject("bClose.Image")));
            this.bClose.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bClose.ImageAlign")));
            this.bClose.ImageIndex = ((int)(resources.GetObject("bClose.ImageIndex")));
            this.bClose.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bClose.ImeMode")));
            this.bClose.Location = ((System.Drawing.Point)(resources.GetObject("bClose.Location")));
            this.bClose.Name = "bClose";
            this.bClose.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bClose.RightToLeft")));
            this.bClose.Size = ((System.Drawing.Size)(resources.GetObject("bClose.Size")));
            this.bClose.TabIndex = ((int)(resources.GetObject("bClose.TabIndex")));
            this.bClose.Text = resources.GetString("bClose.Text");
            this.bClose.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bClose.TextAlign")));
            this.bClose.Visible = ((bool)(resources.GetObject("bClose.Visible")));
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // $this
            // 
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.rtf,
                                                                          this.panel1});
            this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.KeyPreview = true;
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "PreviewForm";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowInTaskbar = false;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.Visible = ((bool)(resources.GetObject("$this.Visible")));
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PreviewForm_KeyDown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region メソッド

        /// <summary>
        /// プレビュー フォームを表示します。
        /// </summary>
        public static void ShowPreviewForm(MainForm owner)
        {
            // A form shown with ShowDialog is only hidden when it closes, not disposed, so the
            // using block is what disposes it once the dialog returns.
            using( PreviewForm form = new PreviewForm(owner) ) {
                // An error while building the text has already closed (disposed) the form.
                if( !form.IsDisposed )
                    form.ShowDialog(owner);
            }
        }

        #endregion
        #region イベント ハンドラ

        //閉じるボタンをクリックしたとき。
        private void bClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        //テキストを再作成してプレビュー ウィンドウをリフレッシュする。
        private void RefreshPreview(object sender, System.EventArgs e)
        {
            // The box is writable only while the text is rebuilt, and it is locked again at the
            // end.
            rtf.ReadOnly = false;
            // Clearing first keeps a rebuild from the checkbox from adding to the text of the
            // previous build.
            rtf.Clear();

            // After a failure, the form is closed before the error is shown, and the steps below
            // are skipped: a form closed before it has a window is already disposed.
            try {
                //プレビュー作成。
                ExportForm.CreateText(CaptureOptions, rtf, "CreatingPreview", chkShowImage.Checked);
            }
            catch( Exception error ) {
                //プレビュー ウィンドウを閉じる。
                Close();

                //エラー メッセージを表示。
                MainForm.ShowError("PreviewError", error);
                return;
            }

            // Leaves the caret at the very start of the text with nothing selected.
            rtf.Select(0, 0);
            rtf.ReadOnly = true;
        }

        //プレビュー フォームを閉じるキーが押されたとき
        private void PreviewForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so the form sees Escape even while the
            // rich text box has focus; Handled stops the key from going further.
            if( e.KeyCode == Keys.Escape ) {
                e.Handled = true;
                Close();
            }
        }

        #endregion
        #region 画面要素
        /// <summary>
        /// Reads through to the main form on every access, so each rebuild uses the owner's current
        /// options rather than a copy taken at construction.
        /// </summary>
        private DocMakerHook.CaptureOptions CaptureOptions 
        {
            get { return MainForm.CaptureOptions; }
        }

        private System.Windows.Forms.RichTextBox rtf;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bClose;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.CheckBox chkShowImage;

        #endregion
    }
}
