// Stand-in for the Epic Online Services C# SDK types (Epic.OnlineServices, Epic.OnlineServices.Auth) that the sign-in uses.
namespace Epic.OnlineServices
{
    /// <summary>
    /// Only three of the SDK's many result codes exist here.
    /// </summary>
    public enum Result
    {
        Success,
        InvalidParameters,
        InvalidUser
    }

    public sealed class Utf8String
    {
        private readonly string _value;

        public Utf8String(string value)
        {
            _value = value;
        }

        public static implicit operator string(Utf8String value) => value?._value;
        public static implicit operator Utf8String(string value) => value == null ? null : new Utf8String(value);
        public override string ToString() => _value;
    }

    public sealed class EpicAccountId
    {
        private readonly string _id;

        public EpicAccountId(string id)
        {
            _id = id;
        }

        public override string ToString() => _id;
    }

    public sealed class ContinuanceToken
    {
    }
}

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        ExchangeCode
    }

    public enum LinkAccountFlags
    {
        NoFlags
    }

    public struct Token
    {
        public Utf8String RefreshToken;
        public Utf8String RefreshExpiresAt;
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode;
        public EpicAccountId LocalUserId;
        public ContinuanceToken ContinuanceToken;
    }

    public struct LinkAccountCallbackInfo
    {
        public Result ResultCode;
        public EpicAccountId LocalUserId;
    }

    public delegate void OnLoginCallback(LoginCallbackInfo data);

    public delegate void OnLinkAccountCallback(LinkAccountCallbackInfo data);
}
