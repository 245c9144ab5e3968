using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A squad's banner or its move-target banner. Its squad places it each frame; the banner lifts its
/// VisualPartsObject by LocalPositionOffset above the ground of the tile under it.
/// </summary>
public class ELVONEXSquadFlag : MonoBehaviour {

    public bool IsTargetFlag = false;
    public bool IsWatchtower = false;
    public GameObject VisualPartsObject = null;
    [HideInInspector]
    public ELVONEXSquadController MySquad = null;
    [HideInInspector]
    public ELVONEXTileController TileUnder = null;
    [HideInInspector]
    public bool IsVisible = true;
    [HideInInspector]
    public Vector3 DestPosition = Vector3.zero;
    [HideInInspector]
    public Vector3 LocalPositionOffset = Vector3.zero;
    [HideInInspector]
    public float TimeStampSinceLastReset = 0f;

    // Added to the sprites' sorting order while the banner is drawn on top.
    private const int OverSortingOrder = 1000;
    private SpriteRenderer[] Renderers;
    private int[] DefaultSortingOrders;
    private ELVONEXTileController LastTileUnder = null;

    void Awake() {
        ELVONEXWorldController.Get().AllFlags.Add(this);
        Renderers = GetComponentsInChildren<SpriteRenderer>(true);
        DefaultSortingOrders = new int[Renderers.Length];
        for (int i = 0; i < Renderers.Length; ++i) {
            DefaultSortingOrders[i] = Renderers[i].sortingOrder;
        }
        TimeStampSinceLastReset = Time.time;
    }

    void OnDestroy() {
        if (ELVONEXWorldController.Get()) {
            ELVONEXWorldController.Get().AllFlags.Remove(this);
        }
    }

    public void SetVisible(bool visible) {
        IsVisible = visible;
        VisualPartsObject.SetActive(visible);
    }

    /// <summary>
    /// Draws the banner's sprites above everything on the tile; second also lifts its count texts
    /// over their siblings.
    /// </summary>
    public void SetToBeOver(bool over, bool second) {
        for (int i = 0; i < Renderers.Length; ++i) {
            Renderers[i].sortingOrder = DefaultSortingOrders[i] + (over ? OverSortingOrder : 0);
        }
        if (over && second) {
            foreach (var text in GetComponentsInChildren<Text>()) {
                text.transform.SetAsLastSibling();
            }
        }
    }

    /// <summary>
    /// Sets the alpha of the banner's sprites; second also fades its count texts.
    /// </summary>
    public void SetOpacity(float alpha, bool second) {
        foreach (var rend in Renderers) {
            Color color = rend.color;
            color.a = alpha;
            rend.color = color;
        }
        if (second) {
            foreach (var text in GetComponentsInChildren<Text>(true)) {
                Color color = text.color;
                color.a = alpha;
                text.color = color;
            }
        }
    }

    void LateUpdate() {
        // A banner moved to another tile counts as a fresh one when banners are stacked.
        if (TileUnder != LastTileUnder) {
            LastTileUnder = TileUnder;
            TimeStampSinceLastReset = Time.time;
        }
        Vector3 ground = TileUnder ? new Vector3(0f, TileUnder.SpriteLocalPosition.y, 0f) : Vector3.zero;
        VisualPartsObject.transform.localPosition = LocalPositionOffset + ground;
    }
}
