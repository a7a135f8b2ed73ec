using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;

namespace IxvoLio.Abp.IdentityServer.OneKey.Tests
{
    public class OneKeyApiTests : IClassFixture<OneKeyServer>
    {
        private readonly OneKeyServer _server;

        public OneKeyApiTests(OneKeyServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task GetLoginUserInfoPostsTheTokenAndReadsTheUser()
        {
            using var application = CreateApplication(_server.Url);
            var api = application.ServiceProvider.GetRequiredService<IOneKeyApi>();

            var user = await api.GetLoginUserInfo(new Dictionary<string, object> { { "access_token", "alice-token" } });
            var rejected = await api.GetLoginUserInfo(new Dictionary<string, object> { { "access_token", "unknown-token" } });

            // The tuple compares all five values in one assertion; `error` must be null when the
            // token is known.
            Assert.Equal((null, "alice", "Alice Liu", "13800000001", "alice@onekey.example"), (user.error, user.username, user.realname, user.mobile, user.email));
            Assert.Equal("invalid_token", rejected.error);
        }

        [Fact]
        public void BaseAddressFallsBackWhenTheUrlIsNotSet()
        {
            using var application = CreateApplication(null);
            var api = application.ServiceProvider.GetRequiredService<IOneKeyApi>();

            // The HttpClient is reached by reflection through a public property named Client on
            // the resolved object. If that property is missing, GetProperty returns null and the
            // call throws instead of failing the assertion.
            var client = (HttpClient)api.GetType().GetProperty("Client")!.GetValue(api)!;

            // With Selrovo:OneKey:Url set to null, the client is expected to fall back to this
            // base address.
            Assert.Equal(new Uri("https://onekey.example"), client.BaseAddress);
        }

        private static IAbpApplicationWithInternalServiceProvider CreateApplication(string? url)
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Abp:Telemetry:IsEnabled"] = "false",
                ["Selrovo:OneKey:Url"] = url
            }).Build();
            // ReplaceConfiguration makes these two keys the application's whole configuration, so
            // the telemetry switch and the OneKey URL come only from here.
            var application = AbpApplicationFactory.Create<OneKeyHostModule>(options => options.Services.ReplaceConfiguration(configuration));
            application.Initialize();
            // The caller owns the returned application and disposes it with `using`.
            return application;
        }
    }
}
