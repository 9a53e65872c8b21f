using System;
using Solveto.Web.Mail;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	public class MailTests
	{
		[Fact]
		public void Rfc822DateWithLetterZoneParsesToUniversalTime()
		{
			DateTime d = DateTimeRfc822.Parse("Mon, 14 Dec 2026 10:00:00 EST").ToUniversalTime();
			Assert.Equal(new DateTime(2026, 12, 14, 15, 0, 0, DateTimeKind.Utc), d);
		}
	}
}
