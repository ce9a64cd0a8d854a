using CalvoLia.Models;
using System;
using Xamarin.Essentials;

namespace CalvoLia.ViewModels
{
    public static class Utilidades
    {
		/// <summary>
		/// Reading Result blocks the caller until secure storage answers; any failure gives null.
		/// </summary>
		public static string ObtenerToken()
        {
			try
			{
				var _ = SecureStorage.GetAsync("token");	
				// Tests the task, not the stored value; a missing key still reaches Result.
				if (_ != null)
				{ 			
				return (_.Result);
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
				var _ = SecureStorage.GetAsync("llave");
				if (_ != null)
				{
					return (_.Result);
				}
				return null;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
		}
		/// <summary>
		/// Returns a Dominio with a null Id when nothing is stored, and null only if the read
		/// throws.
		/// </summary>
		public static Dominio ObtenerDominio()
		{
			try
			{
				var _ = SecureStorage.GetAsync("Dominio");
				Dominio dom = new Dominio();
				if (_ != null)
				{
					dom.Id = (_.Result);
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
