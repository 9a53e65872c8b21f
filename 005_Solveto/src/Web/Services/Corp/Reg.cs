/*
 * Registration client whose endpoint comes from settings or from WebServerUrl plus
 * Regist/RegSvc.asmx, with the default proxy applied.
 */
using System;

namespace Solveto.Web.Services.Corp
{
	public class Reg : Solveto.RegSvc.RegSvc
	{
		public Reg()
		{
			String url = Redir.GetConfig( @"Solveto.RegSvc.Url", null );
			if ( url == null ) url = Redir.WebServerUrl + @"Regist/RegSvc.asmx";
			base.Url = url;

			Solveto.Net.DefaultProxy.Initialize( this );
		}
	}
}
