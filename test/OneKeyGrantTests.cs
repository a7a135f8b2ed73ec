using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Xunit;
using IdentityUser = Volo.Abp.Identity.IdentityUser;

namespace IxvoLio.Abp.IdentityServer.OneKey.Tests
{
    /// <summary>
    /// Token requests with the onekey grant against the example host, which asks the OneKey stand-in.
    /// </summary>
    public class OneKeyGrantTests : IClassFixture<OneKeyServer>, IDisposable
    {
        private readonly WebApplicationFactory<OneKeyHostModule> _host;

        private readonly HttpClient _client;

        public OneKeyGrantTests(OneKeyServer server)
        {
            _host = new WebApplicationFactory<OneKeyHostModule>().WithWebHostBuilder(builder => builder
                .UseSetting("Selrovo:OneKey:Url", server.Url)
                .ConfigureLogging(logging => logging.AddFakeLogging()));
            _client = _host.CreateClient();
        }

        [Fact]
        public async Task FirstSignInCreatesTheUserAndLaterSignInsReuseIt()
        {
            var first = ReadToken(await RequestTokenAsync("alice-token"));
            // The no-op change only loads alice, who exists because the first request created her.
            var user = await ChangeUserAsync("alice", _ => { });
            var second = ReadToken(await RequestTokenAsync("alice-token"));

            Assert.Equal(("Alice Liu", "13800000001", "alice@default.io"), (user.Name, user.PhoneNumber, user.Email));
            Assert.Equal(user.Id.ToString(), first.Subject);
            Assert.Equal("otp", first.Claims.Single(c => c.Type == "amr").Value);
            Assert.DoesNotContain(first.Claims, c => c.Type == "tenantid");
            // Equal subjects show the second sign-in found the user created by the first, instead
            // of creating another.
            Assert.Equal(first.Subject, second.Subject);
            // Message is the formatted text of the stub IdentitySecurityLogManager's template, so
            // it has to match word for word.
            Assert.Contains(_host.Services.GetFakeLogCollector().GetSnapshot(), record =>
                record.Message == "Security log: identity OneKey, action LoginSucceeded, user alice, client onekey-client");
        }

        [Fact]
        public async Task TenantUserTokensCarryTheTenantClaim()
        {
            var tenantId = Guid.NewGuid();
            // The first request only creates carol; its token is read just to confirm it
            // succeeded.
            ReadToken(await RequestTokenAsync("carol-token"));
            await ChangeUserAsync("carol", user => user.TenantId = tenantId);

            var token = ReadToken(await RequestTokenAsync("carol-token"));

            // The tenant was set after carol was created, so finding it in the claim shows the
            // claim comes from the stored user at each sign-in.
            Assert.Equal(tenantId.ToString(), token.Claims.Single(c => c.Type == "tenantid").Value);
        }

        [Fact]
        public async Task RefusesRequestsAndUsersItCannotSignIn()
        {
            Assert.Equal("invalid_request: Invalid grant type: accessToken not found", Error(await RequestTokenAsync(null)));
            Assert.Equal("invalid_request: Invalid AccessToken:[invalid_token] unknown-token", Error(await RequestTokenAsync("unknown-token")));
            Assert.Equal("invalid_grant: Invalid AccessToken: username not found", Error(await RequestTokenAsync("nameless-token")));
            Assert.Equal("invalid_request: Create user error", Error(await RequestTokenAsync("spaced-token")));

            ReadToken(await RequestTokenAsync("bob-token"));
            await ChangeUserAsync("bob", user => user.IsActive = false);
            Assert.Equal("invalid_grant: User is not active", Error(await RequestTokenAsync("bob-token")));

            // IsActive is restored so that the lockout, ending an hour from now, is the only
            // reason left for refusal.
            await ChangeUserAsync("bob", user => (user.IsActive, user.LockoutEnd) = (true, DateTimeOffset.UtcNow.AddHours(1)));
            Assert.Equal("invalid_grant: User is locked out", Error(await RequestTokenAsync("bob-token")));
        }

        /// <summary>
        /// The client, secret and scope must match a client in the host's IdentityServer
        /// configuration. Passing null leaves out access_token to test a missing token.
        /// </summary>
        private async Task<JsonElement> RequestTokenAsync(string? accessToken)
        {
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "onekey",
                ["client_id"] = "onekey-client",
                ["client_secret"] = "secret",
                ["scope"] = "api"
            };
            if (accessToken != null)
            {
                form["access_token"] = accessToken;
            }
            var response = await _client.PostAsync("/connect/token", new FormUrlEncodedContent(form));
            // The status code is not checked: success and error bodies are both parsed, and the
            // caller reads whichever properties it expects.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// ReadJwtToken decodes the token without validating its signature or lifetime.
        /// </summary>
        private static JwtSecurityToken ReadToken(JsonElement response) =>
            new JwtSecurityTokenHandler().ReadJwtToken(response.GetProperty("access_token").GetString());

        private static string Error(JsonElement response) =>
            response.GetProperty("error").GetString() + ": " + response.GetProperty("error_description").GetString();

        /// <summary>
        /// UserManager is scoped, so a fresh scope is opened for each change. UpdateAsync must
        /// succeed before the changed user is returned.
        /// </summary>
        private async Task<IdentityUser> ChangeUserAsync(string userName, Action<IdentityUser> change)
        {
            using var scope = _host.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
            var user = (await users.FindByNameAsync(userName))!;
            change(user);
            Assert.True((await users.UpdateAsync(user)).Succeeded);
            return user;
        }

        public void Dispose() => _host.Dispose();
    }
}
