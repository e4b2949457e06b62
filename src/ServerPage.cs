/*
 * Enumerates the stages of the server page and of a join attempt.
 */
namespace AlbeRel.ScrubbedTitleScreen
{
    internal enum ServerPageStage
    {
        Splash,
        Confirmation
    }

    internal enum JoinStage
    {
        Queued,
        ChoosingCharacter,
        Connecting,
        LeavingWorld
    }
}
