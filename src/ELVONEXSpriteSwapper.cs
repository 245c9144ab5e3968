using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows each sprite of its SpriteRenderer in the owner's colours: a sprite found at index i of any
/// of the three lists is replaced by entry i of the current player's list.
/// </summary>
public class ELVONEXSpriteSwapper : MonoBehaviour {

    public List<Sprite> Player1Sprites = new List<Sprite>();
    public List<Sprite> Player2Sprites = new List<Sprite>();
    public List<Sprite> NeutralSprites = new List<Sprite>();
    [HideInInspector]
    public bool ForceUpdateVis = false;

    private ELVONEX_PLAYER Player = ELVONEX_PLAYER.NEUTRAL;
    private SpriteRenderer Rend = null;
    private Sprite LastSprite = null;

    public void SetPlayer(ELVONEX_PLAYER player) {
        Player = player;
        if (ForceUpdateVis) {
            UpdateVis();
        }
    }

    void LateUpdate() {
        // Animators set their own frames; only a changed sprite (or a forced refresh) is swapped.
        if (ForceUpdateVis || !Rend || Rend.sprite != LastSprite) {
            UpdateVis();
            ForceUpdateVis = false;
        }
    }

    void UpdateVis() {
        if (!Rend) {
            Rend = GetComponent<SpriteRenderer>();
        }
        int index = Player1Sprites.IndexOf(Rend.sprite);
        if (index < 0) {
            index = Player2Sprites.IndexOf(Rend.sprite);
        }
        if (index < 0) {
            index = NeutralSprites.IndexOf(Rend.sprite);
        }
        List<Sprite> sprites = Player == ELVONEX_PLAYER.PLAYER1 ? Player1Sprites : Player == ELVONEX_PLAYER.PLAYER2 ? Player2Sprites : NeutralSprites;
        if (index >= 0 && index < sprites.Count) {
            Rend.sprite = sprites[index];
        }
        LastSprite = Rend.sprite;
    }
}
