/*
 * Starts the backend once for every test in the "app" collection, listening on loopback port 0 so
 * the system picks a free port. It then sets the API, places and profile host variables to the
 * server's address, and it stops the server on disposal.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace CyroTro.Tests
{
    /// <summary>Starts the backend stand-in once and points the app's settings at it.</summary>
    public class ServerFixture : IDisposable
    {
        readonly WebApplication server;

        public ServerFixture()
        {
            server = Backend.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            server.StartAsync().Wait();
            // The first bound URL carries the port that was actually chosen, not 0.
            var host = server.Urls.First();
            foreach (var setting in new[] { "CYROTRO_API_HOST", "CYROTRO_PLACES_HOST", "CYROTRO_PROFILE_HOST" })
                Environment.SetEnvironmentVariable(setting, host);
        }

        public void Dispose() => server.StopAsync().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
    }
}
