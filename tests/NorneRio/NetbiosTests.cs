/*
 * Checks the NetBIOS adapter list. After reversing, sorting with CompareByLanaNumber must give
 * strictly rising LANA numbers, and every address must be six bytes long. Comparing two strings
 * must throw NullReferenceException.
 */
using System;
using System.Collections;
using Xunit;
using global::NorneRio.Netbios;

namespace DocMaker.Tests.NorneRio
{
	public class NetbiosTests
	{
		[Fact]
		public void AdaptersSortByLanaNumber()
		{
			ArrayList adapters = new ArrayList(Adapter.GetAdapters());
			adapters.Reverse();
			adapters.Sort(new CompareByLanaNumber());
			// Strict less-than also requires that no two adapters share a LANA number.
			for (int i = 1; i < adapters.Count; i++)
				Assert.True(((Adapter)adapters[i - 1]).LanaNumber < ((Adapter)adapters[i]).LanaNumber);
			foreach (Adapter a in adapters)
				Assert.Equal(6, a.Address.Length);
		}

		[Fact]
		public void ComparingSomethingElseThrows()
		{
			Assert.Throws<NullReferenceException>(() => new CompareByLanaNumber().Compare("eth0", "eth1"));
		}
	}
}
