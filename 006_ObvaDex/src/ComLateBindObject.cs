using System;

namespace ObvaDex {
	/// <summary>
	/// System.Type と COM オブジェクト(System.Object)のペアを保存する。
	/// </summary>
	/// <example>
	/// <code>
	/// using System;
	/// using System.IO;
	/// using System.Runtime.InteropServices;
	/// using System.Text;
	/// using ObvaDex;
	/// 
	/// namespace TestComLateBindObject {
	/// 	class Class1 {
	/// 		[STAThread]
	/// 		static void Main(string[] args) {
	/// 			ComLateBindObject com_excel = new ComLateBindObject("Excel.Application");
	///    			com_excel.InvokeMethod("NewWorkbook");
	///    			com_excel.PutRefProperty("Range", "A1", "A2");
	///
	///    			CSVOpen(com_excel.WrappedObject);
	/// 		}
	/// 		static void CSVOpen(object excel) {
	///    			ComLateBindObject com_excel = new ComLateBindObject(excel);
	///    			com_excel.InvokeMethod("OpenText", @"c:\temp\data.csv");
	/// 		}
	/// 	}
	/// }
	/// </code>
	/// </example>
	public class ComLateBindObject : IDisposable {
		/// <summary>
		/// Attach sets _object and _type together. Release clears only _object, and IsAttached
		/// tests only _object.
		/// </summary>
		protected object _object;
		protected Type _type;

		/// <summary>
		///	ComLateBindObject オブジェクトを初期化する。
		/// しかし、オブジェクトはまだ何も紐づけられていない(WrappedObject==null)。
		/// 紐づけるにはオブジェクトを作成するか別のインスタンスからコピーするか好みで選んでくれ私は知らん。
		/// </summary>
		public ComLateBindObject() {
		}
		/// <summary>
		///	ComLateBindObject オブジェクトを初期化する。
		/// オブジェクトをすぐに紐づけた状態にする。
		/// 別のインスタンスからコピーするにはこのコンストラクタを使用する。
		/// </summary>
		/// <param name="comObject">COM インスタンス。</param>
		public ComLateBindObject(object comObject) {
			Attach(comObject);
		}
		/// <summary>
		/// ComLateBindObject
		/// </summary>
		public ComLateBindObject(string progId) {
			AttachFromProgId(progId);
		}

		/// <summary>
		/// Dispose.
		/// デストラクタでやっつけると、後始末に影響出るかもしれないから
		/// Dispose() を使用してくれ。
		/// </summary>
		public virtual void Dispose() {
			// There is no finalizer, so the COM reference is released only here or by a later
			// Attach or Release.
			ReleaseIfAttached();
		}

		/// <summary>
		/// 指定したインスタンスを ComLateBindObject で使用できるようにする。
		/// もともと既に何かのオブジェクトが紐づけられていた場合は、
		/// それを Marshal.ReleaseComObject() してから紐づける。
		/// 
		/// ＜注意＞
		/// (C#の機能で)ComLateBindObject.Dispose() が走って内部で
		/// ReleaseComObject() してしまうので、呼出し側では Marshal.ReleaseComObject()
		/// を実行しないように。
		/// </summary>
		/// <param name="comObject">使用する COM オブジェクトのインスタンス。</param>
		public virtual void Attach(object comObject) {
			ReleaseIfAttached();
			// A null argument leaves the wrapper detached, because the previous object has already
			// been released.
			if (comObject == null) {
				return;
			}
			_object = comObject;
			_type = comObject.GetType();
		}

		/// <summary>
		/// ProgID 文字列から、Type オブジェクトを取得し、
		/// インスタンスを Activator.CreateInstance() で生成して保存する。
		/// </summary>
		/// <param name="progId">ProgId 文字列。</param>
		public void AttachFromProgId(string progId) {
			// The old object is released before the lookup, so a failed lookup or creation leaves
			// the wrapper detached rather than still holding it.
			ReleaseIfAttached();
			// 登録されていない ProgID のときは例外を発生させる。
			Type type = Type.GetTypeFromProgID(progId, true);
			Attach(Activator.CreateInstance(type));
		}

		/// <summary>
		/// 保存している COM インスタンスを ReleaseComObject し、開放する。
		/// </summary>
		public virtual void Release() {
			// Passing the field by ref lets ReleaseComObject null it. That is what turns
			// IsAttached false and makes a second Release do nothing.
			ReleaseComObject(ref _object);
		}
		public void ReleaseIfAttached() {
			if (IsAttached) {
				Release();
			}
		}

