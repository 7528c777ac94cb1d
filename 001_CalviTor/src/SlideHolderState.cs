/// <summary>
/// Four slide holder states; Hidden is 0, the default.
/// </summary>
public enum SlideHolderState
{
    Hidden,
    Showing,
    FadingIn,
    FadingOut
}
