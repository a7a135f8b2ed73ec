/*
 * Implements IOneKeyApi by handing each call to Refit's request builder. A method packs its
 * arguments into an object array and asks the builder for a delegate keyed by method name and
 * parameter types. It then invokes that delegate with the HttpClient. The builder reads the
 * interface attributes to send the form-encoded POST and to turn the reply into a User. An
 * internal Preserve attribute is declared alongside for marking these types.
 */
#pragma warning disable
namespace Refit.Implementation {
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class GeneratedIxvoLio_Abp_IdentityServer_OneKey {

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        partial class IxvoLioAbpIdentityServerOneKeyIOneKeyApi : global::IxvoLio.Abp.IdentityServer.OneKey.IOneKeyApi
        {
            /// <inheritdoc />
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Maps a method name plus its parameter type list to a delegate that builds, sends and
            /// reads the request; the type list picks the matching overload.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <inheritdoc />
            public IxvoLioAbpIdentityServerOneKeyIOneKeyApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                // Client is the HttpClient set up in the module, so the relative path resolves
                // against its BaseAddress.
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::IxvoLio.Abp.IdentityServer.OneKey.User> GetLoginUserInfo(global::System.Collections.Generic.Dictionary<string, object> data)
            {
                // The array order must follow the interface parameter order, because the builder
                // maps arguments by position.
                var arguments = new object[] { data };
                // The delegate is requested on each call and its untyped result is cast to the
                // interface return type.
                return ((global::System.Threading.Tasks.Task<global::IxvoLio.Abp.IdentityServer.OneKey.User>)requestBuilder.BuildRestResultFuncForMethod("GetLoginUserInfo", new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>) , })(Client, arguments));
            }

            /// <inheritdoc />
            global::System.Threading.Tasks.Task<global::IxvoLio.Abp.IdentityServer.OneKey.User> global::IxvoLio.Abp.IdentityServer.OneKey.IOneKeyApi.GetLoginUserInfo(global::System.Collections.Generic.Dictionary<string, object> data)
            {
                // Same body as the public method, so calls through IOneKeyApi and through the
                // class behave alike.
                var arguments = new object[] { data };
                return ((global::System.Threading.Tasks.Task<global::IxvoLio.Abp.IdentityServer.OneKey.User>)requestBuilder.BuildRestResultFuncForMethod("GetLoginUserInfo", new global::System.Type[] { typeof(global::System.Collections.Generic.Dictionary<string, object>) , })(Client, arguments));
            }

        }
    }
}
namespace RefitInternalGenerated
{
    /// <summary>
    /// Allowed on nearly every kind of declaration; it holds the two flags below and has no
    /// behavior of its own.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class PreserveAttribute : global::System.Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore
