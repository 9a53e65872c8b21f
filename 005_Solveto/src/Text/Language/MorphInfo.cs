/*
 * Wraps one morphological analysis result, made of the input string and the MORRSLT it produced,
 * and splits it into one WordInfo per WDD entry. Each WordInfo cuts its own input, result and
 * reading text out of the whole texts held by its MorphInfo, so _input and _result must be set
 * before the words are built.
 */
using System;
using Solveto.Win32;

namespace Solveto.Text.Language {
	/// <summary>
	/// IFELanguage2.GetMorphInfoで得られる情報
	/// </summary>
	public class MorphInfo {
		private string _input;
		private MsIme.MORRSLT _result;
		public readonly WordInfo[] WordInfo;

		internal MorphInfo(string input, MsIme.MORRSLT result) {
			_input = input;
			_result = result;
			MsIme.WDD[] wordInfo = result.GetWDD();
			this.WordInfo = new WordInfo[wordInfo.Length];
			// The map from reading positions to input positions is computed once and shared by
			// every word, which needs it to find its span of the original input.
			int[] readingToInput = result.GetIndexFromReadingToInput();
			for (int i = 0; i < wordInfo.Length; i++) {
				this.WordInfo[i] = new Text.Language.WordInfo(this, wordInfo[i], readingToInput);
			}
		}

		public string InputText {
			get { return _input; }
		}

		public string ResultText {
			get { return _result.pwchOutput; }
		}

		public string ReadingText {
			get { return _result.pwchRead; }
		}
	}

	/// <summary>単語情報</summary>
	public class WordInfo {
		public readonly MorphInfo MorphInfo;
		private readonly MsIme.WDD WDD;
		public readonly string InputText, ResultText, ReadingText;

		internal WordInfo(MorphInfo morph, MsIme.WDD wdd, int[] readingToInput) {
			MorphInfo = morph;
			WDD = wdd;
			InputText = WDD.GetInputText(MorphInfo.InputText, readingToInput);
			ResultText = WDD.GetResultText(MorphInfo.ResultText);
			ReadingText = WDD.GetReadingText(MorphInfo.ReadingText);
		}

		public override string ToString() {
			return InputText + " -> " + ResultText + " [" + ReadingText + "] "
				+ WDD.nPos + " / " + WDD.Flags + " (0x" + ((ushort)WDD.Flags).ToString("X") + ")";
		}
	}
}
