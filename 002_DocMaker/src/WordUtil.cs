/*
 * Drives Microsoft Word through COM. One Word application is started on first use, checked for
 * version 9 or later, and kept in a static field until Quit releases it. The document helpers
 * create, open and close documents on that instance, and ReplaceSpecial runs Word's Find through
 * late binding on the current selection. InstallStartup copies an add-in file into Word's startup
 * folder or, when the file is already there, removes it, and quits Word afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObvaDex;
using System.Diagnostics;

namespace DocMaker
{
    /// <summary>
    /// Microsoft Wordを扱うユーティリティクラスです。
    /// </summary>
    public class WordUtil
    {
        //Word.Application を返す。
        private static Word.Application WordApplication
        {
            get
            {
                // If CreateApplication throws, _app stays null, so the next access tries to start
                // Word again.
                if( _app == null ) {
                    _app = CreateApplication();
                }
                return _app;
            }
        }

        /// <summary>
        /// WordApplication を Quit させます。
        /// </summary>
        public static void Quit()
        {
            // Quit(null) returns at once, so this is harmless before Word was ever started;
            // clearing _app makes the next WordApplication access start a new instance.
            Quit(_app);
            _app = null;
        }
        
        /// <summary>
        /// WordApplication のオブジェクトを取得します。
        /// </summary>
        private static Word.Application CreateApplication()
        {
            // Any failure, including the WordNotFoundException from CheckWordVersion, is wrapped
            // in a new WordNotFoundException carrying the original message and its HRESULT as hex.
            try {
                //Word オブジェクトを取得。例外はここで発生するはず。
                Word.Application wordapp = new Word.ApplicationClass();

                //バージョンをチェック。
                CheckWordVersion(wordapp);

                //Word のオブジェクトを返す。
                return wordapp;
            }
            catch( Exception ex ) {
                //例外を発生。
                throw new WordNotFoundException(Resources.Format("WordNotFound", ex.Message, Marshal.GetHRForException(ex).ToString("X")), ex);
            }
        }

        /// <summary>
        /// Worddのバージョンをチェックします。
        /// </summary>
        private static void CheckWordVersion(Word.Application wordapp)
        {
            // The version is recorded before any check, so it is kept even when the check is
            // skipped or fails.
            string version = wordapp.Version;
            //バージョンを登録。
            AppMessage.Versions["Word"] = version;

            //スペースキーがあればバージョンチェックをスキップ。
            if( Application2.IsHiddenKeyPressed ) {
                return;
            }

            // v stays null when the string cannot be parsed as a Version; "8.0" parses but has
            // Major 8 and is rejected, "11.0" passes, and an unparsable string is rejected as
            // well.
            Version v = null;
            try {
                v = new Version(version);
            }
            catch {
            }

            //バージョン9以上。
            if( v == null || v.Major < 9 ) {
                //Wordを終了。
                Quit(wordapp);
                
                //例外を発生。
                throw new WordNotFoundException(Resources.Format("WordBadVersion", version));
            }
        }

        /// <summary>
        /// Wordアプリケーションを終了させます。
        /// </summary>
        private static void Quit(Word.Application wordapp)
        {
            // A null instance is skipped, which lets the public Quit run when Word was never
            // started.
            if( wordapp == null ) {
                return;
            }

            // Errors from Word's own Quit are swallowed so the COM reference is still released in
            // finally.
            try {
                object save = Word.WdSaveOptions.wdDoNotSaveChanges;
                object missing = System.Reflection.Missing.Value;
                // wdDoNotSaveChanges makes Word exit without prompting and discards unsaved
                // changes in any document still open.
                wordapp.Quit(ref save, ref missing, ref missing);
            }
            catch( Exception ) {
            }
            finally {
                if( Marshal.IsComObject(wordapp) ) Marshal.ReleaseComObject(wordapp);
            }
        }

        /// <summary>
        /// ドキュメントを作成します。
        /// </summary>
        public static Word.Document CreateDocument()
        {
            // With a null template the document is based on Word's Normal template.
            return CreateDocument(null);
        }

        /// <summary>
        /// テンプレートからドキュメントを作成します。
        /// </summary>
        public static Word.Document CreateDocument(string template)
        {
            // The Documents collection is released in finally, while the returned Document stays
            // with the caller, who is expected to pass it to Close.
            Word.Documents docs = WordApplication.Documents;
            try {
                // A null or blank template is passed as missing, so Word bases the document on Normal.
                object missing = Missing.Value;
                // A template of only spaces counts as blank.
                object templ = (template == null || template.Trim() == "") ? missing : template;
                object visible = true;
                return docs.Add(ref templ, ref missing, ref missing, ref visible);
            }
            finally {
                if( Marshal.IsComObject(docs) ) Marshal.ReleaseComObject(docs);
            }
        }

        /// <summary>
        /// ドキュメントを開きます。
        /// </summary>
        public static Word.Document OpenDocument(string path)
        {
            Word.Documents docs = WordApplication.Documents;
            try {
                //ドキュメントを開いて返す。
                object missing = Missing.Value;
                // The same true value is passed as ReadOnly and as the last (Visible) argument,
                // and false as AddToRecentFiles.
                object readOnly = true;
                object file = path;
                object attached = false;
                return docs.Open(
                    ref file, ref missing, ref readOnly, ref attached, 
                    ref missing, ref missing, ref missing, ref missing, 
                    ref missing, ref missing, ref missing, 
                    ref readOnly );
            }
            finally {
                if( Marshal.IsComObject(docs) ) Marshal.ReleaseComObject(docs);
            }
        }

        /// <summary>
        /// ドキュメントを閉じます。
        /// </summary>
        public static void Close(Word.Document worddoc, bool fSaveChanges)
        {
            //アクティブにしないと閉じないことがある。
            worddoc.Activate();
            // fSaveChanges picks between saving and discarding changes on close.
            object save = fSaveChanges ? Word.WdSaveOptions.wdSaveChanges : Word.WdSaveOptions.wdDoNotSaveChanges;
            object missing = System.Reflection.Missing.Value;
            worddoc.Close(ref save, ref missing, ref missing);
            // The document's COM reference is released here, so the caller must not use worddoc
            // after this call.
            if( Marshal.IsComObject(worddoc) ) Marshal.ReleaseComObject(worddoc);
        }

        /// <summary>
        /// ^t、^l の文字列（＝制御コード）を含む文字列を検索します。
        /// 見つかったときは、rng をその範囲にする。
        /// </summary>
        public static bool FindSpecial(Word.Range rng, string find)
        {
            // A null replacement makes ReplaceSpecial search only; on a match rng is moved onto
            // the found text.
            return ReplaceSpecial(rng, find, null);
        }

        /// <summary>
        /// ^t、^l の文字列（＝制御コード）を含む文字列を検索して置換します。
        /// 置換するとき、Replacement.TextRetainedFormatting を true にしないと、
        /// Replacement.Text の ^t, ^l が文字として置換されてしまう。^p は置換できる。
        /// そこで Replacement.Text を空にしてフォーマットの設定をした後 Replacement.Text に
        /// ^t, ^l を含むテキストを設定するように工夫が必要。
        /// rng の範囲があるときは、その範囲を返す。
        /// </summary>
        public static bool ReplaceSpecial(Word.Range rng, string findText, string replaceWith)
        {
            // Find works on the Selection, so rng is selected first; this changes the selection in
            // Word's window.
            rng.Select();
            Word.Application app = rng.Application;
            Word.Selection selection = app.Selection;
            // The Find and Replacement objects are driven by reflection, so every property and
            // method below is called through InvokeMember.
            object findObject = selection.Find;
            Type find = findObject.GetType();
            object replaceObject = (Word.Replacement)find.InvokeMember("Replacement", BindingFlags.GetProperty, null, findObject, null);
            Type replacement = replaceObject.GetType();
            object missing;
            object[] oReplaceParam;
            try {
                missing = Type.Missing;
                // Find.Execute takes 15 optional arguments; all stay missing so the properties set
                // below are used, and index 10 is the Replace argument.
                oReplaceParam = new object[15] { missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing };
                find.InvokeMember("ClearFormatting", BindingFlags.InvokeMethod, null, findObject, null);
                find.InvokeMember("Text", BindingFlags.SetProperty, null, findObject, new Object[] { findText });
                if( replaceWith != null ) {
                    replacement.InvokeMember("ClearFormatting", BindingFlags.InvokeMethod, null, replaceObject, null);
                    replacement.InvokeMember("Text", BindingFlags.SetProperty, null, replaceObject, new Object[] { replaceWith });
                    // wdReplaceOne replaces only the first match found.
                    oReplaceParam[10] = Word.WdReplace.wdReplaceOne; //ここがポイント。
                }
                else {
                    // In search-only mode the replacement text is emptied and Replace stays
                    // missing, so Execute only looks for the text.
                    replacement.InvokeMember("Text", BindingFlags.SetProperty, null, replaceObject, new Object[] { "" });
                    oReplaceParam[10] = Type.Missing;
                }
                find.InvokeMember("Forward", BindingFlags.SetProperty, null, findObject, new Object[] { true });
                // wdFindStop keeps the search from wrapping around to the start once it reaches
                // the end.
                find.InvokeMember("Wrap", BindingFlags.SetProperty, null, findObject, new Object[] { Word.WdFindWrap.wdFindStop });
                // Find settings persist on Word's shared Find object, so each option is reset to
                // false to keep settings from earlier searches from changing the result.
                foreach( string name in new string[] { "Format", "MatchCase", "MatchWholeWord", "MatchByte", "MatchAllWordForms", "MatchSoundsLike", "MatchWildcards", "MatchFuzzy" } ) {
                    find.InvokeMember(name, BindingFlags.SetProperty, null, findObject, new Object[] { false });
                }
                bool fFound = (bool)find.InvokeMember("Execute", BindingFlags.InvokeMethod, null, findObject, oReplaceParam);
                // After a successful Execute the selection covers the match or its replacement,
                // and rng is moved onto it; rng is reset to the selection even when nothing was
                // found.
                rng.SetRange(selection.Start, selection.End);
                return fFound;
            }
            finally {
                if( Marshal.IsComObject(replaceObject) ) Marshal.ReleaseComObject(replaceObject);
                if( Marshal.IsComObject(findObject) ) Marshal.ReleaseComObject(findObject);
                if( Marshal.IsComObject(selection) ) Marshal.ReleaseComObject(selection);
                if( Marshal.IsComObject(app) ) Marshal.ReleaseComObject(app);
            }
        }
        
        /// <summary>
        /// アドインを起動時に開始させる設定をします。
        /// </summary>
        public static void InstallStartup(IWin32Window owner, string name)
        {
            // Errors are reported to the user instead of thrown, and Word is quit in finally on
            // every path, so _app is null afterwards.
            try {
                InstallStartup(owner, WordApplication, name);
            }
            catch( Exception ex ) {
                Application2.ShowError(owner, Resources.GetString("WordAddinSetupFail"), ex);
            }
            finally {
                //Wordを終了させる。
                Quit();
            }
        }

        /// <summary>
        /// アドインを起動時に開始させる設定をします。
        /// </summary>
        private static void InstallStartup(IWin32Window owner, Word.Application wordapp, string name)
        {
            // Holding the hidden key opens the startup folder in the file manager and installs or removes
            // nothing.
            string startup = wordapp.StartupPath; //Wordのスタートアップフォルダパスを取得。

            //スペースキーがあったら。
            if( Application2.IsHiddenKeyPressed ) {
                // The folder path is wrapped in double quotes so a path containing spaces reaches
                // xdg-open as one argument.
                Process.Start("xdg-open", "\"" + startup + "\"");
                return;
            }

            // Whether a file of this name already exists in the startup folder decides between the
            // removal branch and the install branch.
            string dst = Path.Combine(startup, name); //ファイルのコピー先パス。
            if( File.Exists(dst) ) {
                //"（1）すでにアドインが存在します。再インストールしますか？（2）アドインを削除しますか？"
                if( MessageBox.Show(Resources.Format("WordAddinAlreadySetup", name), Application2.Title, 
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK ) {
                    //アドイン削除。
                    DeleteAddin(wordapp, dst);
                    // DeleteAddin has already unregistered the add-in from Word; a read-only file
                    // would make File.Delete throw, so that attribute is cleared first while the
                    // others are kept.
                    try {
                        //ファイル削除。
                        FileAttributes attr = File.GetAttributes(dst);
                        if( (attr & FileAttributes.ReadOnly) != 0 ) {
                            File.SetAttributes(dst, attr & ~FileAttributes.ReadOnly);
                        }
                        File.Delete(dst);
                    }
                    catch( Exception ex ) {
                        Application2.ShowError(owner, Resources.GetString("WordAddinRemoveFail"), ex);
                        // Returning here skips the removal-done message after the error has been
                        // shown.
                        return;
                    }
                    //アドイン削除完了。
                    MessageBox.Show(owner, Resources.GetString("WordAddinRemoveDone"), Application2.Title);
                }
            }
            else {
                // Application.StartupPath is the folder of the running executable, where the
                // add-in file is expected.
                string src = Application.StartupPath; //ファイルのスタートアップフォルダパスを取得。
                string srcfile = Path.Combine(src, name); //ファイルのコピー元パス。
                //ファイルがなければ。
                if( !File.Exists(srcfile) ) {
                    MessageBox.Show(owner, Resources.Format("WordAddinNotFound", name), Application2.Title, 
                        MessageBoxButtons.OK, MessageBoxIcon.Error );                    return;
                }

                //"（1）アドインを起動時に開始させる設定をします。（2）インストールしてもよろしいですか？"
                if( MessageBox.Show(Resources.Format("WordAddinSetupConfirm", name), Application2.Title, 
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK ) {
                    try {
                        // File.Copy without overwrite throws if dst exists; the branch is only
                        // reached after File.Exists found no file there.
                        File.Copy(srcfile, dst);
                    }
                    catch( Exception ex ) {
                        Application2.ShowError(owner, Resources.GetString("WordAddinSetupFail"), ex);
                        return;
                    }
                    //"インストール完了"
                    MessageBox.Show(owner, Resources.GetString("WordAddinSetupDone"), Application2.Title);
                }
            }
        }

        //addinPath で指定するパスでアドインを検索して見つけたら削除する。
        private static void DeleteAddin(Word.Application wordapp, string addinPath)
        {
            // Each loaded add-in's folder and name are joined and compared with addinPath ignoring
            // case; every match is deleted, not just the first.
            Word.AddIns addins = wordapp.AddIns;
            foreach( Word.AddIn addin in addins ) {
                string path = Path.Combine(addin.Path, addin.Name);
                if( String.Compare(path, addinPath, true) == 0 ) {
                    addin.Delete();
                }
                // Each AddIn is released inside the loop once it has been checked.
                if( Marshal.IsComObject(addin) ) Marshal.ReleaseComObject(addin);
            }
            if( Marshal.IsComObject(addins) ) Marshal.ReleaseComObject(addins);
        }

        #region WordNotFoundException 例外
        /// <summary>
        /// ユーザーがキャプチャを開始し、Wordが見つからない時にスローされます。
        /// </summary>
        public class WordNotFoundException : ApplicationException
        {
            public WordNotFoundException(string msg, Exception err) : base(msg, err) {}
            public WordNotFoundException(string msg) : base(msg) {}
        }
        #endregion

        /// <summary>
        /// Shared by all static members; null until WordApplication first starts Word and again
        /// after Quit.
        /// </summary>
        private static Word.Application _app;
    }
}
