/*
 * Registers the onekey grant validator with IdentityServer before services are built. It then sets
 * up a Refit HTTP client for the provider's user-info endpoint. The base address comes from the
 * Selrovo:OneKey:Url setting, with a fixed address used when that section does not exist.
 * Transient HTTP failures are retried three times, waiting 2, 4 and 8 seconds (2 to the power of
 * attempts 1, 2 and 3).
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Refit;
using System;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.IdentityServer.OneKey;

[DependsOn(typeof(Volo.Abp.IdentityServer.AbpIdentityServerDomainModule))]
public class AbpIdentityServerOneKeyModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        PreConfigure<IIdentityServerBuilder>(builder =>
        {
            // Added in PreConfigure so the builder has the validator when IdentityServer builds
            // its services; requests whose grant_type matches GrantType are routed to it.
            builder.AddExtensionGrantValidator<OneKeyGrantValidator>();
        });
    }


    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        var url = configuration.GetSection("Selrovo:OneKey:Url");
        var uri = url.Exists() ? url.Value : "https://onekey.example";
        // 基于Refit的http客户端
        context.Services.AddRefitClient<IOneKeyApi>().ConfigureHttpClient(opt =>
        {
            //设置HttpClient
            opt.BaseAddress = new Uri(uri);
        }).AddTransientHttpErrorPolicy(builder => builder.WaitAndRetryAsync(3, i => TimeSpan.FromSeconds(Math.Pow(2, i))));
    }
}
