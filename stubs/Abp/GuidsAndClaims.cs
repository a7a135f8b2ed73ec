// Stand-in for ABP's Volo.Abp.Guids and Volo.Abp.Security packages, which no registry here serves: the members
// that src/ calls.
using System;

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Security.Claims
{
    public static class AbpClaimTypes
    {
        public static string TenantId { get; set; } = "tenantid";
    }
}
