using System;

namespace NorneRio.Internet {
						/// <summary>
						/// Reports web errors as exceptions that carry only a message.
						/// </summary>
						public class InternetException : Exception {
														#region Constructors and finalizers

														public InternetException(string message) : base(message) {
														}

														#endregion
						}
}
