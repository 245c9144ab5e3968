/// <summary>
/// Names the input mode: game, setup phase, items, main menu or none.
/// </summary>
public enum CYEINPUTMODE {
    GAME,
    SETUPPHASE,
    ITEMS,
    MAIN_MENU,
    NONE
}
