/*
 * Runs one squad of soldier objects on a tile map each frame and keeps its two banners in step
 * with it: the squad flag and an optional movement-target flag. Update finds the tile under the
 * squad and registers the squad in that tile's SquadsList. It then sorts soldiers into active and
 * inactive lists, ticks the soldiers whose own Update is off, and rebuilds the averaged positions
 * and HP sums. Finally it calls UpdateFlagText, UpdateTargetFlagText and UpdateFlagsPositions in
 * that order, so all three read the same frame's values. The distant-attack bouncing methods hold
 * a source attack, a forced target and an extra attack component, and report changes to the
 * network army controller only on the master client.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;

public partial class ELVONEXSquadController : MonoBehaviour {

    #region Fields
    /// <summary>
    /// Cloned by IniPersonsByCount for each soldier; it is switched off briefly during each clone
    /// and switched back on afterwards.
    /// </summary>
    public GameObject PersonPrefab = null;
    /// <summary>
    /// Compared with other squads' types when target flags are merged and when a blocking squad is
    /// searched for along MovementPath.
    /// </summary>
    public ELVONEX_SQUADTYPE SquadType = ELVONEX_SQUADTYPE.WARRIORS;
    /// <summary>
    /// When true, the squad flag skips the building layout, and its x is mirrored when another
    /// squad shares the tile.
    /// </summary>
    public bool ThisIsDragon = false;
    public bool IsAttackBlocked = false;
    public bool WatchTowerDistantAttacks = false;
    public bool CanMeleeWithHis = false;
    public ELVONEXSquadFlag SquadFlag = null;
    public ELVONEXLineDrawer LineDrawer = null;
    /// <summary>
    /// Added to every destination the squad flag eases toward, in all four layouts.
    /// </summary>
    public Vector3 FlagPosOffset = Vector3.zero;
    /// <summary>
    /// Added to the vertical local offset of both flags and to the raised point of the marching
    /// flag.
    /// </summary>
    public float FlagAnimHeightPos = 0f;

    [HideInInspector]
    public ELVONEX_PLAYER Player = ELVONEX_PLAYER.NEUTRAL;
    [HideInInspector]
    public List<ELVONEXSquadPersonController> People = new List<ELVONEXSquadPersonController>();
    [HideInInspector]
    public List<ELVONEXSquadPersonController> InactivePeople = new List<ELVONEXSquadPersonController>();
    [HideInInspector]
    public int InitialPersonCount = 0;
    [HideInInspector]
    public int PeopleToSend = 0;
    /// <summary>
    /// While Path is non-empty and this is above zero, the number on the target flag is capped at
    /// this value.
    /// </summary>
    [HideInInspector]
    public float PeopleHPSum = 0f;
    [HideInInspector]
    public float InactivePeopleHPSum = 0f;
    /// <summary>
    /// The four Last* values cache what UpdateFlagText last drew, so that it can skip work when
    /// nothing changed.
    /// </summary>
    [HideInInspector]
    public float LastPeopleHPSum = 0f;
    [HideInInspector]
    public float LastInactivePeopleHPSum = 0f;
    [HideInInspector]
    public int LastPeopleCount = 0;
    [HideInInspector]
    public int LastInactivePeopleCount = 0;
    /// <summary>
    /// Instance ID of the SquadFlag that was last read; a different ID means the flag object was
    /// replaced and its text must be found again.
    /// </summary>
    [HideInInspector]
    public int LastFlagId = 0;
    /// <summary>
    /// Cached text components under SquadFlag; they are pruned when destroyed or inactive, and
    /// filled again only when the cache is empty.
    /// </summary>
    [HideInInspector]
    public List<Text> FlagTextElements = new List<Text>();
    [HideInInspector]
    public List<TextMesh> FlagTextMeshElements = new List<TextMesh>();
    [HideInInspector]
    public List<Text> TargetFlagTextElements = new List<Text>();
    [HideInInspector]
    public List<TextMesh> TargetFlagTextMeshElements = new List<TextMesh>();
    [HideInInspector]
    public bool EnemyIsDragon = false;
    [HideInInspector]
    public bool OtherIsMyDragon = false;
    /// <summary>
    /// Set by Update only on the frame the last soldier is lost.
    /// </summary>
    [HideInInspector]
    public bool IsKilled = false;
    /// <summary>
    /// Tile under the squad's own transform, whose SquadsList holds this squad; MyTile is instead
    /// the tile under the soldiers' average position.
    /// </summary>
    [HideInInspector]
    public ELVONEXTileController SquadTile = null;
    [HideInInspector]
    public ELVONEXTileController MyTile = null;
    /// <summary>
    /// Path[0] is the next step; IsUnderBlocking and LookAtDir read only that entry.
    /// </summary>
    [HideInInspector]
    public List<Vector3> Path = new List<Vector3>();
    /// <summary>
    /// Tiles the target flag walks along; this list can be cut short where another squad of this
    /// player blocks it.
    /// </summary>
    [HideInInspector]
    public List<Vector3> MovementPath = new List<Vector3>();
    /// <summary>
    /// Rebuilt every frame in Update as the OR of every soldier's DuringMovement, across both
    /// lists.
    /// </summary>
    [HideInInspector]
    public bool DuringMovement = false;
    /// <summary>
    /// Ramps from 0 while the flag marches over the troops; it is clamped to 1, so the flag is
    /// fully raised after one second.
    /// </summary>
    [HideInInspector]
    public float TimeOfMove = 0f;
    [HideInInspector]
    public bool IsJustReachTile = false;
    /// <summary>
    /// Set to JustReachTileFrames on arrival and counted down once per frame after that.
    /// </summary>
    [HideInInspector]
    public int IsJustReachTileCount = 0;
    /// <summary>
    /// Seconds on the current tile; past 0.5 it allows the flag to be offset even for squads not
    /// under human control.
    /// </summary>
    [HideInInspector]
    public float TimeSinceReachTile = 0f;
    [HideInInspector]
    public bool CanOffsetFlagBecauseTimeSinceReachTile = false;
    [HideInInspector]
    public bool WaitForSquad = false;
    [HideInInspector]
    public bool MovedOnSide = false;
    /// <summary>
    /// Average position of the active soldiers only, or the transform's position when there are
    /// none.
    /// </summary>
    [HideInInspector]
    public Vector3 CurrentPosition = Vector3.zero;
    [HideInInspector]
    public Vector3 LookAtDir = Vector3.zero;
    /// <summary>
    /// Average position of all soldiers in both lists, or the transform's position when there are
    /// none.
    /// </summary>
    [HideInInspector]
    public Vector3 AvargePeoplePosition = Vector3.zero;
    [HideInInspector]
    public bool DuringCombat = false;
    /// <summary>
    /// Rebuilt each frame from the active soldiers' InCombat.
    /// </summary>
    [HideInInspector]
    public bool IsDuringCombat = false;
    [HideInInspector]
    public bool IsResourcesExtracting = false;
    [HideInInspector]
    public bool IsSelected = false;
    [HideInInspector]
    public bool IsDuringControll = false;
    [HideInInspector]
    public GameObject TalkCloud = null;
    [HideInInspector]
    public ELVONEXSquadFlag MovementTargetSquadFlag = null;
    /// <summary>
    /// 0 or 1, holding the last value sent to SquadFlag.SetToBeOver, so the call happens only when
    /// the result changes.
    /// </summary>
    [HideInInspector]
    public int PrevShouldFlagBeOver = 0;
    /// <summary>
    /// Reset to true each frame by UpdateFlagsPositions, which may clear it; Update then hides the
    /// target flag if it is false.
    /// </summary>
    [HideInInspector]
    public bool ShowTargetFlag = true;
    /// <summary>
    /// While true, the target flag jumps straight to its spot instead of easing there; Update
    /// clears it at the end of every frame.
    /// </summary>
    [HideInInspector]
    public bool JustCreatetNewTargetFlag = false;
    [HideInInspector]
    public List<ELVONEXLineDrawer.PathVertex> DrawPath = new List<ELVONEXLineDrawer.PathVertex>();
    [HideInInspector]
    public ELVONEXSquadDistantAttacks SourceDistantAttack = null;
    [HideInInspector]
    public ELVONEXSquadController ForcedDistantTargetSquad = null;
    [HideInInspector]
    public bool DistantAttackingForcedTargetSquadJustFinished = false;
    [HideInInspector]
    public ELVONEXSquadDistantAttacks AdditionalDistantAttack = null;
    [HideInInspector]
    public ELVONEXSquadController CurrentDistantTargetSquad = null;

    // Frames an arrival on a new tile still counts as just reached.
    private const int JustReachTileFrames = 2;
    #endregion
    #region Pub Methods

    #region Enemy structure bounce attack
    /// <summary>
    /// Both arguments must be set; if either is missing, nothing changes. Otherwise the new pair
    /// replaces the old one and the just-finished flag is lowered.
    /// </summary>
    public void StartForcedDistantAttackBouncing(ELVONEXSquadDistantAttacks newSourceDistantAttack, ELVONEXSquadController newTarget) {
        if (!newTarget) {
            return;
        }
        if (!newSourceDistantAttack) {
            return;
        }
        SourceDistantAttack = newSourceDistantAttack;
        ForcedDistantTargetSquad = newTarget;
        DistantAttackingForcedTargetSquadJustFinished = false;
    }
    /// <summary>
    /// Stops the extra attack and destroys that component. The forced pair is cleared, and the
    /// just-finished flag is raised, only when at least one of the two was set, so a second call
    /// does not raise it again.
    /// </summary>
    public void StopForcedDistantAttackBouncing() {
        if (AdditionalDistantAttack) {
            AdditionalDistantAttack.StopForcedAttacking();
            Destroy(AdditionalDistantAttack);
        }

        if (ForcedDistantTargetSquad || SourceDistantAttack) {
            SourceDistantAttack = null;
            ForcedDistantTargetSquad = null;
            DistantAttackingForcedTargetSquadJustFinished = true;
        }
    }

    /// <summary>
    /// Acts only when the target differs from the current one. That covers the first call after
    /// FinishDuringDistantAttackBouncing, which resets the current target to null.
    /// </summary>
    public void NewTargetSquadForDistantAttackBouncing(ELVONEXSquadController newTarget) {
        if (CurrentDistantTargetSquad != newTarget) {
            CurrentDistantTargetSquad = newTarget;

            if (ELVONEXNetArmyController.Get() && PhotonNetwork.isMasterClient) {
                ELVONEXNetArmyController.Get().OnDistantAttackBounceStart(this, AdditionalDistantAttack.GetPreviousOwner(), newTarget);
            }
        }
    }

    /// <summary>
    /// Add custom distatn attack logic for squad
    /// </summary>
    /// <param name="newAdditionalDistantAttack"></param>
    public void BeginDuringDistantAttackBouncing(ELVONEXSquadDistantAttacks newAdditionalDistantAttack) {
        // The first component given is kept; later calls are ignored until
        // FinishDuringDistantAttackBouncing clears it.
        if (!AdditionalDistantAttack) {
            AdditionalDistantAttack = newAdditionalDistantAttack;
        }
    }

    /// <summary>
    /// Remove additional distant attacking
    /// </summary>
    public void FinishDuringDistantAttackBouncing() {
        // The stop message goes out only when an extra attack was actually held. The current
        // target is cleared in every case.
        if (AdditionalDistantAttack) {
            AdditionalDistantAttack = null;

            if (ELVONEXNetArmyController.Get() && PhotonNetwork.isMasterClient) {
                ELVONEXNetArmyController.Get().OnDistantAttackBounceStop(this);
            }
        }

        CurrentDistantTargetSquad = null;
    }
    #endregion

    /// <summary>
    /// Redraws the squad flag number, which is the sum of HPFracture over both lists. Work is
    /// skipped when nothing is forced, no tile was just reached, the active count lies in
    /// 1..PeopleCapPerSquad, and the sums, counts and flag ID all match the cache. An empty active
    /// list, or one above the cap, redraws every frame.
    /// </summary>
    public void UpdateFlagText(bool force_update = false) {
        float sum = InactivePeopleHPSum + PeopleHPSum;

        if (!force_update && !IsJustReachTile && People.Count > 0 && People.Count <= ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad) {
            if ((PeopleHPSum == LastPeopleHPSum && InactivePeopleHPSum == LastInactivePeopleHPSum && People.Count == LastPeopleCount && InactivePeople.Count == LastInactivePeopleCount) &&
                (!SquadFlag || LastFlagId == SquadFlag.GetInstanceID())) {
                return;
            }
        }

        // A replaced flag object makes every cached text element stale, so the loops below drop
        // all of them.
        bool NewFlag = false;
        if (SquadFlag && LastFlagId != SquadFlag.GetInstanceID()) {
            NewFlag = true;
        }

        // The sums are recomputed here because the early-exit test above compared the values from
        // the last UpdateHPSum.
        UpdateHPSum();
        sum = InactivePeopleHPSum + PeopleHPSum;

        //First, try to remove
        for (int i = FlagTextElements.Count - 1; i >= 0; --i) {
            if (FlagTextElements[i] == null || !FlagTextElements[i].gameObject.activeInHierarchy || NewFlag) {
                FlagTextElements.RemoveAt(i);
            }
        }

        for (int i = FlagTextMeshElements.Count - 1; i >= 0; --i) {
            if (FlagTextMeshElements[i] == null || !FlagTextMeshElements[i].gameObject.activeInHierarchy || NewFlag) {
                FlagTextMeshElements.RemoveAt(i);
            }
        }


        // Text components are searched for only when a cache is empty, so a flag keeps its found
        // elements until they die or the flag changes.
        if (SquadFlag) {
            if (FlagTextElements.Count <= 0) {
                var texts = SquadFlag.GetComponentsInChildren<Text>();
                FlagTextElements.AddRange(texts);
            }

            if (FlagTextMeshElements.Count <= 0) {
                var texts = SquadFlag.GetComponentsInChildren<TextMesh>();
                FlagTextMeshElements.AddRange(texts);
            }

            // The cache is stored only when some text was found, so a flag with no text keeps
            // getting checked every frame.
            if (FlagTextMeshElements.Count > 0 || FlagTextElements.Count > 0) {
                LastPeopleHPSum = PeopleHPSum;
                LastInactivePeopleHPSum = InactivePeopleHPSum;
                LastPeopleCount = People.Count;
                LastInactivePeopleCount = InactivePeople.Count;
            }

            LastFlagId = SquadFlag.GetInstanceID();
        }

        // With the debug option on, a fractional sum such as 7.3 is shown as 8; otherwise it is
        // printed as it is, such as 7.3.
        if (ELVONEXMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount) {
            sum = Mathf.Ceil(sum);
        }

        foreach (var FlagTextElement in FlagTextElements) {
            if (FlagTextElement) {
                FlagTextElement.text = sum.ToString();
            }
        }
        foreach (var FlagTextMeshesElement in FlagTextMeshElements) {
            if (FlagTextMeshesElement) {
                FlagTextMeshesElement.text = sum.ToString();
            }
        }
    }

    /// <summary>
    /// Empties both target text caches, so the next target flag searches for its own text again.
    /// </summary>
    void ClearTargetFlagTextElements() {
        if (TargetFlagTextElements != null) {
            for (int i = TargetFlagTextElements.Count - 1; i >= 0; --i) {
                TargetFlagTextElements.RemoveAt(i);
            }
        }
        if (TargetFlagTextMeshElements != null) {
            for (int i = TargetFlagTextMeshElements.Count - 1; i >= 0; --i) {
                TargetFlagTextMeshElements.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Prunes dead text elements and works out the target number. It merges the numbers of other
    /// same-player, same-type squads whose target flags share the tile and hides their flags. Then
    /// it caps the number at PeopleCapPerSquad and writes it out.
    /// </summary>
    void UpdateTargetFlagText() {
        if (TargetFlagTextElements != null) {
            for (int i = TargetFlagTextElements.Count - 1; i >= 0; --i) {
                if (TargetFlagTextElements[i] == null || !TargetFlagTextElements[i].gameObject.activeInHierarchy) {
                    TargetFlagTextElements.RemoveAt(i);
                }
            }
        }
        if (TargetFlagTextMeshElements != null) {
            for (int i = TargetFlagTextMeshElements.Count - 1; i >= 0; --i) {
                if (TargetFlagTextMeshElements[i] == null || !TargetFlagTextMeshElements[i].gameObject.activeInHierarchy) {
                    TargetFlagTextMeshElements.RemoveAt(i);
                }
            }
        }

        float sum = InactivePeopleHPSum + PeopleHPSum;
        // While moving with a send count, the smaller value is shown; for example, an HP sum of 12
        // with PeopleToSend 5 shows 5.
        if (Path.Count > 0 && PeopleToSend > 0) {
            sum = Mathf.Min(sum, PeopleToSend);
        }

        if (MovementTargetSquadFlag) {
            ELVONEXTileController TargetTileController = MovementTargetSquadFlag.TileUnder;
            if (TargetTileController) {
                bool Bisy = false;
                // The loop also meets this squad's own target flag; that flag is not hidden or
                // summed, and it only counts toward Bisy.
                foreach (var flag in ELVONEXWorldController.Get().AllFlags) {
                    if (flag.IsTargetFlag && flag.isActiveAndEnabled && flag.MySquad && flag.TileUnder == TargetTileController && flag.MySquad.Player == Player && flag.MySquad.SquadType == SquadType) {
                        // Each other squad's matching flag is hidden, so only one number shows. If
                        // that squad is itself sending along a path, the sum is replaced;
                        // otherwise its total is added, so 4 here plus 6 from an idle squad gives
                        // 10.
                        if (flag.MySquad != this) {
                            flag.SetVisible(false);

                            //Calc summary of Human and AI
                            if (flag.MySquad && flag.MySquad.Path.Count > 0 && flag.MySquad.PeopleToSend > 0) {
                                sum = Mathf.Min(flag.MySquad.InactivePeopleHPSum + flag.MySquad.PeopleHPSum, PeopleToSend);//Flag render icon only if is not bisy, and if is bisy, sum is only AI, and human already rendered
                            } else {
                                sum += flag.MySquad.InactivePeopleHPSum + flag.MySquad.PeopleHPSum;//Flag render icon, and if flag is bisy(have path), sum is Human + AI
                            }
                        }

                        // This is checked after the hiding above; this squad's flag is made
                        // visible only when no matching flag reports being visible.
                        if (flag.IsVisible) {
                            Bisy = true;
                        }
                    }
                }
                if (!Bisy) {
                    MovementTargetSquadFlag.SetVisible(true);
                }
            }

            // The caches fill from the current target flag only when they are empty.
            if (TargetFlagTextElements.Count <= 0) {
                var texts = MovementTargetSquadFlag.GetComponentsInChildren<Text>();
                TargetFlagTextElements.AddRange(texts);
            }
            if (TargetFlagTextMeshElements.Count <= 0) {
                var texts = MovementTargetSquadFlag.GetComponentsInChildren<TextMesh>();
                TargetFlagTextMeshElements.AddRange(texts);
            }

            if (ELVONEXMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount) {
                sum = Mathf.Ceil(sum);
            }

            // The cap is applied after any ceiling, so a merged 14 with a cap of 10 shows 10.
            if (sum > ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad) {
                sum = ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad;
            }

            if (TargetFlagTextElements != null) {
                foreach (var FlagTextElement in TargetFlagTextElements) {
                    if (FlagTextElement) {
                        FlagTextElement.text = sum.ToString();
                    }
                }
            }
            if (TargetFlagTextMeshElements != null) {
                foreach (var FlagTextMeshesElement in TargetFlagTextMeshElements) {
                    if (FlagTextMeshesElement) {
                        FlagTextMeshesElement.text = sum.ToString();
                    }
                }
            }
        } else {
            // With no target flag, the caches are emptied so that stale elements are not kept.
            ClearTargetFlagTextElements();
        }
    }



    /// <summary>
    /// Places the squad flag using one of four layouts, which are next to a building, to the side
    /// of the tile, raised over marching troops, or at the default offset. Each layout sets the
    /// flag's easing target and jumps to SetFlagDestination. It then places the target flag along
    /// MovementPath, trims the path at a blocking squad, stacks, swings and fades the target flag,
    /// and removes it once the squad is idle.
    /// </summary>
    void UpdateFlagsPositions() {
        bool OffsetFlagForPeople = false;
        bool MoveForward = false;
        // When the game is paused and the scaled delta is zero, the unscaled delta keeps the flags
        // easing.
        float delta_time = Time.deltaTime;
        if (delta_time <= 0) {
            delta_time = Time.unscaledDeltaTime;
        }
        // The flag may be moved off the troops only when the squad just arrived or has active
        // soldiers, and also either its player's army is human-controlled or 0.5 s have passed on
        // the tile. An AI squad that just arrived keeps its flag on the troops for that first half
        // second.
        CanOffsetFlagBecauseTimeSinceReachTile = (IsJustReachTile || People.Count > 0) && ((Player == ELVONEX_PLAYER.PLAYER1 && ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer1) ||
            (Player == ELVONEX_PLAYER.PLAYER2 && ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer2) || TimeSinceReachTile > 0.5f);

        // Swing phase for the blocked target flag; a FlagsSwingDelta of 0.25 gives cos(π/2) = 0,
        // so the flag sits upright at that moment.
        float cosinus = Mathf.Cos(ELVONEXWorldController.Get().FlagsSwingDelta * Mathf.PI * 2);

        //Update flag position
        if (SquadFlag && SquadTile) {
            Vector3 target_flag_pos = Vector3.zero;

            // An idle squad with troops restarts the raise ramp, so the next march raises the flag
            // from zero again.
            if (!DuringMovement && Path.Count <= 0 && People.Count > 0) {
                TimeOfMove = 0;
            }

            // True when any squad on the tile belongs to a different player, whatever that player
            // is.
            bool IsSquadBlock = false;
            for (int i = 0; i < SquadTile.SquadsList.Count; ++i) {
                if (SquadTile.SquadsList[i].Player != Player) {
                    IsSquadBlock = true;
                    break;
                }
            }

            Vector3 tile_sprite_position = SquadTile.SpritePosition;
            // Building layout: the flag goes by the building's banner when the squad is not
            // selected, is not a dragon, and has settled troops, is in combat, or is blocked.
            if (SquadTile.BuildingOnTile && !IsSelected) {

                if (People.Count > 0 && CanOffsetFlagBecauseTimeSinceReachTile ||
                    (IsDuringCombat || (IsUnderBlocking()))) {
                    if (!ThisIsDragon) {

                        //Try to place next to the building
                        TimeOfMove = 0;
                        Vector3 building_flag_pos = SquadTile.BuildingOnTile.GetRealBannerPosition();
                        Vector3 banner_pos = SquadTile.BuildingOnTile.BannerPosition + SquadTile.transform.position;
                        if (Player == ELVONEX_PLAYER.PLAYER1 && IsSquadBlock) {
                            // Mirrors about the sprite centre c as c - (x - c); with c = 2, x =
                            // 2.3 becomes 1.7.
                            banner_pos.x = tile_sprite_position.x - (banner_pos.x - tile_sprite_position.x);
                        }

                        // This value, not the eased position, is what SquadFlag.DestPosition
                        // receives.
                        target_flag_pos = banner_pos + FlagPosOffset;

                        // The Lerp goes toward the offset point, so FlagPosOffset never builds up
                        // from frame to frame.
                        SquadFlag.transform.position = Vector3.Lerp(SquadFlag.transform.position, banner_pos + FlagPosOffset, delta_time * 5);

                        OffsetFlagForPeople = true;
                        // Each layout jumps to SetFlagDestination so that exactly one of them
                        // sets the position in a frame.
                        goto SetFlagDestination;
                    }
                }
            }

            // Side layout: used when a talk cloud, a resource on MyTile, extraction, an enemy
            // dragon or a crowded tile calls for it.
            if (TalkCloud || MyTile.ResourceOnTile || IsResourcesExtracting || EnemyIsDragon || (SquadTile.SquadsList.Count > 1 && (
                SquadTile.SquadsList[0].TalkCloud || SquadTile.SquadsList[1].TalkCloud || IsDuringCombat || IsSquadBlock || OtherIsMyDragon))) {

                if (People.Count > 0 && CanOffsetFlagBecauseTimeSinceReachTile ||
                     (IsSquadBlock || IsDuringCombat)) {
                    TimeOfMove = 0;
                    // The side spot is the configured default offset from the tile's origin.
                    Vector3 side_pos = ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset() + SquadTile.transform.position;
                    if (Player == ELVONEX_PLAYER.PLAYER1 && IsSquadBlock || (Player == ELVONEX_PLAYER.PLAYER2 && SquadTile.SquadsList.Count > 1 && (SquadTile.SquadsList[0].Player == ELVONEX_PLAYER.NONE || SquadTile.SquadsList[1].Player == ELVONEX_PLAYER.NONE))) {
                        side_pos.x = tile_sprite_position.x - (side_pos.x - tile_sprite_position.x);
                    }

                    // This mirror comes after the one above, so a blocked PLAYER1 dragon is
                    // flipped twice and ends on its original side.
                    if (ThisIsDragon || EnemyIsDragon) {
                        side_pos.x = tile_sprite_position.x - (side_pos.x - tile_sprite_position.x);
                    }

                    target_flag_pos = side_pos + FlagPosOffset;
                    SquadFlag.transform.position = Vector3.Lerp(SquadFlag.transform.position, side_pos + FlagPosOffset, delta_time * 5);

                    OffsetFlagForPeople = true;
                    goto SetFlagDestination;
                }
            }

            // Marching layout: the flag rides above the average soldier position while outside
            // DuringCombat. The cases are marching with no active soldiers, not yet allowed to
            // offset, selected, standing on another player's bare tile, soldiers still gathering
            // more than 0.5 away, or moving along an unblocked path.
            if (!DuringCombat && ((People.Count <= 0 && DuringMovement) ||
                (!CanOffsetFlagBecauseTimeSinceReachTile || IsSelected || ((SquadTile.Player != Player && SquadTile.Player != ELVONEX_PLAYER.NEUTRAL && !SquadTile.BuildingOnTile && !SquadTile.ResourceOnTile) || ((!DuringMovement && People.Count <= 0 && (AvargePeoplePosition - this.transform.position).magnitude > 0.5f) ||
                (DuringMovement && Path.Count > 0 && !IsUnderBlocking() && !WaitForSquad)))))) {
                // Adding the frame delta makes the clamp below reach 1 after one second of
                // marching.
                TimeOfMove += delta_time;
                // The reported destination slides from the average position up to the raised point
                // as the ramp grows.
                target_flag_pos = Vector3.Lerp(AvargePeoplePosition, (AvargePeoplePosition + new Vector3(0, -0.06f, 0) + new Vector3(0, FlagAnimHeightPos, 0)), Mathf.Clamp(TimeOfMove, 0, 1)) + FlagPosOffset;

                Vector3 low_pos = AvargePeoplePosition + new Vector3(0, -0.06f, 0);
                Vector3 raised_pos = (AvargePeoplePosition + new Vector3(0, -0.06f, 0) + new Vector3(0, FlagAnimHeightPos, 0));
                // A dragon's flag sits at the default offset; with another squad on the tile,
                // subtracting twice the offset's x puts it on the mirrored side.
                if (ThisIsDragon) {
                    raised_pos += ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();
                    low_pos += ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();
                    if (SquadTile.SquadsList.Count > 1) {
                        raised_pos.x -= ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset().x * 2;
                        low_pos.x -= ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset().x * 2;
                    }
                }
                // The inner Lerp eases toward the low point, and the outer Lerp blends that toward
                // the raised point by the ramp; at TimeOfMove 0.5 the result is halfway between
                // them.
                SquadFlag.transform.position = Vector3.Lerp(Vector3.Lerp(SquadFlag.transform.position, low_pos + FlagPosOffset, delta_time * 5), raised_pos + FlagPosOffset, Mathf.Clamp(TimeOfMove, 0, 1));

                MoveForward = true;
                goto SetFlagDestination;

            }

            // Default layout: the flag sits at the configured offset from the squad's own
            // position.
            TimeOfMove = 0;
            Vector3 pos = this.transform.position + ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();
            // A dragon sharing its tile takes the mirrored side, like the other layouts.
            if (ThisIsDragon && SquadTile.SquadsList.Count > 1) {
                pos.x = tile_sprite_position.x - (pos.x - tile_sprite_position.x);
            }

            target_flag_pos = pos + FlagPosOffset;

            SquadFlag.transform.position = Vector3.Lerp(SquadFlag.transform.position, pos + FlagPosOffset, delta_time * 5);

            OffsetFlagForPeople = true;

            // Every layout ends here with target_flag_pos set; the offset and layering below apply
            // to whichever layout ran.
            SetFlagDestination:

            SquadFlag.DestPosition = target_flag_pos;

            //Update flag offset
            Vector3 FlagOffsetPos = new Vector3(0, (IsSelected ? 0.08f : MoveForward ? 0.06f : 0) + FlagAnimHeightPos, 0);

            // Over a building without a squad, a flag whose x lies strictly between the tile
            // centre and centre + 0.5 is lifted by 0.44; with the centre at 3, a flag at 3.2 is
            // lifted.
            if (SquadTile.BuildingOnTile && !SquadTile.BuildingOnTile.HasSquad) {
                //If custom banner higher of tile center
                if (target_flag_pos.x > SquadTile.transform.position.x) {
                    if (target_flag_pos.x < SquadTile.transform.position.x + 0.5f) {
                        FlagOffsetPos.y += 0.44f;
                    }
                }
            }

            // The local offset eases toward 0.08 when selected, 0.06 when marching, or 0
            // otherwise, plus FlagAnimHeightPos.
            SquadFlag.LocalPositionOffset = Vector3.Lerp(SquadFlag.LocalPositionOffset, FlagOffsetPos, delta_time * 5);

            //Need for particles
            if (((IsSelected ||
                (SquadFlag.TileUnder && SquadFlag.TileUnder.ResourceOnTile) ||
                    ((OffsetFlagForPeople || MoveForward) &&
                        (IsJustReachTileCount > 0 || (Path.Count <= 0 && SquadFlag.TileUnder == SquadTile))
                    )
                    || (InactivePeople.Count > 0 && !MoveForward && target_flag_pos.y != SquadFlag.transform.position.y))
                ? 1 : 0) != PrevShouldFlagBeOver) {
                // The same condition is evaluated three times; the call is made only when its 0/1
                // value differs from the last one sent.
                SquadFlag.SetToBeOver((IsSelected ||
                    (SquadFlag.TileUnder && SquadFlag.TileUnder.ResourceOnTile) ||
                        ((OffsetFlagForPeople || MoveForward) &&
                            (IsJustReachTileCount > 0 || (Path.Count <= 0 && SquadFlag.TileUnder == SquadTile))
                        )
                        || (InactivePeople.Count > 0 && !MoveForward && target_flag_pos.y != SquadFlag.transform.position.y)), false);
                // Stores the value just sent, so an unchanged condition skips the call on later
                // frames.
                PrevShouldFlagBeOver = ((IsSelected ||
                    (SquadFlag.TileUnder && SquadFlag.TileUnder.ResourceOnTile) ||
                        ((OffsetFlagForPeople || MoveForward) &&
                            (IsJustReachTileCount > 0 || (Path.Count <= 0 && SquadFlag.TileUnder == SquadTile))
                        )
                        || (InactivePeople.Count > 0 && !MoveForward && target_flag_pos.y != SquadFlag.transform.position.y))
                    ? 1 : 0);
            }
        }

        // Reset each frame before the target-flag checks below, which may clear it again.
        ShowTargetFlag = true;
        //Update flag target
        if (MovementTargetSquadFlag) {

            // This is only a fallback; both branches below overwrite it.
            Vector3 target_final_tile_pos = MovementTargetSquadFlag.transform.position;

            bool IsTargetSquadBlock = false;
            // Walks MovementPath from the start and moves the target forward one tile at a time,
            // stopping at the first blocking tile.
            if (MovementPath.Count > 0) {
                IsTargetSquadBlock = true;
                Vector3 tile_pos;
                // The target starts at the first MovementPath entry and moves forward until it
                // reaches a blocking tile.
                target_final_tile_pos = tile_pos = MovementPath[0];
                // Stays -1 when nothing blocks the path.
                int TargetSquadBlockIndex = -1;

                for (int i = 0; i < MovementPath.Count; ++i) {
                    bool Break = false;
                    tile_pos = MovementPath[i];
                    ELVONEXTileController hex_controller = ELVONEXWorldController.Get().GetTileControllerAt(tile_pos);
                    if (hex_controller && hex_controller.SquadsList.Count > 0) {

                        // A tile holding this player's finished building with a HelperSquadMorph
                        // is not checked for blockers, so the target may move onto it.
                        if (hex_controller.Player == Player && hex_controller.BuildingOnTile && //Priority for building
                            !hex_controller.BuildingOnTile.Incomplete && hex_controller.BuildingOnTile.HelperSquadMorph) {
                            goto StopIfBlocked;
                        }

                        // A blocker is another living, idle (pathless) squad of this player whose
                        // type differs.
                        foreach (var sq in hex_controller.SquadsList) {
                            if (sq && sq != this && !sq.IsKilled && sq.Path.Count <= 0 && sq.Player == Player && sq.SquadType != SquadType) {
                                Break = true;
                                TargetSquadBlockIndex = i;
                                break;
                            }
                        }
                    }
                    // When a blocker is found, target_final_tile_pos keeps the previous tile.
                    StopIfBlocked:
                    if (Break) {
                        break;
                    }
                    target_final_tile_pos = tile_pos;
                }

                // Trimming needs an index above 0; a blocker on the first entry leaves the list
                // whole. With 5 entries and a blocker at index 2, entries 4, 3 and 2 go and
                // entries 0 and 1 stay.
                if (TargetSquadBlockIndex > 0) {
                    for (int i = MovementPath.Count - 1; i >= 0; --i) {
                        MovementPath.RemoveAt(i);
                        if (i == TargetSquadBlockIndex) break;
                    }

                    // The drawn line is rebuilt from Path, not from MovementPath.
                    DrawPath.Clear();

                    ELVONEXLineDrawer.PathVertex start_vertex = null;
                    // A start vertex at the squad's position is added only when there is a path to
                    // draw.
                    if (Path.Count > 0) {
                        start_vertex = new ELVONEXLineDrawer.PathVertex();
                        start_vertex.Position = this.transform.position;
                        start_vertex.Correct = true;
                        DrawPath.Add(start_vertex);
                    }
                    for (int i = 0; i < Path.Count; i++) {
                        ELVONEXLineDrawer.PathVertex vertex = new ELVONEXLineDrawer.PathVertex();
                        vertex.Position = Path[i];
                        // Each vertex takes the squad's depth, so the line lies on one plane.
                        vertex.Position.z = this.transform.position.z;
                        vertex.Correct = true;
                        if (start_vertex != null) {
                            // Path points within 0.01 of the start vertex are skipped, so the line
                            // has no zero-length first segment.
                            if ((vertex.Position - start_vertex.Position).magnitude <= 0.01f) {
                                continue;
                            }
                        }
                        DrawPath.Add(vertex);
                    }
                    if (LineDrawer) {
                        LineDrawer.SetPath(DrawPath);
                    }
                }
            } else {
                // With no MovementPath, the target sits on the squad itself.
                IsTargetSquadBlock = false;
                target_final_tile_pos = this.transform.position;
            }

            // The flag's TileUnder follows the computed spot and may become null off the map.
            ELVONEXTileController target_hex_controller = ELVONEXWorldController.Get().GetTileControllerAt(target_final_tile_pos);
            MovementTargetSquadFlag.TileUnder = target_hex_controller;

            bool IsMySquadBlock = false;
            bool IsEnemySquadBlock = false;

            if (target_hex_controller) {
                // Splits the tile's other squads into enemy squads and this player's squads.
                for (int i = 0; i < target_hex_controller.SquadsList.Count; ++i) {
                    if (target_hex_controller.SquadsList[i].Player != Player) {
                        IsEnemySquadBlock = true;
                    } else if (target_hex_controller.SquadsList[i].Player == Player && target_hex_controller.SquadsList[i] != this) {
                        IsMySquadBlock = true;
                    }

                }

                MovementTargetSquadFlag.SetToBeOver(target_hex_controller.ResourceOnTile || MoveForward, false);
            }

            // Heading into an empty tile owned by another non-neutral player leaves the spot at
            // the tile centre and keeps IsTargetSquadBlock true, so the flag swings.
            if (IsTargetSquadBlock && target_hex_controller && target_hex_controller.Player != Player && target_hex_controller.Player != ELVONEX_PLAYER.NEUTRAL && !IsEnemySquadBlock && //If we are go to tile, that occupate by enemy party
                    !target_hex_controller.BuildingOnTile && !target_hex_controller.ResourceOnTile) {

            } else {
                IsTargetSquadBlock = false;
                // In every other case the swing is off, and the spot moves to the default offset
                // when the squad has settled or the tile is its own, crowded, built on or holds a
                // resource.
                if (CanOffsetFlagBecauseTimeSinceReachTile && Path.Count <= 0 && !MoveForward || ((MyTile == target_hex_controller && (MyTile.Player == Player || MyTile.Player == ELVONEX_PLAYER.NEUTRAL) || (
                            IsEnemySquadBlock || IsMySquadBlock || target_hex_controller.BuildingOnTile || target_hex_controller.ResourceOnTile)))) {
                    target_final_tile_pos += ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset();
                }
            }

            bool SkipTargetFlagOffset = false;

            if (target_hex_controller) {
                // The mirror rule matches the squad flag's. PLAYER1 facing an enemy, PLAYER2
                // sharing a tile with a non-dragon NONE squad, or a single enemy squad alone on
                // the tile all flip the x.
                bool Left = (Player == ELVONEX_PLAYER.PLAYER1 && IsEnemySquadBlock);
                bool Right = (Player == ELVONEX_PLAYER.PLAYER2 && target_hex_controller.SquadsList.Count > 1 && ((target_hex_controller.SquadsList[0].Player == ELVONEX_PLAYER.NONE && !target_hex_controller.SquadsList[0].ThisIsDragon) || (target_hex_controller.SquadsList[1].Player == ELVONEX_PLAYER.NONE && !target_hex_controller.SquadsList[1].ThisIsDragon)));

                if ((Left || Right)
                    || ((IsEnemySquadBlock && target_hex_controller.SquadsList.Count == 1))) {
                    target_final_tile_pos.x = target_hex_controller.SpritePosition.x - (target_final_tile_pos.x - target_hex_controller.SpritePosition.x);
                }
            }

            // A new target flag jumps straight to its spot; otherwise it eases there at five times
            // the frame delta.
            if (JustCreatetNewTargetFlag) {
                MovementTargetSquadFlag.transform.position = target_final_tile_pos;
            } else {
                MovementTargetSquadFlag.transform.position = Vector3.Lerp(MovementTargetSquadFlag.transform.position, target_final_tile_pos, delta_time * 5);
            }
            MovementTargetSquadFlag.DestPosition = target_final_tile_pos;

            //Fake animation
            Vector3 MovementTargetFlagOffsetPos = new Vector3(0, 0, 0);

            // Bookkeeping for other visible flags standing on the same spot as the target flag.
            bool bonus_offset = false;
            bool has_stacked_flags = false;
            float building_local_pos_offset = 0;
            int squads_on_tile = 0;

            ELVONEXTileController tile_of_MovementTargetSquadFlag = MovementTargetSquadFlag.TileUnder;

            if (!SkipTargetFlagOffset && tile_of_MovementTargetSquadFlag) {
                // Counts other visible flags on the same tile whose destination x is within 0.2 of
                // the target flag's.
                foreach (var flag in ELVONEXWorldController.Get().AllFlags) {
                    if (flag.IsVisible && flag.isActiveAndEnabled && flag.MySquad && flag.TileUnder && flag.TileUnder == tile_of_MovementTargetSquadFlag && flag != SquadFlag && Mathf.Abs(flag.DestPosition.x - MovementTargetSquadFlag.DestPosition.x) <= 0.2f) {
                        // Because && binds tighter than ||, a flag counts when it is not a target
                        // flag, or when it has another squad type and this target flag was reset
                        // more recently.
                        if (flag.MySquad.SquadType != SquadType && MovementTargetSquadFlag.TimeStampSinceLastReset > flag.TimeStampSinceLastReset || !flag.IsTargetFlag) {
                            // Meeting its own target flag here stops the swing.
                            if (flag == MovementTargetSquadFlag) {
                                IsTargetSquadBlock = false;
                            } else {
                                if (flag.IsWatchtower) {
                                    bonus_offset = true;
                                }

                                //check building local position
                                if (flag.VisualPartsObject) {
                                    // Adds the building's lift above the tile sprite and eases
                                    // that flag's tilt back to level.
                                    building_local_pos_offset += flag.VisualPartsObject.transform.localPosition.y - flag.TileUnder.SpriteLocalPosition.y;
                                    Vector3 lt = flag.VisualPartsObject.transform.localEulerAngles;
                                    lt.z = Mathf.LerpAngle(lt.z, 0, delta_time * 10f);
                                    flag.VisualPartsObject.transform.localEulerAngles = lt;
                                }

                                squads_on_tile += 1;

                                has_stacked_flags = true;
                            }
                        }
                    }
                }
            }

            bool showFlag = true;
            if (target_hex_controller) {
                bool building_offset = target_hex_controller.BuildingOnTile && !target_hex_controller.BuildingOnTile.HasSquad;
                if (has_stacked_flags) {
                    // More than one stacked flag hides this target flag and counts the stack as
                    // one.
                    if (squads_on_tile > 1) {
                        squads_on_tile = 1;
                        showFlag = false;
                        ShowTargetFlag = false;
                    } else {
                        showFlag = true;
                    }

                    // DestPosition was set fresh this frame, so the 0.04 world lift with one
                    // stacked flag does not build up; the local offset adds 0.64 plus the building
                    // lift.
                    MovementTargetFlagOffsetPos.y += 0.64f * squads_on_tile + building_local_pos_offset;
                    MovementTargetSquadFlag.transform.position = MovementTargetSquadFlag.DestPosition = (MovementTargetSquadFlag.DestPosition + new Vector3(0, 0.02f + 0.02f * squads_on_tile, 0));

                    // A watchtower underneath adds another 0.3.
                    if (bonus_offset) {
                        MovementTargetFlagOffsetPos.y += 0.3f;
                    }

                }
                // Uses the same 0.44 band as the squad flag, measured on the target flag's
                // destination.
                if (building_offset) {
                    if (MovementTargetSquadFlag.DestPosition.x > target_hex_controller.transform.position.x) {
                        if (MovementTargetSquadFlag.DestPosition.x < target_hex_controller.transform.position.x + 0.5f) {
                            MovementTargetFlagOffsetPos.y += 0.44f;
                        }
                    }
                }
            }
            if (MovementTargetSquadFlag.VisualPartsObject) {
                // A blocked target flag swings up to ±15° with the shared phase; otherwise it
                // eases back to upright.
                if (IsTargetSquadBlock) {
                    Vector3 lt = MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles;
                    lt.z = Mathf.LerpAngle(lt.z, cosinus * 15f, Mathf.Clamp(delta_time * 10f, 0, 1));
                    MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles = lt;
                } else {
                    Vector3 lt = MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles;
                    lt.z = Mathf.LerpAngle(lt.z, 0, delta_time * 10f);
                    MovementTargetSquadFlag.VisualPartsObject.transform.localEulerAngles = lt;
                }
            }

            if (showFlag) {
                ShowTargetFlag = true;
            }


            //now update opacity of flag, it mustbe invisible is flag not far away
            Vector3 new_pos = MovementTargetSquadFlag.transform.position;
            // Depth is ignored; a target flag within 0.01 of the squad flag is hidden.
            new_pos.z = SquadFlag.transform.position.z;
            float dist = (new_pos - SquadFlag.transform.position).magnitude;
            if (dist < 0.01f) {
                ShowTargetFlag = false;
            }

            if (target_hex_controller) {
                // Opacity is the flag gap divided by the default offset length, whose length is
                // clamped to at least 0.0001 to avoid dividing by zero. With an offset of 0.4 and
                // a gap of 0.2 this gives 0.5, which becomes 0.375 after the 0.75 factor below.
                float offset_length = Mathf.Clamp(ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset().magnitude, 0.0001f, 1);
                Vector3 squad_flag_pos = SquadFlag.transform.position;
                squad_flag_pos.z = MovementTargetSquadFlag.transform.position.z;
                float squad_flag_dist = (squad_flag_pos - MovementTargetSquadFlag.transform.position).magnitude;
                float opacity = Mathf.Clamp(squad_flag_dist / offset_length, 0f, 1f);

                // While marching within its own tile, the flag also fades within 0.2 of the
                // default spot; at a distance of 0.1 the factor is 0.5.
                if (MoveForward && MyTile == target_hex_controller && People.Count > 0) {
                    float default_spot_dist;
                    float fade_dist = 0.2f;
                    Vector3 target_pos = MovementTargetSquadFlag.transform.position;
                    target_pos.z = target_hex_controller.transform.position.z;
                    default_spot_dist = (target_pos - (target_hex_controller.transform.position + ELVONEXMainConfig.Get().GraphicsSettings.GetDefaultFlagOffset())).magnitude;
                    opacity *= Mathf.Clamp(default_spot_dist / fade_dist, 0f, 1f);
                }

                MovementTargetSquadFlag.SetOpacity(opacity * 0.75f, true);
            }

            // Eases faster (7 instead of 5) when flags are stacked.
            MovementTargetSquadFlag.LocalPositionOffset = Vector3.Lerp(MovementTargetSquadFlag.LocalPositionOffset, MovementTargetFlagOffsetPos + new Vector3(0, FlagAnimHeightPos, 0), delta_time * (squads_on_tile > 0 ? 7 : 5));

            if (!DuringMovement && Path.Count <= 0) {  //Remove target flag position
                // Removal also clears MovementPath and the drawn line.
                if (!MoveForward || IsDuringControll) {
                    if (People.Count > 0) { // It is False condition, but was added tu stable route movement
                        RemoveTargetFlag();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes the new player to every soldier in both lists.
    /// </summary>
    public void SetPlayer(ELVONEX_PLAYER player) {
        Player = player;
        foreach (var person in People) {
            person.SetPlayer(player);
        }
        foreach (var person in InactivePeople) {
            person.SetPlayer(player);
        }
    }

    /// <summary>
    /// Creates count soldiers from PersonPrefab on the squad's position; each spreads itself inside
    /// the tile as it wakes.
    /// </summary>
    public void IniPersonsByCount(int count) {
        // Replaces the count rather than adding to it, so a second call overwrites the first
        // count.
        InitialPersonCount = count;
        for (int i = 0; i < count; ++i) {
            // With the prefab off, each clone starts inactive; MySquad is set on the clone before
            // it is switched on. Switching the prefab back on restores it for later calls.
            PersonPrefab.SetActive(false);
            GameObject personObject = Instantiate(PersonPrefab, transform.position, Quaternion.identity) as GameObject;
            PersonPrefab.SetActive(true);
            ELVONEXSquadPersonController person = personObject.GetComponent<ELVONEXSquadPersonController>();
            person.MySquad = this;
            personObject.SetActive(true);
            person.SetPlayer(Player);
            People.Add(person);
        }
        // Refreshes the sums so that the new soldiers count at once.
        UpdateHPSum();
    }

    /// <summary>
    /// Adds each soldier's HPFracture; soldiers at 1, 1 and 0.5 give 2.5.
    /// </summary>
    public void UpdateHPSum() {
        PeopleHPSum = 0f;
        foreach (var person in People) {
            PeopleHPSum += person.HPFracture;
        }
        InactivePeopleHPSum = 0f;
        foreach (var person in InactivePeople) {
            InactivePeopleHPSum += person.HPFracture;
        }
    }

    /// <summary>
    /// The path is blocked while a living enemy squad stands on its next tile.
    /// </summary>
    public bool IsUnderBlocking() {
        // Only the next step, Path[0], is checked; an empty path is never blocked.
        if (Path.Count <= 0) {
            return false;
        }
        ELVONEXTileController next_tile = ELVONEXWorldController.Get().GetTileControllerAt(Path[0]);
        if (next_tile) {
            foreach (var squad in next_tile.SquadsList) {
                if (squad && squad != this && squad.Player != Player && !squad.IsKilled) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Destroys the target flag's GameObject, clears both paths and sends the empty path to the
    /// line drawer, so the drawn line disappears.
    /// </summary>
    public void RemoveTargetFlag() {
        if (MovementTargetSquadFlag) {
            Destroy(MovementTargetSquadFlag.gameObject);
            MovementTargetSquadFlag = null;
        }
        MovementPath.Clear();
        DrawPath.Clear();
        if (LineDrawer) {
            LineDrawer.SetPath(DrawPath);
        }
    }
    #endregion

    #region Priv Methods
    /// <summary>
    /// Registers the squad; the world controller must already exist, because Get() is used here
    /// without a check.
    /// </summary>
    void Awake() {
        ELVONEXWorldController.Get().AllSquads.Add(this);
    }

    /// <summary>
    /// Unregisters from the world and from its tile, so neither keeps a destroyed squad.
    /// </summary>
    void OnDestroy() {
        if (ELVONEXWorldController.Get()) {
            ELVONEXWorldController.Get().AllSquads.Remove(this);
        }
        if (SquadTile) {
            SquadTile.SquadsList.Remove(this);
        }
    }

    /// <summary>
    /// Runs the squad each frame: follows its tile, sorts its soldiers into People (active) and
    /// InactivePeople (walking, not yet active), ticks the living ones, whose own Update stays off
    /// after their Start, keeps the HP sums and positions, and redraws and places the banners.
    /// </summary>
    void Update() {
        ELVONEXTileController tile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
        // Also true on the first frame, when SquadTile is still null, so the squad registers on
        // its starting tile.
        IsJustReachTile = tile != SquadTile;
        if (IsJustReachTile) {
            if (SquadTile) {
                SquadTile.SquadsList.Remove(this);
            }
            SquadTile = tile;
            SquadTile.SquadsList.Add(this);
            TimeSinceReachTile = 0f;
            // This keeps IsJustReachTileCount above zero on the arrival frame and the one frame
            // after it.
            IsJustReachTileCount = JustReachTileFrames;
        } else {
            TimeSinceReachTile += Time.deltaTime;
            if (IsJustReachTileCount > 0) {
                --IsJustReachTileCount;
            }
        }

        // The dead leave the squad; SetIsDie turns their own updates back on.
        bool lost_people = false;
        // The lists are walked backwards so that RemoveAt does not skip entries. The first loop
        // moves inactive soldiers out; the second moves soldiers that became active back in.
        for (int i = People.Count - 1; i >= 0; --i) {
            ELVONEXSquadPersonController person = People[i];
            if (!person || person.IsDie) {
                People.RemoveAt(i);
                lost_people = true;
            } else if (!person.IsActive) {
                People.RemoveAt(i);
                InactivePeople.Add(person);
            }
        }
        for (int i = InactivePeople.Count - 1; i >= 0; --i) {
            ELVONEXSquadPersonController person = InactivePeople[i];
            if (!person || person.IsDie) {
                InactivePeople.RemoveAt(i);
                lost_people = true;
            } else if (person.IsActive) {
                InactivePeople.RemoveAt(i);
                People.Add(person);
            }
        }
        // Set only on the frame a loss empties the squad; a squad that starts empty is not marked
        // killed.
        if (lost_people && People.Count + InactivePeople.Count <= 0) {
            IsKilled = true;
        }

        // A soldier still enabled has not run its Start yet, so the engine updates it.
        DuringMovement = false;
        IsDuringCombat = false;
        Vector3 people_sum = Vector3.zero;
        foreach (var person in People) {
            if (!person.enabled) {
                person.Tick();
                person.UpdatePerson();
            }
            DuringMovement |= person.DuringMovement;
            IsDuringCombat |= person.InCombat;
            people_sum += person.transform.position;
        }
        // With active soldiers at x = 0 and 2 and an inactive one at x = 4, CurrentPosition is 1
        // and AvargePeoplePosition is 2.
        CurrentPosition = People.Count > 0 ? people_sum * (1f / People.Count) : transform.position;
        foreach (var person in InactivePeople) {
            if (!person.enabled) {
                person.Tick();
                person.UpdatePerson();
            }
            DuringMovement |= person.DuringMovement;
            // people_sum keeps adding on top of the active soldiers, so the average below covers
            // both lists.
            people_sum += person.transform.position;
        }
        int people_count = People.Count + InactivePeople.Count;
        AvargePeoplePosition = people_count > 0 ? people_sum * (1f / people_count) : transform.position;
        // The sums are refreshed before the flag text is checked against its cache.
        UpdateHPSum();

        // The banner goes by the tile the troops are on, which differs from SquadTile while they walk.
        MyTile = ELVONEXWorldController.Get().GetTileControllerAt(AvargePeoplePosition);
        // Falls back to SquadTile when the average position is off the map.
        if (!MyTile) {
            MyTile = SquadTile;
        }
        // LookAtDir keeps its last value when there is no path.
        if (Path.Count > 0) {
            LookAtDir = (Path[0] - transform.position).normalized;
        }

        // Both flags are pointed back to this squad every frame, and the squad flag's tile follows
        // the troops.
        if (SquadFlag) {
            SquadFlag.MySquad = this;
            SquadFlag.TileUnder = MyTile;
        }
        if (MovementTargetSquadFlag) {
            MovementTargetSquadFlag.MySquad = this;
        }
        // The order matters: the text uses this frame's sums, and the positioning step sets
        // ShowTargetFlag, which is read just below.
        UpdateFlagText();
        UpdateTargetFlagText();
        UpdateFlagsPositions();
        // The hide happens after positioning, so the visibility set in UpdateTargetFlagText can be
        // overridden.
        if (MovementTargetSquadFlag && !ShowTargetFlag) {
            MovementTargetSquadFlag.SetVisible(false);
        }
        // The snap lasts for one frame only.
        JustCreatetNewTargetFlag = false;
    }

    /// <summary>
    /// Runs the late step for soldiers whose own LateUpdate is off, in both lists.
    /// </summary>
    void LateUpdate() {
        foreach (var person in People) {
            if (!person.enabled) {
                person.LateUpdatePerson();
            }
        }
        foreach (var person in InactivePeople) {
            if (!person.enabled) {
                person.LateUpdatePerson();
            }
        }
    }
    #endregion
}
