// Stand-in for ABP's Identity domain (Volo.Abp.Identity), which no registry here serves: the members that
// src/ calls. Users are kept by ASP.NET Core Identity's EF Core store.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity
{
    /// <summary>
    /// In ABP's IdentityUser the tenant is set through the constructor and `TenantId` has a
    /// protected setter. This stub gives it a public setter, so tests can assign a tenant to an
    /// existing user.
    /// </summary>
    public class IdentityUser : IdentityUser<Guid>
    {
        public IdentityUser(Guid id, string userName, string email)
        {
            Id = id;
            UserName = userName;
            Email = email;
        }

        public string? Name { get; set; }

        public bool IsActive { get; set; } = true;

        public Guid? TenantId { get; set; }
    }

    public class IdentityUserDbContext : IdentityUserContext<IdentityUser, Guid>
    {
        public IdentityUserDbContext(DbContextOptions<IdentityUserDbContext> options) : base(options)
        {
        }
    }

    public class IdentitySecurityLogContext
    {
        public string? Identity { get; set; }

        public string? Action { get; set; }

        public string? UserName { get; set; }

        public string? ClientId { get; set; }
    }

    public static class IdentitySecurityLogActionConsts
    {
        public const string LoginSucceeded = "LoginSucceeded";
    }

    /// <summary>
    /// Writes security log entries to the application log.
    /// </summary>
    public class IdentitySecurityLogManager : ITransientDependency
    {
        private readonly ILogger<IdentitySecurityLogManager> _logger;

        public IdentitySecurityLogManager(ILogger<IdentitySecurityLogManager> logger)
        {
            _logger = logger;
        }

        public Task SaveAsync(IdentitySecurityLogContext context)
        {
            _logger.LogInformation("Security log: identity {Identity}, action {Action}, user {UserName}, client {ClientId}",
                context.Identity, context.Action, context.UserName, context.ClientId);
            return Task.CompletedTask;
        }
    }

    public static class AbpIdentityResultExtensions
    {
        public static void CheckErrors(this IdentityResult identityResult)
        {
            if (!identityResult.Succeeded)
            {
                // ABP throws AbpIdentityResultException, which carries the IdentityResult. This
                // stub throws a plain AbpException whose message is the error descriptions joined
                // with commas.
                throw new AbpException(string.Join(", ", identityResult.Errors.Select(e => e.Description)));
            }
        }
    }
}
