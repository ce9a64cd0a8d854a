/*
 * Reads values from secure storage synchronously for callers that cannot await: the token, the
 * value under "llave" and the stored domain wrapped in a Dominio. Each blocks on Result, and any
 * read failure is written to the console and returned as null.
 */
using CalvoLia.Models;
using System;
using Xamarin.Essentials;

namespace CalvoLia.ViewModels
{
    public static class Utilidades
    {
		public static string ObtenerToken()
        {
			try
			{
				var token = SecureStorage.GetAsync("token");	
				if (token != null)
				{ 			
				return (token.Result);
				}
				return null;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}		
		}
		public static string ObtenerLlave()
		{
			try
			{
				var llave = SecureStorage.GetAsync("llave");
				if (llave != null)
				{
					return (llave.Result);
				}
				return null;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
		}
		public static Dominio ObtenerDominio()
		{
			try
			{
				var dominio = SecureStorage.GetAsync("Dominio");
				Dominio dom = new Dominio();
				if (dominio != null)
				{
					// A missing key still yields a Dominio, whose Id is null because GetAsync
					// returns null for absent keys.
					dom.Id = (dominio.Result);
					return (dom);
				}
				return null;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
		}
	}
}
