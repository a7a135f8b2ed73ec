// Example host: a token server that starts the onekey module through ABP and serves IdentityServer's endpoints.
using IxvoLio.Abp.IdentityServer.OneKey;
using Volo.Abp;
using Volo.Abp.Modularity;

var builder = WebApplication.CreateBuilder(args);
var application = builder.Services.AddApplication<OneKeyHostModule>();
var app = builder.Build();
application.Initialize(app.Services);
app.UseIdentityServer();
app.Run();

[DependsOn(typeof(AbpIdentityServerOneKeyModule))]
public class OneKeyHostModule : AbpModule
{
}
