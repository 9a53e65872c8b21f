using System;
using System.Runtime.InteropServices;
using Solveto.Win32;
using HRESULT = Solveto.Win32.MsIme.HRESULT;

namespace Solveto.Text.Language {
	/// <summary>
	/// Luna用MS-IMEサービスクラス
	/// </summary>
	public class ImeService : IDisposable {
		/// <summary>
		/// IFELanguage&lt;/2&gt;
		/// </summary>
		private object _instance;

		/// <summary>
		/// IFELanguage/IFELanguage2インスタンス
		/// </summary>
		private IFELanguage felang;

		/// <summary>
		/// IFELanguageのバージョン(IFELanguage=1, IFELanguage2=2)
		/// </summary>
		private int _version;

		/// <summary>
		/// <code>IFELanguage2.GetMorphInfo</code>で用いるために、前回の呼びだし文字列を記録しておく
		/// </summary>
		private string LastMorphInput = null;

		//-------------------------------------------------------------------

		public ImeService() {
			// Attach throws NotSupportedException when no instance is created, so Open below is
			// only reached with a usable IFELanguage.
			Attach(MsIme.CreateInstance());
			felang.Open();
		}

		//-------------------------------------------------------------------

		/// <summary>IFELanguageインスタンスを解放する</summary>
		public void Dispose() {
			Detach();
		}

		//-------------------------------------------------------------------

		/// <summary>IFELanguageインスタンスを保持する</summary>
		private void Attach(object instance) {
			if (instance == null) {
				throw new NotSupportedException();
			}
			// Detach runs first so that re-attaching closes and releases any earlier COM object
			// before the field is overwritten.
			Detach();
			_instance = instance;
			// IFELanguage2 is tried first; only that version makes GetMorphInfo usable, and
			// _version records which one matched.
			if ((felang = _instance as IFELanguage2) != null) {
				_version = 2;
			} else if ((felang = _instance as IFELanguage) != null) {
				_version = 1;
			} else {
				throw new NotSupportedException("IFELanguage not supported");
			}
		}

		//-------------------------------------------------------------------

		/// <summary>IFELanguageインスタンスを削除する</summary>
		private void Detach() {
			// felang and _instance can be two separate wrappers around the same COM object, so
			// each is released on its own; Close comes before release because the object must
			// still be alive to take it. A managed stand-in is no COM object and is not released.
			if (felang != null) {
				felang.Close();
				if (Marshal.IsComObject(felang))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(felang);
				felang = null;
			}
			if (_instance != null) {
				if (Marshal.IsComObject(_instance))
					System.Runtime.InteropServices.Marshal.ReleaseComObject(_instance);
				_instance = null;
			}
		}

		//-------------------------------------------------------------------

		/// <summary>
		/// 処理結果のHRESULTからIFELanguageインタフェース呼びだし
		/// 処理中に発生した例外をマネージドスペースにおける例外に変換する
		/// </summary>
		/// <param name="hr">処理結果</param>
		private void ThrowException(HRESULT hr) {
			switch (hr) {
				// S_FALSE leaves the switch and is turned into an exception below; S_OK and
				// E_NOT_SUFFICIENT_BUFFER return without throwing.
				case HRESULT.S_FALSE:
					break;
				case HRESULT.S_OK:
				case HRESULT.E_NOT_SUFFICIENT_BUFFER:
					return;
				default:
					if (hr == HRESULT.SCRIPT_E_OVERFLOW) {
						// MS-IMEは、GetMorphResult/GetPhonetic/GetJMorphResultの最大入力数が
						// 制限されているので、そのときは専用の例外を投げる
						throw new InputTooLongException();
					}
				break;
			}
			// COMExceptionを投げる
			Marshal.ThrowExceptionForHR((int)hr);
			// ThrowExceptionForHRが例外を投げなかった場合
			throw new COMException("GerMorphResult", (int)hr);
		}

		/// <summary>入力された「かな/カナ文字列」を「かな/カナ文字列」へ変換する</summary>
		public string GetPhonetic(string value) {
			return felang.GetPhonetic(value, 1, -1);
		}

		/// <summary>入力された「かな/カナ文字列」から指定範囲の「かな/カナ文字列」へ変換する</summary>
		/// <param name="value">入力文字列</param>
		/// <param name="index">変換開始インデクス</param>
		/// <param name="length">変換する文字数</param>
		public string GetPhonetic(string value, int index, int length) {
			// index must lie inside the string, so an empty value always fails here; length may
			// not run past the end of the string.
			if (index < 0 || value.Length <= index) {
				throw new ArgumentOutOfRangeException("index");
			} else if (length < 0 || value.Length - index < length) {
				throw new ArgumentOutOfRangeException("length");
			}
			// index is zero-based; IFELanguage.GetPhonetic starts at 1.
			return felang.GetPhonetic(value, index + 1, length);
		}

		/// <summary>
		/// 入力された「かな/カナ文字列」を形態素解析する
		/// </summary>
		/// <param name="value">入力文字列、
		/// nullを指定すると継続して処理をする</param>
		/// <remarks>
		/// MS-IMEの制限で入力文字列の長さには上限がある。
		/// このメソッドの戻り値がnullのときは、これ以上、処理をしないように。
		/// 継続して処理をする場合は、valueにnullを指定して呼びだしていく。
		/// </remarks>
		public MorphInfo GetMorphInfo(string value) {
			if (_version < 2) {
				throw new NotSupportedException();
			}
			MsIme.Request request = MsIme.Request.Convert;
			MsIme.Mode mode = MsIme.Mode.None;
			int length = 0;
			// A non-null value starts a new analysis and is remembered for MorphInfo; null
			// continues the last one and is allowed only while it is still remembered.
			if (value != null) {
				length = value.Length;
				LastMorphInput = value;
			} else if (!HasMoreMorphInfoCandidates) {
				throw new InvalidOperationException();
			}
			IntPtr result = IntPtr.Zero;
			HRESULT hr = felang.GetMorphResult(request, mode, length, value, IntPtr.Zero, out result);
			try {
				// E_NOT_SUFFICIENT_BUFFER marks the end of the results: the remembered input is
				// cleared, null is returned, and any further null call throws
				// InvalidOperationException.
				if (hr == HRESULT.E_NOT_SUFFICIENT_BUFFER) {
					LastMorphInput = null;
					return null;
				}
				ThrowException(hr);
				if (result == IntPtr.Zero) {
					throw new ArgumentNullException("GetMorphResult");
				}
				// The native structure is read into MORRSLT before the finally block frees its
				// memory.
				MsIme.MORRSLT morph = MsIme.MORRSLT.FromPointer(result);
				return new MorphInfo(LastMorphInput, morph);
			} finally {
				if (result != IntPtr.Zero) {
					Marshal.FreeCoTaskMem(result);
				}
			}
		}

		public MorphInfo GetNextMorphInfo() {
			return GetMorphInfo(null);
		}

		/// <summary>
		/// <code>IFELanguage2.GetMorphInfo</code>で得られる形態素解析結果が
		/// まだ残っているか？
		/// </summary>
		private bool HasMoreMorphInfoCandidates {
			get { return LastMorphInput != null; }
		}
	}

	/// <summary>
	/// IFELanguage2.GetMorphInfo/GetPhonetic/GetJMorphResultメソッドの処理途中で、
	/// 入力文字数の制限を越えると、このExceptionが発生する
	/// </summary>
	public class InputTooLongException : ApplicationException {
		public InputTooLongException() {
		}
	}
}
