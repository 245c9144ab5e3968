/// <summary>
/// Sides of a match; NONE is first, so it is the default value.
/// </summary>
public enum ELVONEX_PLAYER {
    NONE,
    NEUTRAL,
    PLAYER1,
    PLAYER2
}
