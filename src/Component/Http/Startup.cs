/*
 * Registers the serializer and the HTTP manager as container singletons, so every resolver shares
 * one HttpManager and therefore one HttpClient; Configure does nothing with the provider.
 */
using System;
using Component.Http.Services.Contracts;
using Component.Http.Services.HttpManager;
using Microsoft.Extensions.DependencyInjection;

namespace Component.Http
{
    public static class Startup
    {
        public static void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<ISerializationService, SerializationService>();
            services.AddSingleton<IHttpManager, Services.HttpManager.HttpManager>();
        }
        
        public static void Configure(IServiceProvider serviceProvider)
        {
        }
    }
}
