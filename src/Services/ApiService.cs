/*
 * Builds Refit clients for the interface T. Each one sits on a new HttpClient with the given base
 * address, and its handler chain is a Fusillade rate-limiting handler wrapped around a native
 * handler at a chosen priority. GetApi picks that priority, and both its default and any unlisted
 * value give UserInitiated.
 */
using System;
using System.Net.Http;
using Fusillade;
using ModernHttpClient;
using Refit;

using Config = CalvoLia.Config;

namespace CalvoLia.Services
{
    public class ApiService<T>:IApiService<T>
    {
			
		private readonly Func<HttpMessageHandler, T> createClient;

		public ApiService(string apiBaseAddress)
		{
			createClient = messageHandler => RestService.For<T>(new HttpClient(messageHandler) {
				BaseAddress = new Uri(apiBaseAddress)
			});
		}

		/// <summary>
		/// Each read makes a new Lazy and takes its Value at once, so every GetApi call builds a
		/// new client.
		/// </summary>
		private T Background => new Lazy<T>(() => createClient(new RateLimitedHttpMessageHandler(new NativeMessageHandler(), Priority.Background))).Value;

		private T UserInitiated => new Lazy<T>(()=> createClient(new RateLimitedHttpMessageHandler(new NativeMessageHandler(), Priority.UserInitiated))).Value;
		
		private T Speculative => new Lazy<T>(()=> createClient(new RateLimitedHttpMessageHandler(new NativeMessageHandler(), Priority.Speculative))).Value;


		public T GetApi(Priority priority = Priority.UserInitiated)
		{
			switch (priority)
			{
				case Priority.Background:
					return Background;
				case Priority.UserInitiated:
					return UserInitiated;
				case Priority.Speculative:
					return Speculative;
				default:
					return UserInitiated;
			}
		}
	}
	}
