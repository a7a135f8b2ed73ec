// Stand-in for ABP's IdentityServer domain module (Volo.Abp.IdentityServer.Domain), which no registry here
// serves: it keeps users in ASP.NET Core Identity's EF Core store over the in-memory provider, sets up
// IdentityServer with the clients and API resources under "IdentityServer" in the configuration, and then runs
// the actions that other modules pre-configured on the IdentityServer builder.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;

namespace Volo.Abp.IdentityServer
{
    public class AbpIdentityServerDomainModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var configuration = context.Services.GetConfiguration();
            context.Services.AddDbContext<IdentityUserDbContext>(options => options.UseInMemoryDatabase("Identity"));
            context.Services.AddIdentityCore<IdentityUser>().AddEntityFrameworkStores<IdentityUserDbContext>();
            context.Services.AddSingleton<IGuidGenerator, SimpleGuidGenerator>();

            var builder = context.Services.AddIdentityServer()
                .AddInMemoryClients(configuration.GetSection("IdentityServer:Clients"))
                .AddInMemoryApiResources(configuration.GetSection("IdentityServer:ApiResources"))
                .AddDeveloperSigningCredential(persistKey: false);
            context.Services.ExecutePreConfiguredActions(builder);
        }
    }
}