		/// <summary>
		/// ターゲットの COM オブジェクト Instnace を取得する。
		/// </summary>
		public object WrappedObject {
			get { return _object; }
		}
		/// <summary>
		/// ComLateBindObject にインスタンスが紐づけられているか。
		/// もし false だったら、紐づけられているインスタンスは無いとゆー意味なので
		/// Attach() してくだされ。
		/// </summary>
		public bool IsAttached {
			get { return null != _object; }
		}


		/// <summary>
		/// COM オブジェクトを ReleaseComObject するついでに、
		/// null を設定する。
		/// </summary>
		public static void ReleaseComObject(ref object obj) {
			if (obj != null) {
				// A managed object (not COM) has nothing to release.
				if (System.Runtime.InteropServices.Marshal.IsComObject( obj ))
					System.Runtime.InteropServices.Marshal.ReleaseComObject( obj );
				obj = null;
			}
		}


		/// <summary>
		/// ComLateBindObject.WrappedObject オブジェクトの方法を呼び出します。
		/// </summary>
		/// <param name="name">方法の名前。</param>
		/// <param name="args">方法のパラメータ引数リスト。
		/// params を使用すると、配列の1つの要素ずつを引数に入れて配列として取得できる。</param>
		public object InvokeMethod(string name, params object[] args) {
			// The member is resolved by name at run time. An unknown member or a wrong argument
			// count only fails here, as an exception from InvokeMember.
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			return _type.InvokeMember(name, 
				System.Reflection.BindingFlags.InvokeMethod,
				null,
				_object,
				args);
		}

		/// <summary>
		/// ComLateBindObject.WrappedObject オブジェクトの方法を呼び出します。
		/// 引数を ref 指定で1個だけ渡す。
		/// </summary>
		/// <param name="name">方法の名前。</param>
		/// <param name="arg">方法のパラメータ引数(１個)。</param>
		public object InvokeMethod(string name, ref object arg) {
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			// The argument is marked by-ref, and the value the method writes back is returned in arg.
			object[] args = new object[1]{arg};
			System.Reflection.ParameterModifier byRef = new System.Reflection.ParameterModifier(1);
			byRef[0] = true;
			object result = _type.InvokeMember(name, 
				System.Reflection.BindingFlags.InvokeMethod,
				null,
				_object,
				args,
				new System.Reflection.ParameterModifier[1]{byRef},
				null,
				null);
			arg = args[0];
			return result;
		}

		/// <summary>
		/// ComLateBindObject.WrappedObject オブジェクトのプロパティを取得する。
		/// </summary>
		/// <param name="name">プロパティの名前。</param>
		/// <param name="args">プロパティを得るのに必要な引数リスト。
		/// params を指定していれば、配列にしたものを配列一個ごとの値で展開して引数として呼び出してくれる。</param>
		public object GetProperty(string name, params object[] args) {
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			return _type.InvokeMember(name,
				System.Reflection.BindingFlags.GetProperty,
				null,
				_object,
				args);
		}
		/// <summary>
		/// COM のプロパティを設定する。
		/// </summary>
		public void SetProperty(string name, params object[] args) {
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			// For COM objects, SetProperty lets the binder choose between a plain put and a
			// put-by-reference. PutProperty and PutRefProperty force one of them.
			_type.InvokeMember(name,
				System.Reflection.BindingFlags.SetProperty,
				null,
				_object,
				args);
		}
		/// <summary>
		/// Enum 型のプロパティを、Enum の値の名前(string)から設定する。
		/// </summary>
		public void SetPropertyEnum(string name, Type enumType, string valueName) {
			// Enum.Parse matches the name case-sensitively and throws ArgumentException for a name
			// not defined in enumType.
			object enumValue = System.Enum.Parse(enumType, valueName);
			this.SetProperty(name, enumValue);
		}
		/// <summary>
		/// COM のプロパティを設定する。
		/// </summary>
		public void PutProperty(string name, params object[] args) {
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			_type.InvokeMember(name, 
				System.Reflection.BindingFlags.PutDispProperty, 
				null,
				_object,
				args);
		}
		/// <summary>
		/// COM の参照型（ref*）のプロパティを設定する。
		/// </summary>
		public void PutRefProperty(string name, params object[] args) {
			if (!IsAttached) {
				throw new System.NullReferenceException("ComLateBindObject is already released");
			}
			// PutRefDispProperty assigns an object reference to the property rather than a value.
			_type.InvokeMember(name, 
				System.Reflection.BindingFlags.PutRefDispProperty,
				null,
				_object,
				args);
		}
	}
}
