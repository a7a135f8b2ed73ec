namespace IxvoLio.Abp.Identity
{
    /// <summary>
    /// Identity names written to the security log by this module's grants.
    /// </summary>
    public static class IdentitySecurityLogIdentityConsts
    {
        public const string OneKey = "OneKey";
    }
}
