using System;

namespace NorneRio {
						public class FpControl {
														#region Public methods

														/// <summary>
														/// Returns the control word as it is after the change,
														/// as the CRT's _controlfp does.
														/// </summary>
														public static uint Set(uint value, uint mask) {
																			uint controlWord;

																			try {
																											controlWord = Module._controlfp71(value, mask);
																			} catch (DllNotFoundException) {
																											controlWord = Module._controlfp70(value, mask);
																			}

																			return controlWord;
														}

														/// <summary>
														/// Because the mask is 0xFFFFF, every masked bit is
														/// overwritten with the fixed value 0x9001F.
														/// </summary>
														public static uint Reset() {
																			return FpControl.Set(
																											0x9001F,
																											0xFFFFF);
														}

														#endregion
						}
}
