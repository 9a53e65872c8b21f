using System;
using System.Drawing;

namespace NorneRio {
						public class RectUtil {
														#region Public methods

														/// <summary>
														/// Writes Left, Top, Right and Bottom as four ints at
														/// byte offsets 0, 4, 8 and 12. prc must point to at
														/// least 16 writable bytes.
														/// </summary>
														public static unsafe void CopyRect(tagRECT* prc, ref Rectangle rc) {
																			prc->left = rc.Left;
																			prc->top = rc.Top;
																			prc->right = rc.Right;
																			prc->bottom = rc.Bottom;
														}

						        /// <summary>
						        /// Performs the same writes as CopyRect.
						        /// </summary>
						        public static unsafe void ToNativeRect(tagRECT* prc, ref Rectangle rc) {
						            prc->left = rc.Left;
						            prc->top = rc.Top;
						            prc->right = rc.Right;
						            prc->bottom = rc.Bottom;
						        }

						        /// <summary>
						        /// Reads four ints in the order left, top, right, bottom. For
						        /// example, 10, 20, 110, 70 gives X=10, Y=20, Width=100, Height=50.
						        /// </summary>
						        public static unsafe Rectangle ConvertRect(tagRECT* prc) {
						            return Rectangle.FromLTRB(
						                prc->left,
						                prc->top,
						                prc->right,
						                prc->bottom);
						        }

						        /// <summary>
						        /// Performs the same reads as ConvertRect.
						        /// </summary>
						        public static unsafe Rectangle FromNativeRect(tagRECT* prc) {
						            return Rectangle.FromLTRB(
						                prc->left,
						                prc->top,
						                prc->right,
						                prc->bottom);
						        }

						        #endregion
						}
}
