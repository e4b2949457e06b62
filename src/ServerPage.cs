namespace AlbeRel.ScrubbedTitleScreen
{
    internal enum ServerPageStage
    {
        /// <summary>
        /// Stages of the server page: a splash first, then the join confirmation.
        /// </summary>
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
