/*
 * Declares one call that posts an access token as a URL-encoded form and reads back the provider's
 * user record.
 */
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvoLio.Abp.IdentityServer.OneKey
{
    public interface IOneKeyApi
    {
        [Post("/maxkey/api/oauth/v20/me")]
        Task<User> GetLoginUserInfo([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> data);
    }
}
