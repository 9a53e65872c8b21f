using System.Collections;

namespace NorneRio.Netbios {
						/// <summary>
						/// Comparer by lana number.
						/// </summary>
						public class CompareByLanaNumber : IComparer {
							/// <summary>
							/// Adapters are sorted ascending by LanaNumber. Arguments that are not
							/// Adapter become null, and reading LanaNumber on them throws.
							/// </summary>
							public virtual int Compare(object x, object y) {
								Adapter aX = x as Adapter;
								Adapter aY = y as Adapter;
								return aX.LanaNumber - aY.LanaNumber;
							}
						}
}
