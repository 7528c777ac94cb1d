/// <summary>
/// Ten button kinds numbered 0 to 9; Facebook is the default.
/// </summary>
public enum SocialButtonType
{
    Facebook,
    Instagram,
    Twitter,
    Youtube,
    TikTok,
    Twitch,
    Website,
    Discord,
    Reddit,
    Support
}
