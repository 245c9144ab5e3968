/*
 * Each LateUpdate renders the main camera into a reduced-size RenderTexture, with the UI and
 * HideInMirror layers hidden and registered sprites mirrored, then copies the pixels into
 * RenderTargetTexture. UpdateObjectsForWaterRender(true) mirrors the sprites just before that
 * render and the false call restores them right after, so the normal frame never sees them
 * flipped. The component disables itself on mobile platforms, and Get then returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class ELVONEXWaterRender : MonoBehaviour {
    [HideInInspector]
    public RenderTexture RenderToTexture;
    [HideInInspector]
    public Texture2D RenderTargetTexture;
    [HideInInspector]
    public List<SpriteToMirrorSet> AllSpritesToMirror = new List<SpriteToMirrorSet>();

    static ELVONEXWaterRender m_Instance = null;
    public static ELVONEXWaterRender Get() {
        if (m_Instance == null) {
            m_Instance = FindObjectOfType(typeof(ELVONEXWaterRender)) as ELVONEXWaterRender;
        }
        // A disabled component, as on mobile after Awake, is reported as absent.
        if (m_Instance && !m_Instance.enabled) { return null; }
        return m_Instance;
    }

    void Awake() {
        if (Application.isMobilePlatform) {
            enabled = false;
            return;
        }
        ReBuildTextureTarget();
    }
    /// <summary>
    /// Both textures take the screen size at the time of the call, so it must run again after a
    /// resolution change; the old textures are destroyed first. Example: 1920x1080 at the 0.5
    /// factor gives 960x540 with a 24-bit depth buffer.
    /// </summary>
    public void ReBuildTextureTarget() {
        if (RenderToTexture) {
            DestroyImmediate(RenderToTexture);
        }
        if (RenderTargetTexture) {
            DestroyImmediate(RenderTargetTexture);
        }
        RenderToTexture = new RenderTexture((int)(Screen.width * TextureScaleMultiply.x), (int)(Screen.height * TextureScaleMultiply.y), 24);
        RenderToTexture.generateMips = false;
        RenderToTexture.wrapMode = TextureWrapMode.Clamp;

        RenderTargetTexture = new Texture2D(RenderToTexture.width, RenderToTexture.height, TextureFormat.RGB24, false);
        RenderTargetTexture.wrapMode = TextureWrapMode.Clamp;
    }
    void Start() {
    }

    Vector3 prevCameraPos;
    void LateUpdate() {
        if (RenderToTexture) {
            UpdateObjectsForWaterRender(true);
            // Pointing targetTexture at the RenderTexture makes Render draw there instead of the
            // screen; clearing it afterwards returns the camera to normal output.
            Camera.main.targetTexture = RenderToTexture;

            int CullingMask = Camera.main.cullingMask;
            Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
            Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("HideInMirror"));
            Camera.main.Render();
            // The saved mask is restored so the regular frame still draws UI and HideInMirror.
            Camera.main.cullingMask = CullingMask;

            Camera.main.targetTexture = null;
            // ReadPixels copies from RenderTexture.active, so it must be set first; Apply uploads
            // the copied pixels to the texture.
            RenderTexture.active = RenderToTexture;
            RenderTargetTexture.ReadPixels(new Rect(0, 0, RenderToTexture.width, RenderToTexture.height), 0, 0, false);
            RenderTargetTexture.Apply();
            RenderTexture.active = null;
            UpdateObjectsForWaterRender(false);
        }
    }
    List<MirrorObjectState> MirrorObjectStates = new List<MirrorObjectState>();
    List<GameObject> ObjectsToDelete = new List<GameObject>();

    public Vector2 ScaleMult { get { return TextureScaleMultiply; } }
    Vector2 TextureScaleMultiply = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Pairs a renderer with an optional sorter whose TileUnder sets the mirror line.
    /// </summary>
    public class SpriteToMirrorSet {
        public SpriteRenderer SpriteRend;
        public ELVONEXSpriteSorter Sorter;
    }
    /// <summary>
    /// Snapshot taken before mirroring so the after call can restore position, order and enabled
    /// state.
    /// </summary>
    public class MirrorObjectState {
        public SpriteToMirrorSet MySpriteToMirrorSet;
        public Vector3 Position;
        public int SortOrder;
        public string SortLayer;
        public bool IsSpriteEnabled = true;
    }
    public void AddSpriteToMirror(SpriteRenderer spriteRenderer, ELVONEXSpriteSorter sorter = null) {
        if (spriteRenderer == null) { return; }
        SpriteToMirrorSet Set = new SpriteToMirrorSet();
        Set.SpriteRend = spriteRenderer;
        Set.Sorter = sorter;
        AllSpritesToMirror.Add(Set);
    }
    /// <summary>
    /// Removes every entry for this renderer and drops any whose renderer was destroyed; walking
    /// backwards keeps indices valid after RemoveAt. Adding does not check for duplicates.
    /// </summary>
    public void RemoveSpriteToMirror(SpriteRenderer spriteRenderer) {
        if (spriteRenderer == null) { return; }
        for (int Index = AllSpritesToMirror.Count - 1; Index >= 0; Index--) {
            var SpriteToMirrorSet = AllSpritesToMirror[Index];
            if (SpriteToMirrorSet.SpriteRend == null) {
                AllSpritesToMirror.RemoveAt(Index);
                continue;
            } else {
                if (SpriteToMirrorSet.SpriteRend == spriteRenderer) {
                    AllSpritesToMirror.RemoveAt(Index);
                    continue;
                }
            }
        }
    }
    /// <summary>
    /// Before the reflection render, each mirror sprite is shown, flipped about the bottom edge of
    /// its tile (where the water below begins; its own y without a tile) and its order shifted by
    /// the move, 1000 per unit as the sorters count. After it, every one is put back as it was.
    /// </summary>
    public void UpdateObjectsForWaterRender(bool beforeMirrorRender) {
        if (beforeMirrorRender) {
            MirrorObjectStates.Clear();
            foreach (SpriteToMirrorSet Set in AllSpritesToMirror) {
                if (Set.SpriteRend == null) { continue; }
                MirrorObjectState State = new MirrorObjectState();
                State.MySpriteToMirrorSet = Set;
                State.Position = Set.SpriteRend.transform.position;
                State.SortOrder = Set.SpriteRend.sortingOrder;
                State.IsSpriteEnabled = Set.SpriteRend.enabled;
                MirrorObjectStates.Add(State);

                float MirrorLineY = State.Position.y;
                if (Set.Sorter && Set.Sorter.TileUnder) {
                    MirrorLineY = Set.Sorter.TileUnder.SpritePosition.y - 0.5f;
                }
                Vector3 MirrorPosition = State.Position;
                // Reflects y about the mirror line. Example: a sprite at y 3 over a tile at y 2
                // gives a line at 1.5, a mirrored y of 0 and a sortingOrder raised by 3000.
                MirrorPosition.y = 2.0f * MirrorLineY - State.Position.y;
                Set.SpriteRend.transform.position = MirrorPosition;
                FlipY(Set.SpriteRend.transform);
                Set.SpriteRend.sortingOrder += (int)((State.Position.y - MirrorPosition.y) * 1000);
                // Sprites that are normally hidden are still drawn in the reflection.
                Set.SpriteRend.enabled = true;
            }
        } else {
            foreach (MirrorObjectState State in MirrorObjectStates) {
                SpriteRenderer SpriteRend = State.MySpriteToMirrorSet.SpriteRend;
                // Negating the y scale a second time undoes the earlier flip.
                FlipY(SpriteRend.transform);
                SpriteRend.transform.position = State.Position;
                SpriteRend.sortingOrder = State.SortOrder;
                SpriteRend.enabled = State.IsSpriteEnabled;
            }
            MirrorObjectStates.Clear();
        }
    }
    void FlipY(Transform target) {
        Vector3 Scale = target.localScale;
        Scale.y = -Scale.y;
        target.localScale = Scale;
    }
}
