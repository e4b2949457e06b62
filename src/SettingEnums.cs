/*
 * Declares the choices that settings pick from: how the background fits, what a server click does,
 * tip order, how the join button looks, where information shows, and where elements are anchored
 * on screen.
 */
namespace AlbeRel.ScrubbedTitleScreen
{
    public enum BackgroundFit
    {
        Cover,
        Contain
    }

    public enum ServerClickAction
    {
        ShowServerPage,
        JoinImmediately,
        ShowJoinPrompt,
        Disabled
    }

    public enum TipOrder
    {
        Random,
        InOrder
    }

    public enum JoinButtonAppearance
    {
        CustomImage,
        Text,
        TitleImage
    }

    public enum InformationScreens
    {
        Both,
        TitleScreen,
        JoinConfirmation
    }

    /// <summary>
    /// UiPlacement.Anchor turns each value into a normalized point, and BottomRight is its fallback
    /// for any other value.
    /// </summary>
    public enum ScreenAnchor
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        Center,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
