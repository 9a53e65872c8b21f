using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex
{
	/// <summary>
	/// OnIdleイベントハンドラに「重い処理」を入れると、重い処理中に画面の再描画が
	/// 行われなくなる。
	/// つまり、画面の一部を非表示にすると、再び表示されない。
	/// 
	/// BusyState.Begin()とBusyState.End()の間に「重い処理」を入れるようにすると、
	/// 再描画が実行される。
	/// </summary>
	/// <example>
	/// <code>
	/// using ObvaDex;
	/// public class ShowBusyState {
	///		public void Proc() {
	///			BusyState.Begin("あきらめ中");
	///			// 何かやればいいと思うよ。
	///			BusyState.End();
	///		}
	/// }
	/// </code>
	/// </example>
	public class BusyState : Form {

		private System.ComponentModel.Container components = null;

		#region Public methods and fields.
		/// <summary>
		/// 親ウィンドウを自動的に指定するために用いる静的プロパティ。
		/// ビジーウィンドウの親ウィンドウを指定しなかったときには、ここに登録されているウィンドウが
		/// 親ウィンドウとして扱われる。
		/// </summary>
		/// <remarks>
		/// このプロパティを使うと、対話的に実行するプログラムであっても、
		/// Ｆｏｒｍオブジェクトを直接参照する必要はない。
		/// </remarks>
		public static Form DefaultOwner = null;

		/// <summary>
		///アプリケーションがビジーかどうかを示す値を返す。
		/// </summary>
		public static bool IsBusy {
			get { return _instance != null; }
		}
		/// <summary>
		/// 現在のビジーウィンドウ（インスタンス）を返す。
		/// ビジーウィンドウを使用して外部からビジーウィンドウのプロパティ
		/// コントロールを直接改良することができる。
		/// 
		/// <note>モードレスダイアログでユーザが勝手にウィンドウ操作可能な場合、
		/// BusyState.Current が使ったインスタンスと同一のインスタンスが
		/// そのプロパティコントロールもまた使われているとは限らないことに注意。
		/// （BusyState.IsBusy==true であっても同様）
		/// </note>
		/// </summary>
		public static BusyState Current {
			get { return _instance; }
		}

		/// <summary>
		/// ビジーウィンドウを表示し、処理の猶予時間を与える。
		/// このメソッドは1回の使用で1度しかビジーウィンドウを表示せず、2回以上連続して使った場合、
		/// 表示しているウィンドウの表示を変更し、スタックする。
		/// </summary>
		/// <param name="text">表示するメッセージ。</param>
		/// <param name="progressMax">プログレスバーの最大値。0以下を指定するとプログ
		/// レスバーが非表示になる。</param>
		public static BusyState Begin(string text, int progressMax) {
			if (_instance == null) {
				_instance = new BusyState(DefaultOwner, text, progressMax);
				_instance.Show();
			}
			// 中身を書き換えるだけだったら_instanceのプロパティを書き換える。
			else {
				// A nested Begin only swaps the message. progressMax is ignored, and the bar keeps
				// the setting from the first Begin.
				_instance.Push(text);
			}
			// Lets the new or changed window paint before the caller starts its blocking work on
			// the UI thread.
			Application.DoEvents();
			return _instance;
		}

		/// <summary>
		/// プログレスバーなしでビジーウィンドウを表示する。
		/// </summary>
		/// <param name="text">表示するメッセージ。</param>
		public static void Begin(string text) {
			Begin(text, 0);
		}

		/// <summary>
		/// スタックした状態を1つ戻す。
		/// スタックが0の状態からこのメソッドが呼ばれるとビジーウィンドウは閉じられる。
		/// </summary>
		public static void End() {
			if (_instance == null) {
				return;
			}
			// スタックにまだ中身が残っていたら、元に戻してDoEvents()
			if (_instance.Pop()) {
				Application.DoEvents();
				return;
			}
			// 中身が空だったらウィンドウを閉じてオブジェクト消滅
			_instance.Close();
			_instance.Dispose();
			// Clearing the field makes IsBusy false and lets the next Begin create a new window.
			_instance = null;
		}
		#endregion

		private static BusyState _instance = null;
		private Label lText;
		private ProgressBar _ProgressBar;

		private BusyState(Form owner, string text, int progressMax) {
			InitializeComponent();

			// Owner is set before CenterToParent so that centering uses it. A null DefaultOwner
			// leaves the window unowned.
			this.Owner = owner;
			lText.Text = text;
			if (progressMax <= 0) {
				_ProgressBar.Visible = false;
				// With no bar, the client area is cut at the bar's top, 64, so the empty strip
				// below the message is not shown.
				this.ClientSize = new Size(this.ClientSize.Width, _ProgressBar.Top);
			}
			else {
				_ProgressBar.Maximum = progressMax;
			}
			CenterToParent();
		}

		private Stack _stack = new Stack();

		/// <summary>
		/// Component で使用中の、使用されているすべてのリソースを解放します。
		/// </summary>
		protected override void Dispose( bool disposing ){
			if( disposing ){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.lText = new System.Windows.Forms.Label();
			this._ProgressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lText
			// 
			this.lText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.lText.Location = new System.Drawing.Point(32, 12);
			this.lText.Name = "lText";
			this.lText.Size = new System.Drawing.Size(264, 40);
			this.lText.TabIndex = 0;
			this.lText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lText.UseMnemonic = false;
			// 
			// _ProgressBar
			// 
			this._ProgressBar.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this._ProgressBar.Location = new System.Drawing.Point(16, 64);
			this._ProgressBar.Name = "_ProgressBar";
			this._ProgressBar.Size = new System.Drawing.Size(296, 16);
			this._ProgressBar.TabIndex = 1;
			// 
			// BusyState
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(330, 90);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this._ProgressBar,
																		  this.lText});
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "BusyState";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 現在のウィンドウの表示をスタックに積み、新しいテキストを表示する。
		/// </summary>
		private void Push(string text) {
			// Text here is this class's own property, the label text, not the window caption, so
			// the stack holds earlier messages.
			_stack.Push(Text);
			Text = text;
		}
		/// <summary>
		/// ウィンドウの表示をスタックから1個戻す。
		/// </summary>
		/// <returns>スタックから1個戻せたらtrue、スタックが空だったらfalse。</returns>
		private bool Pop() {
			if (_stack.Count <= 0) {
				return false;
			}
			Text = (string)_stack.Pop();
			return true;
		}


		/// <summary>
		/// ビジーウィンドウに表示されている文字列。
		/// </summary>
		public string Text {
			get { return lText.Text; }
			set { lText.Text = value; }
		}
		/// <summary>
		/// プログレスバー。
		/// </summary>
		public ProgressBar ProgressBar {
			get { return _ProgressBar; }
		}
		/// <summary>
		/// ビジー中ウィンドウをクリックしたときに、前面に持ってくる。
		/// </summary>
		public static void OnActivated(object sender, EventArgs e) {
			// Does nothing when no busy window exists, so it can stay attached as a handler after
			// End.
			if (!IsBusy) {
				return;
			}
			_instance.Activate();
		}

	}
}
