extern alias OneKeyStub;

using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace IxvoLio.Abp.IdentityServer.OneKey.Tests
{
    /// <summary>
    /// Starts the OneKey stand-in (stubs/OneKey) on a free port of 127.0.0.1.
    /// </summary>
    public sealed class OneKeyServer : IDisposable
    {
        private readonly WebApplicationFactory<OneKeyStub::Program> _factory = new();

        public OneKeyServer()
        {
            // Port 0 lets the OS pick a free port. Real Kestrel is needed so the other host can
            // reach it over the network.
            _factory.UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
            _factory.StartServer();
            // There is exactly one address because only one endpoint is configured.
            Url = _factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.Single();
        }

        public string Url { get; }

        public void Dispose() => _factory.Dispose();
    }
}
