/*
 * Implements an IdentityServer extension grant that exchanges an external access token for a local
 * token. ValidateAsync checks the grant type and token, asks the provider through IOneKeyApi who
 * owns the token, then finds the local user by that username or creates one, and refuses inactive
 * or locked-out accounts. On success SetSuccessResultAsync sets the subject and claims and writes
 * a login log entry, after which the user's security stamp is renewed. Each failed check sets an
 * error result and returns at once, so later steps run only for a known, usable user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Guids;
using Volo.Abp.Identity;
using Volo.Abp.DependencyInjection;
using IdentityServer4.Validation;
using Microsoft.Extensions.Logging;
using System.Linq;
using Volo.Abp.Security.Claims;
using IxvoLio.Abp.Identity;
using IdentityUser = Volo.Abp.Identity.IdentityUser;

namespace IxvoLio.Abp.IdentityServer.OneKey
{
    public class OneKeyGrantValidator : IExtensionGrantValidator
    {
        private readonly UserManager<IdentityUser> _userManager;

        private readonly IOneKeyApi _oneKeyApi;

        /// <summary>
        /// Used only by SetSuccessResultAsync to record successful logins.
        /// </summary>
        public IdentitySecurityLogManager IdentitySecurityLogManager { get; }

        private readonly IGuidGenerator _generator;

        private readonly ILogger<OneKeyGrantValidator> _logger;


        public OneKeyGrantValidator(UserManager<IdentityUser> userManager, IdentitySecurityLogManager identitySecurityLogManager
            , IOneKeyApi oneKeyApi, IGuidGenerator generator, ILogger<OneKeyGrantValidator> logger)
        {
            IdentitySecurityLogManager = identitySecurityLogManager;
            _userManager = userManager;
            _oneKeyApi = oneKeyApi;
            _generator = generator;
            _logger = logger;
        }
        public async Task ValidateAsync(ExtensionGrantValidationContext context)
        {
            var requestParameters = context.Request.Raw;
            var grantType = requestParameters.Get("grant_type");
            // The comparison is exact and case-sensitive against "onekey"; a request without
            // grant_type gives null and is refused the same way.
            if (grantType == null || !grantType.Equals(GrantType))
            {
                _logger.LogInformation("Invalid grant type: not allowed");

                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidRequest,
                    "Invalid grant type: not allowed");
                return;
            }
            var accessToken = requestParameters.Get("access_token");
            // A null, empty or whitespace token is refused before any call to the provider is
            // made.
            if (accessToken.IsNullOrWhiteSpace())
            {
                _logger.LogInformation("Invalid grant type: accessToken not found");
                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidRequest,
                    "Invalid grant type: accessToken not found");
                return;
            }
            // The token goes back as the access_token form field. Exceptions from the HTTP call,
            // such as a non-success status after the module's retries, are not caught here and
            // leave ValidateAsync.
            var loginUser = await _oneKeyApi.GetLoginUserInfo(new Dictionary<string, object> { { "access_token", accessToken } }).ConfigureAwait(false);
            // A non-empty error field counts as a refused token even when the other fields are
            // filled.
            if (loginUser == null || !loginUser.error.IsNullOrWhiteSpace())
            {
                _logger.LogInformation("Invalid AccessToken:[" + loginUser?.error + "]");
                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidRequest,
                    "Invalid AccessToken:[" + loginUser?.error + "] " + accessToken);
                return;
            }
            //解析出来的用户名,可能为空，也可能为有效用户
            if (loginUser.username.IsNullOrWhiteSpace())
            {
                _logger.LogInformation("Invalid AccessToken: username not found");
                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidGrant,
                    "Invalid AccessToken: username not found");
                return;
            }
            // Matching uses the username alone; the provider's email field plays no part in lookup
            // or creation.
            var user = await _userManager.FindByNameAsync(loginUser.username).ConfigureAwait(false);
            if (user == null)
            {
                var email = loginUser.username + "@default.io";
                // realname may be null, which leaves Name empty; the id comes from the GUID
                // generator.
                user = new IdentityUser(_generator.Create(), loginUser.username, email) { Name = loginUser.realname };
                var createUserResult = await _userManager.CreateAsync(user).ConfigureAwait(false);
                // If creation fails, for example because the username or built email breaks
                // identity rules, no user is stored and the request ends with InvalidRequest.
                if (!createUserResult.Succeeded)
                {
                    _logger.LogInformation("Create user error");

                    context.Result = new GrantValidationResult(
                        IdentityServer4.Models.TokenRequestErrors.InvalidRequest,
                        "Create user error");
                    return;
                }
                // Setting the phone number runs an update, so it waits until the user is stored.
                if (!loginUser.mobile.IsNullOrWhiteSpace()) (await _userManager.SetPhoneNumberAsync(user, loginUser.mobile).ConfigureAwait(false)).CheckErrors();
            }
            // Runs for both newly created and existing users, before any token is issued.
            if (!user.IsActive)
            {
                _logger.LogInformation("User is not active: {username}", user.UserName);
                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidGrant,
                    "User is not active");
                return;
            }
            // Lockout is checked but not counted here; a failed grant does not add to the
            // access-failed count.
            if (await _userManager.IsLockedOutAsync(user).ConfigureAwait(false))
            {
                _logger.LogInformation("User is locked out: {username}", user.UserName);
                context.Result = new GrantValidationResult(
                    IdentityServer4.Models.TokenRequestErrors.InvalidGrant,
                    "User is locked out");
                return;
            }
            // The result and login log are written before the stamp update. A failing stamp update
            // throws through CheckErrors after the result has been set. Renewing the stamp makes
            // earlier stamp-checked sessions for this user invalid.
            await SetSuccessResultAsync(context, user);
            (await _userManager.UpdateSecurityStampAsync(user).ConfigureAwait(false)).CheckErrors();
        }
        /// <summary>
        /// Virtual so subclasses can change the claims or the logging. Sets sub to the user id, the
        /// authentication method to "otp" and adds the extra claims. It then saves a LoginSucceeded
        /// security log entry.
        /// </summary>
        protected virtual async Task SetSuccessResultAsync(ExtensionGrantValidationContext context, IdentityUser user)
        {
            var sub = await _userManager.GetUserIdAsync(user);

            _logger.LogInformation("Credentials validated for username: {username}", user.UserName);
            var additionalClaims = new List<System.Security.Claims.Claim>();
            await AddCustomClaimsAsync(additionalClaims, user);
            context.Result = new GrantValidationResult(sub, "otp",
                additionalClaims.ToArray());

            //登录日志
            await IdentitySecurityLogManager.SaveAsync(new IdentitySecurityLogContext
            {
                Identity = IdentitySecurityLogIdentityConsts.OneKey,
                Action = IdentitySecurityLogActionConsts.LoginSucceeded,
                UserName = user.UserName,
                ClientId = await FindClientIdAsync(context)
            });
        }
        /// <summary>
        /// Yields null when the request or its client is missing, so the log entry can lack a
        /// client id.
        /// </summary>
        protected virtual Task<string> FindClientIdAsync(ExtensionGrantValidationContext context)
        {
            return Task.FromResult(context.Request?.Client?.ClientId);
        }

        /// <summary>
        /// 自定义 Claims
        /// </summary>
        /// <param name="customClaims"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        protected virtual Task AddCustomClaimsAsync(List<System.Security.Claims.Claim> customClaims, IdentityUser user)
        {
            // Only users with a tenant get the TenantId claim; users without one get no extra
            // claims.
            if (user.TenantId.HasValue)
            {
                customClaims.Add(new System.Security.Claims.Claim(AbpClaimTypes.TenantId, user.TenantId.Value.ToString()));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Matched against grant_type in ValidateAsync; IdentityServer also uses it to choose this
        /// validator.
        /// </summary>
        public string GrantType => "onekey";
    }
    /// <summary>
    /// Provider response read by Refit. error and username decide the outcome, realname and mobile
    /// only fill a newly created user, and email is never read by the validator.
    /// </summary>
    public class User
    {
        /// <summary>
        /// 认证若错误，则返回错误的类型
        /// </summary>
        public string? error { get; set; }
        public string? username { get; set; }
        public string? realname { get; set; }
        public string? mobile { get; set; }
        public string? email { get; set; }
    }
}
