/*
 * Drives one squad member on the tile map. It places the member at a random offset inside its
 * tile, or inside a resource's extracting area pushed off building edges, then moves it between
 * StartPos and DestPos with constant acceleration. It keeps the Animator, the complex sprite
 * animator, the facing sign, the shadow and the colour in step with its combat, dig, idle, look-at
 * and death states. Tick advances movement and state timers, UpdatePerson tracks the tile
 * underneath and runs the death sequence (fall, ground hit, mountain slide, exploding into
 * chunks), and LateUpdatePerson positions the visual child, fades, tints and counts down to
 * destroying the corpse. The Have/Is flags cache what Awake found, and OnDestroy clears them so
 * later calls skip the missing objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ELVONEXSquadPersonController : MonoBehaviour
{
	/// <summary>
	/// Refreshed by UpdateTileUnderPerson from the person's ground position; HaveTileUnderPerson
	/// mirrors whether it is non-null and gates every read of it.
	/// </summary>
	[HideInInspector]
	public ELVONEXTileController TileUnderPerson = null;
	/// <summary>
	/// Last non-null tile found by UpdateTileUnderPerson. After death, when the sorter reports the
	/// body out of bounds, it restores TileUnderPerson so landing and sprite logic still have a
	/// tile.
	/// </summary>
	private ELVONEXTileController LastTileUnderPerson = null;
	private ELVONEXTileController PrevTileUnderPerson = null;
	/// <summary>
	/// Captured by BeginMove before a move starts, so it holds the tile the person left from.
	/// </summary>
	[HideInInspector]
	public ELVONEXTileController StartTileUnderPerson = null;
	[HideInInspector]
	public bool HaveTileUnderPerson = false;
	/// <summary>
	/// Child named "VisualPerson" found in Awake. RefreshScale flips its x scale,
	/// UpdateVisualPersonObject sets its local position, and OnDestroy destroys it together with
	/// this object.
	/// </summary>
	[HideInInspector]
	public GameObject VisualPersonObject = null;
	private bool HaveVisualPersonObject = false;
	[HideInInspector]
	public GameObject AnimPersonContainerObject = null;
	private bool HaveAnimPersonContainerObject = false;
	/// <summary>
	/// Child "AnimPerson", looked up under "AnimPersonContainer" if that exists, otherwise directly
	/// under VisualPerson. Without it Tick, UpdatePerson and LateUpdatePerson destroy the whole
	/// person.
	/// </summary>
	public GameObject AnimPersonObject = null;
	private bool HaveAnimPersonObject = false;
	[HideInInspector]
	public SpriteRenderer AnimPersonRender = null;
	private Sprite lastDefaultSprite = null;
	private bool HaveAnimPersonRender = false;
	private ELVONEXComplexSpriteAnimator MyComplexSpriteAnimator = null;
	private bool IsMyComplexSpriteAnimator = false;
	[HideInInspector]
	public Animator MyAnimator = null;
	private bool IsMyAnimator = false;
	/// <summary>
	/// Disabled in Awake and enabled again only by the ordinary death branch of SetIsDie, so the
	/// container animation plays just for that death.
	/// </summary>
	public Animator AnimPersonContainerAnimator = null;
	[HideInInspector]
	public ELVONEXSpriteSwapper MySwapper = null;
	public ELVONEXSpriteSorter MySorter = null;
	private bool HaveMySorter = false;
	[HideInInspector]
	public float DefaultAddZToSorting = 0f;
	[HideInInspector]
	public bool IsJustActivate = false;
	[HideInInspector]
	public bool IsNewPerson = false;
	[HideInInspector]
	public bool IsDie = false;
	/// <summary>
	/// Seconds since SetIsDie(true), accumulated in UpdatePerson; drives the ground-hit check and
	/// the explode timing.
	/// </summary>
	private float TimeSinceDie = 0f;
	/// <summary>
	/// True when the death used the "DieAnother" variant (kicked back by a parabolic move); selects
	/// the Another/YetAnother die sprites and a faster blood drift.
	/// </summary>
	private bool IsDieAnother = false;
	/// <summary>
	/// Chosen in SetIsDie from how far the kickback throw went relative to the configured range;
	/// picks the YetAnother sprite over the Another sprite after landing.
	/// </summary>
	private bool SetYetAnotherDieSprite = false;

	/// <summary>
	/// -1 means no idle re-facing countdown is pending; LateUpdatePerson arms it with a short
	/// random delay and calls RefreshScale when it expires.
	/// </summary>
	private float refreshScaleDelay = -1f;

	public bool IsActive = true;
	/// <summary>
	/// Counts down in Tick while IsActive is false. BeginMoveWithoutActivationChange overwrites it
	/// with the distance-scaled move time, so activation comes when the move would end.
	/// </summary>
	private float RemainingTimeToActive = 0f;
	private float TimeToActive = 0f;

	private float RemainingTimeToMove = 0f;
	private float TimeToMove = 0f;
	private float PrevTimeToMove = 0f;
	private float PrevBeginSpeedMult = 0f;
	private float PrevEndSpeedMult = 0f;
	/// <summary>
	/// While above zero, Tick counts it down, freezes the move and sets the Animator speed to 0.
	/// BeginMoveWithoutActivationChange resets it to 0.
	/// </summary>
	private float StartDelay = 0f;
	/// <summary>
	/// A diagonal move first heads for DiagonalMoveCrossPos, then bends toward DestPos at the
	/// halfway point of the move time.
	/// </summary>
	private bool IsGoDiagonal = false;
	private Vector3 DiagonalMoveCrossPos;
	/// <summary>
	/// An x of -666 means "no return trip". Otherwise, when a move ends, Tick starts another move
	/// back to this point.
	/// </summary>
	private Vector3 ComeBackToPos = new Vector3(-666f, -666f, -666f);

	/// <summary>
	/// Counts up after death in LateUpdatePerson. It may start negative by the configured corpse
	/// lifetime, which delays both fade-out and destruction.
	/// </summary>
	private float AfterDieTimer = 0f;
	/// <summary>
	/// These three times are measured on AfterDieTimer: fading starts at the first, lasts the
	/// second, and the object is destroyed at the third.
	/// </summary>
	public float TimeToStartFadeOutAfterDie = 1.25f;
	public float TimeToFadeOutAfterDie = 1.25f;
	public float TimeToDestroyAfterDie = 2.5f;

	/// <summary>
	/// True once this corpse has been added to the world's CurrentPersonCorpsesOnSceneCount;
	/// OnDestroy decrements the counter only in that case.
	/// </summary>
	private bool WasSetAfterDieTimerToGlobalTime = false;

	/// <summary>
	/// A single person, or a member of a dragon squad, gets a zero MoveOffset and stands at the
	/// tile centre.
	/// </summary>
	public bool IsSinglePerson = false;
	/// <summary>
	/// When set, DefaultLocalPosition replaces the random offset after it is drawn, and is then
	/// clamped to the tile like any other offset.
	/// </summary>
	public bool HaveDefaultLocalPosition = false;
	public Vector2 DefaultLocalPosition = Vector2.zero;
	/// <summary>
	/// When false, ResetOffset uses a fixed spacing of 0.35 instead of scaling 0.25 by squad size
	/// and people scale.
	/// </summary>
	public bool DoSpacingRatio = true;
	/// <summary>
	/// Ground or anim position at the end of the last LateUpdatePerson; compared against the
	/// current position to decide whether the tile and visual offsets need recomputing.
	/// </summary>
	private Vector3 LastPosition = new Vector3();
	[HideInInspector]
	public Vector3 StartPos = new Vector3();
	[HideInInspector]
	public Vector3 DestPos = new Vector3();
	/// <summary>
	/// Offset of the person from its tile centre. ResetOffset always clamps it to [-0.5, 0.5] on x
	/// and y, so it stays inside the tile.
	/// </summary>
	[HideInInspector]
	public Vector3 MoveOffset = new Vector3();
	/// <summary>
	/// Scales both movement time and activation countdown in Tick, on top of the foreign-tile
	/// multiplier.
	/// </summary>
	private float MovementSpeedMultiplier = 1f;
	[HideInInspector]
	public Vector3 CurrentAnimPersonPos = new Vector3();
	[HideInInspector]
	public Vector3 CurrentPos = new Vector3();
	[HideInInspector]
	public int CurrentSpriteOrder = 0;
	/// <summary>
	/// Starts at 1 and is multiplied in Awake by the configured DefaultHPFracture;
	/// ComparePersonByHPFracture sorts people by it.
	/// </summary>
	public float HPFracture = 1f;
	/// <summary>
	/// Unit direction of the current move, except after a diagonal bend, where it is scaled so the
	/// longer path finishes on time.
	/// </summary>
	private Vector3 Dir = new Vector3();
	private Vector3 LookAtDir = new Vector3();
	[HideInInspector]
	public bool InLookAt = false;
	/// <summary>
	/// An x of -666 means no killing side. RefreshScale rounds x to -1, 0 or 1 and faces the person
	/// opposite to it.
	/// </summary>
	[HideInInspector]
	public Vector2 KillFromSide = new Vector2(-666f, -666f);
	/// <summary>
	/// Constant acceleration of the move, (EndSpeed - BeginSpeed) / TimeToMove, used in the
	/// distance formula in Tick.
	/// </summary>
	private float Acceleration = 0f;
	private float BeginSpeed = 1f;
	private float EndSpeed = 1f;
	[HideInInspector]
	public bool DuringMovement = false;
	private bool LastDuringMovement = false;
	private Vector2 LastMoveDir = Vector2.zero;
	[HideInInspector]
	public bool InCombat = false;
	[HideInInspector]
	public Vector3 TileUnderPersonPosBeforeKill = new Vector3(0f, 0f, 0f);
	private Vector3 RealPosBeforeKill = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Facing sign, +1 or -1, computed by RefreshScale and written into the x scale. It also
	/// decides the kickback direction and the explode-chunk direction at death.
	/// </summary>
	private float Sign = 1f;
	[HideInInspector]
	public GameObject BloodSourceObject = null;
	/// <summary>
	/// Chunk named "Spine1" of the exploded corpse; LateUpdatePerson keeps the blood source on it.
	/// </summary>
	private GameObject BloodSourceObjectFollowObject = null;
	private bool WasExplode = false;
	[HideInInspector]
	public bool HaveBloodSourceObject = false;
	private float BloodSplashTime = 8f;

	/// <summary>
	/// Owner of this person; selects animator controllers, animation groups and per-player sprites.
	/// Start sends it through SendMessage so every component receives it.
	/// </summary>
	private ELVONEX_PLAYER Player = ELVONEX_PLAYER.NEUTRAL;
	/// <summary>
	/// Random delay before the combat animation starts; -666 marks that it already started, and the
	/// &gt;= 0 checks in Tick stop further counting.
	/// </summary>
	private float TimeToStartCombatAnimation = 0f;
	private bool InDig = false;
	private bool InIdleWait = false;
	private bool IsIdle = false;
	/// <summary>
	/// Cleared by every SetIdleWait(false). The idle branch of Tick then only re-arms it, so
	/// idle-wait resumes at the earliest one Tick later.
	/// </summary>
	private bool CanDoIdleWaitInNextFrame = true;
	/// <summary>
	/// Same scheme as the combat delay: set by SetDig on entry, counted down in Tick, with -666
	/// marking that it fired.
	/// </summary>
	private float TimeToStartDigAnimation = 0f;
	/// <summary>
	/// Side chosen at random when the dig animation starts; RefreshScale uses it as the facing sign
	/// while digging.
	/// </summary>
	private float DigSide = -1f;
	/// <summary>
	/// Delay before the IdleWait animator flag is turned off; also passed as a start delay to idle
	/// animations.
	/// </summary>
	private float TimeToStopIdleWaitAnimation = 0f;
	[HideInInspector]
	public bool InDistantCombat = false;
	[HideInInspector]
	public bool InRegeneration = false;
	[HideInInspector]
	public bool HasTarget = false;
	/// <summary>
	/// Incremented on every Tick. Once it reaches 2 while HasTarget is set, Tick drops the target
	/// and stops distant combat and regeneration, so whatever keeps a target must reset it to 0
	/// each Tick.
	/// </summary>
	[HideInInspector]
	public int TickToResetTarget = 0;

	[HideInInspector]
	public Vector3 InitialLocalPos = new Vector3();
	/// <summary>
	/// Used by UpdateVisualPersonObject. Tick declares a local NewPos that hides this field inside
	/// its body.
	/// </summary>
	private Vector3 NewPos = new Vector3();
	[HideInInspector]
	public Vector3 AdditionalOffsetPos = new Vector3();
	private Vector3 LastAdditionalOffsetPos = new Vector3();
	/// <summary>
	/// Mix factor toward the selection colour, set by NotifyHighlight and applied in
	/// LateUpdatePerson while highlighted.
	/// </summary>
	private float BlinkDelta = 0f;
	[HideInInspector]
	public float MaxBornTime = 0.25f;
	private bool WasBornFinish = false;
	[HideInInspector]
	public float BornTime = 0f;
	/// <summary>
	/// Set to 2 by NotifyHighlight and decremented per UpdatePerson, so a highlight lasts two
	/// updates unless renewed.
	/// </summary>
	private int HighlightTick = 0;
	private bool IsHighlighted = false;
	[HideInInspector]
	public float PersonSpacingRatio = 1f;
	private bool WasMoveWithOffset = false;
	private bool IsFirstUpdateVisual = true;
	[HideInInspector]
	public ELVONEXSquadController MySquad = null;
	[HideInInspector]
	public GameObject MirrorObject = null;
	/// <summary>
	/// DefaultPersonColor can be changed through SetDefaultPersonColor. OriginalDefaultPersonColor
	/// is the colour read from the sprite in Awake, and ResetDefaultPersonColor restores it.
	/// </summary>
	private Color DefaultPersonColor = new Color(1f, 1f, 1f, 1f);
	private Color OriginalDefaultPersonColor = new Color(1f, 1f, 1f, 1f);
	/// <summary>
	/// Left at the default all-zero colour, so the shadow stays black; UpdateShadow only changes
	/// its alpha.
	/// </summary>
	private Color ShadowColor;
	public GameObject ShadowPrefab = null;
	private GameObject ShadowUnderPersonObject = null;
	[HideInInspector]
	public SpriteRenderer ShadowUnderPersonRenderer = null;
	private bool HaveShadowUnderPersonRenderer = false;
	[Header("Sprites to swap during game")]
	public Sprite P1DrowningPersonSprite = null;
	public Sprite P2DrowningPersonSprite = null;
	public Sprite PNeutralDrowningPersonSprite = null;
	public float DrowningPersonRotation = 0f;
	/// <summary>
	/// Each Have*Sprite flag is set in Awake only when all three player variants (P1, P2, neutral)
	/// are assigned.
	/// </summary>
	private bool HaveDrowningPersonSprite = false;
	public Sprite P1PersonDieSprite = null;
	public Sprite P2PersonDieSprite = null;
	public Sprite PNeutralPersonDieSprite = null;
	private bool HavePersonDieSprite = false;
	public Sprite P1AnotherPersonDieSprite = null;
	public Sprite P2AnotherPersonDieSprite = null;
	public Sprite PNeutralAnotherPersonDieSprite = null;
	private bool HaveAnotherPersonDieSprite = false;
	public Sprite P1YetAnotherPersonDieSprite = null;
	public Sprite P2YetAnotherPersonDieSprite = null;
	public Sprite PNeutralYetAnotherPersonDieSprite = null;
	private bool HaveYetAnotherPersonDieSprite = false;
	public Sprite P1MountainSlidingSprite = null;
	public Sprite P2MountainSlidingSprite = null;
	public Sprite PNeutralMountainSlidingSprite = null;
	private bool HaveMountainSlidingSprite = false;
	private int NewColorTick = 0;
	[HideInInspector]
	public float DestPersonBlackout = 0f;
	[HideInInspector]
	public float PrevDestPersonBlackout = 0f;
	/// <summary>
	/// Ramps in unscaled time between 0 and MaxChangeVisibleTimer; reaching 0 while hidden
	/// deactivates the object.
	/// </summary>
	private float ChangeVisibleTimer = 0f;
	private float MaxChangeVisibleTimer = 0.2f;
	private bool IsVisible = true;
	public Sprite P1ExplodeCorpseSprite = null;
	public Sprite P2ExplodeCorpseSprite = null;
	public Sprite PNeutralExplodeCorpseSprite = null;
	[HideInInspector]
	public bool HaveExplodeCorpseSprite = false;
	public GameObject ExplodeCorpseChunksObject = null;
	private bool IsExplodeCorpseChunksObject = false;
	private bool IsExplodeDie = false;
	private bool IsExplodeDieByHitTheGround = false;
	public ELVONEXParabolicMove ParabolicMove = null;
	public AnimatorOverrideController Player1Animator = null;
	public AnimatorOverrideController Player2Animator = null;
	public AnimatorOverrideController NeutralAnimator = null;
	[HideInInspector]
	public bool IsOffsetFromManualSpacing = false;
	/// <summary>
	/// Set while a dead body slides down a mountain tile. WasStopMountainsSliding latches once
	/// sliding ends, so the body rests and the sliding sprite is used on landing.
	/// </summary>
	private bool IsDuringMountainSliding = false;
	private bool WasStopMountainsSliding = false;
	/// <summary>
	/// Random per-person stop height for mountain slides, in [0, 0.2], chosen in Awake.
	/// </summary>
	private float AdditionalOffsetWhenStopInMountains = 0f;
	[HideInInspector]
	public bool WasStart = false;

	// <Drowning>

	/// <summary>
	/// была ли коснцовка с землёй
	/// </summary>
	private bool WasHitInGround = false;

	/// <summary>
	/// таймер тонуть + задержка перед тонуть
	/// </summary>
	private float DrowningTimer = 0f;

	/// <summary>
	/// главная дельта тонуть
	/// </summary>
	[HideInInspector]
	public float DrowningDelta = 0f;

	/// <summary>
	/// сколько будет длится тонеие
	/// </summary>
	private float DrowningTime = 1.5f;

	// </Drowning>

	/// <summary>
	/// вызывается при уничтожении
	/// </summary>
	private bool WasDestroy = false;

	#region LinkedList Support

	/// <summary>
	/// Node holding this person, created once per instance, so the person can be linked into a
	/// LinkedList without allocating a node each time.
	/// </summary>
	public LinkedListNode<ELVONEXSquadPersonController> LLNode;

	/// <summary>
	/// Unity creates MonoBehaviours itself; this constructor only prepares LLNode and does no Unity
	/// work.
	/// </summary>
	public ELVONEXSquadPersonController()
	{
		LLNode = new LinkedListNode<ELVONEXSquadPersonController>(this);
	}

	#endregion doubly linkedlist support
    	
	/// <summary>
	/// Shared by every person and set in each Awake.
	/// </summary>
	static ELVONEXMainConfig MainConfig = null;

	/// <summary>
	/// Intersects the two infinite lines through each pair of points, written as A x + B y = C and
	/// solved with Cramer's rule. Example: (0,0)-(1,1) and (0,1)-(1,0) give A1=1, B1=-1, C1=0,
	/// A2=-1, B2=-1, C2=-1 and delta=-2, hence (0.5, 0.5). Callers must test the segment bounds
	/// themselves.
	/// </summary>
	Vector2 LineIntersectionPoint(Vector2 ps1, Vector2 pe1, Vector2 ps2, Vector2 pe2)
	{
		// Get A,B,C of first line - points : ps1 to pe1

		float A1 = pe1.y - ps1.y;
		float B1 = ps1.x - pe1.x;
		float C1 = A1 * ps1.x + B1 * ps1.y;

		// Get A,B,C of second line - points : ps2 to pe2
		float A2 = pe2.y - ps2.y;
		float B2 = ps2.x - pe2.x;
		float C2 = A2 * ps2.x + B2 * ps2.y;

		// Get delta and check if the lines are parallel
		float delta = A1 * B2 - A2 * B1;
		// Parallel or degenerate lines return (-666, -666), and callers check x against -666.
		if (delta == 0) return new Vector2(-666f, -666f);

		// now return the Vector2 intersection point
		return new Vector2(
			(B2 * C1 - B1 * C2) / delta,
			(A1 * C2 - A2 * C1) / delta
		);
	}
	/// <summary>
	/// метод для суицида
	/// </summary>
	private void KillMyself()
	{
		// Destroy is deferred by Unity to the end of the frame, so the rest of the frame still
		// sees this object.
		Destroy(gameObject);
	}
	/// <summary>
	/// метод для генерации случайного смещения, с учетом разных ресурсов
	/// </summary>
	/// <param name="forDestPos"></param>
	/// <param name="minXSpacing"></param>
	/// <param name="maxXSpacing"></param>
	/// <param name="minYSpacing"></param>
	/// <param name="maxYSpacing"></param>
	public void ResetOffset(Vector3 forDestPos, float minXSpacing = 0f, float maxXSpacing = 0f, float minYSpacing = 0f, float maxYSpacing = 0f)
	{
		// Dragon squads and single persons take no offset and return before the
		// DefaultLocalPosition override.
		if (IsSinglePerson || (MySquad && MySquad.ThisIsDragon))
		{
			MoveOffset = Vector3.zero;
			return;
		}
		// Reseeds Unity's global random generator from the object hash and the time in
		// milliseconds, which also affects any other random draws that follow in the frame.
		UnityEngine.Random.seed = gameObject.GetHashCode() + (int)(Time.time * 1000f);
		Vector2 extractingAreaCenter = Vector2.zero;
		IsOffsetFromManualSpacing = false;
		bool isCorrectFlagPosition = false;
		bool stop = false;
		if (!isCorrectFlagPosition)
		{
			// A resource still holding stock supplies its extracting area as the random range; the
			// range counts only if it has positive width and height. A depleted resource with a
			// non-empty area only lends its centre to the square picked below.
			ELVONEXResourceController resourceUnderPerson = ELVONEXWorldController.Get().GetResourceAt(forDestPos);
			if (resourceUnderPerson)
			{
				if (resourceUnderPerson.Quantity > 0f)
				{
					minXSpacing = resourceUnderPerson.ExtractingArea.xMin;
					maxXSpacing = resourceUnderPerson.ExtractingArea.xMax;
					minYSpacing = resourceUnderPerson.ExtractingArea.yMin;
					maxYSpacing = resourceUnderPerson.ExtractingArea.yMax;
					isCorrectFlagPosition = maxXSpacing - minXSpacing > 0f && maxYSpacing - minYSpacing > 0f;
				}
				else if (resourceUnderPerson.ExtractingArea.width > 0f && resourceUnderPerson.ExtractingArea.height > 0f)
				{
					extractingAreaCenter = resourceUnderPerson.ExtractingArea.center;
					IsOffsetFromManualSpacing = true;
				}
			}
		}
		if (isCorrectFlagPosition)
		{
			// Building sprite sorters whose edge polylines the person must not stand above, and
			// the tile sprite position the offset is measured from.
			IsOffsetFromManualSpacing = true; 
			List<ELVONEXSpriteSorter> allSpriteSorters = new List<ELVONEXSpriteSorter>();
			ELVONEXBuildingController BuildingUnderPerson = ELVONEXWorldController.Get().GetBuildingAt(forDestPos);
			Vector3 PosPersonBuilding = Vector3.zero;
			if (BuildingUnderPerson && BuildingUnderPerson.AllSpriteSorters.Length > 0)
			{
				allSpriteSorters.AddRange(BuildingUnderPerson.AllSpriteSorters);
				PosPersonBuilding = BuildingUnderPerson.Tile.TileSpriteObject.transform.position;
			}
			bool recalculatePersonPosition;
			// Draws an offset inside the area and tests it against each "base" sorter's edge
			// polyline. The first point found above an edge throws that draw away and takes a
			// fresh one. From then on the stop flag makes any point above an edge move down onto
			// it instead.
			do
			{
				recalculatePersonPosition = false;
				MoveOffset = new Vector3(UnityEngine.Random.Range(minXSpacing, maxXSpacing), UnityEngine.Random.Range(minYSpacing, maxYSpacing), 0f);
				if (allSpriteSorters.Count > 0)
				{
					Vector3 personPos = MoveOffset + PosPersonBuilding;
					Vector3 originalPersonPos = personPos;
					foreach (ELVONEXSpriteSorter sorter in allSpriteSorters)
					{
						if (sorter != null && sorter.PointsOfResortingEdges.Count > 1)
						{
							if (!sorter.name.Contains("base"))
							{
								continue;
							}
							for (int pointIndex = 0; pointIndex < sorter.PointsOfResortingEdges.Count - 1; pointIndex++)
							{
								Vector3 firstPoint = sorter.transform.position + sorter.PointsOfResortingEdges[pointIndex];
								Vector3 secondPoint = sorter.transform.position + sorter.PointsOfResortingEdges[pointIndex + 1];
								// Only segments whose x-range contains the person are tested, so
								// edge points must be listed left to right. A point below both
								// ends of a segment is clearly in front of it.
								if (personPos.x >= firstPoint.x && personPos.x <= secondPoint.x)
								{
									if (personPos.y < firstPoint.y && personPos.y < secondPoint.y)
									{
										continue;
									}
									Vector3 direction = secondPoint - firstPoint;
									float linearK = direction.y / direction.x;
									Vector3 tempPersonPos = personPos - firstPoint;
									tempPersonPos.y += 0.01f; //толшина сэмпла, на который будет перенесен персонаж
									// Line height at the person's x, relative to the segment
									// start. Example: segment (0,0)-(1,0.5) and person at
									// (0.4,0.3) give slope 0.5 and line height 0.2. The person's
									// test height is 0.31 with the 0.01 sample, so y moves by
									// -0.11 and ends 0.01 below the line.
									float y = linearK * tempPersonPos.x;
									if (tempPersonPos.y > y)
									{
										personPos.y += y - tempPersonPos.y;
										if (!stop)
										{
											stop = true;
											recalculatePersonPosition = true;
											break;
										}
									}
								}
							}
							if (recalculatePersonPosition)
								break;
						}
					}
					if (recalculatePersonPosition)
						continue;
					// Second pass: a segment from the person's current world position, shifted by
					// the building tile sprite's local position, to the candidate spot. Where it
					// crosses a base edge, the crossing closest to the person replaces the
					// destination, so the walk does not pass through the building outline.
					Vector2 startposMove = new Vector2(transform.position.x, transform.position.y);
					Vector2 startPosBuild = startposMove;
					if (BuildingUnderPerson)
					{
						startPosBuild.x += BuildingUnderPerson.Tile.TileSpriteObject.transform.localPosition.x;
						startPosBuild.y += BuildingUnderPerson.Tile.TileSpriteObject.transform.localPosition.y;
					}
					
					Vector2 destposMove = new Vector2(personPos.x, personPos.y);
					Vector2 changeToDest = destposMove;
					bool foundCrossing = false;
					float minDist = 9999f;
					foreach (ELVONEXSpriteSorter sorter in allSpriteSorters)
					{
						if (sorter != null && sorter.PointsOfResortingEdges.Count > 1)
						{
							if (!sorter.name.Contains("base"))
							{
								continue;
							}
							for (int pointIndex = 0; pointIndex < sorter.PointsOfResortingEdges.Count - 1; pointIndex++)
							{
								Vector2 firstPointBuild = sorter.transform.position + sorter.PointsOfResortingEdges[pointIndex];
								Vector2 secondPointBuild = sorter.transform.position + sorter.PointsOfResortingEdges[pointIndex + 1];
								// The intersection lies on the edge's infinite line. Being within
								// the segment length of both endpoints then means it lies between
								// them, and the same test is applied to the walk segment.
								Vector2 intersection = LineIntersectionPoint(startPosBuild, destposMove, firstPointBuild, secondPointBuild);
								if (intersection.x != -666f)
								{
									float distTileSorterPoint = (firstPointBuild - secondPointBuild).magnitude;
									if ((firstPointBuild - intersection).magnitude <= distTileSorterPoint)
									{
										if ((secondPointBuild - intersection).magnitude <= distTileSorterPoint)
										{
											float distTilePlayer = (startPosBuild - destposMove).magnitude;
											if ((startPosBuild - intersection).magnitude <= distTilePlayer)
											{
												if ((destposMove - intersection).magnitude <= distTilePlayer)
												{
													float distTilePlayerOld = (intersection - startposMove).magnitude;
													if (distTilePlayerOld < minDist)
													{
														changeToDest = intersection;
														// Nudged 0.01 down so the person stays just in front
														// of the edge.
														changeToDest.y -= 0.01f;
														minDist = distTilePlayerOld;
														foundCrossing = true;
													}
												}
											}
										}
									}
								}
							}
						}
					}
					personPos.z = 0f;	originalPersonPos.z = 0f;
					// Applies the vertical push from the first pass; a crossing found in the
					// second pass then overrides it with a position relative to the building tile
					// sprite.
					MoveOffset += personPos - originalPersonPos;
					if (foundCrossing)
					{
						MoveOffset.x = changeToDest.x - PosPersonBuilding.x;
						MoveOffset.y = changeToDest.y - PosPersonBuilding.y;
					}
				}
			}
			while (recalculatePersonPosition);
		}
		else
		{
			// Random square around the area centre. For a squad with at most one person that
			// started with at most one, spacing shrinks by count/cap. Otherwise the ratio is (cap
			// + 1 - DefaultHPFracture) / cap. Example: cap 10 and DefaultHPFracture 0.5 give 1.05,
			// so spacing is 0.2625 times PeopleScale.
			float spacing = 0.25f;
			PersonSpacingRatio = 1f;
			if (DoSpacingRatio)
			{
				if (MySquad && (MySquad.People.Count + MySquad.InactivePeople.Count <= 1f && MySquad.InitialPersonCount <= 1))
					PersonSpacingRatio *= (MySquad.People.Count + MySquad.InactivePeople.Count) / MainConfig.GameplaySettings.PeopleCapPerSquad;
				else
					PersonSpacingRatio /= MainConfig.GameplaySettings.PeopleCapPerSquad / (MainConfig.GameplaySettings.PeopleCapPerSquad + 1f - MainConfig.GameplaySettings.DefaultHPFracture);
				spacing *= PersonSpacingRatio * MainConfig.GraphicsSettings.PeopleScale;
			}
			else
			{
				spacing = 0.35f;
			}
			// The square is cut to the tile bounds [-0.5, 0.5], so an off-centre area centre gives
			// a smaller range on that side.
			float xMin = Mathf.Max(-spacing + extractingAreaCenter.x, -0.5f);
			float xMax = Mathf.Min(spacing + extractingAreaCenter.x, 0.5f);
			float yMin = Mathf.Max(-spacing + extractingAreaCenter.y, -0.5f);
			float yMax = Mathf.Min(spacing + extractingAreaCenter.y, 0.5f);
			MoveOffset = new Vector3(UnityEngine.Random.Range(xMin, xMax), UnityEngine.Random.Range(yMin, yMax), 0f);
		}
		if (HaveDefaultLocalPosition)
		{
			MoveOffset.x = DefaultLocalPosition.x;
			MoveOffset.y = DefaultLocalPosition.y;
		}
		// Final clamp keeps every offset, including DefaultLocalPosition, inside the tile.
		MoveOffset.x = Mathf.Clamp(MoveOffset.x, -0.5f, 0.5f);
		MoveOffset.y = Mathf.Clamp(MoveOffset.y, -0.5f, 0.5f);
	}
	/// <summary>
	/// обновить собственную позицию
	/// </summary>
	/// <param name="minXSpacing"></param>
	/// <param name="maxXSpacing"></param>
	/// <param name="minYSpacing"></param>
	/// <param name="maxYSpacing"></param>
	public void UpdateMyPosition(float minXSpacing = 0, float maxXSpacing = 0, float minYSpacing = 0, float maxYSpacing = 0)
	{
		// Snaps the destination to its tile centre, draws a fresh offset there and walks to centre
		// plus offset. BeginMove makes the person inactive for the walk, and withOffset is false
		// because the offset is already included.
		Vector3 SnappedPos = ELVONEXWorldController.Get().SnapToTileGrid(DestPos);
		ResetOffset(SnappedPos, minXSpacing, maxXSpacing, minYSpacing, maxYSpacing);
		MoveOffset.z = 0f;
		DestPos = SnappedPos + MoveOffset;
		DestPos.z = CurrentPos.z;
		BeginMove(DestPos, 1f, 1f, 1f, false);
	}
	/// <summary>
	/// Присвоить новое смещение для существующего персонажа
	/// </summary>
	/// <param name="offset"></param>
	public void TranslatePosition(Vector3 offset)
	{
		// Shifts every cached position by the same amount, so a move in progress keeps its shape
		// relative to the new place.
		offset.z = 0f;
		CurrentPos += offset;
		StartPos += offset;
		DestPos += offset;
		RealPosBeforeKill += offset;
		NewPos += offset;
		LastPosition += offset;
		CurrentAnimPersonPos += offset;
		transform.position = transform.position + offset;
		// Restarts from the shifted position with 0.01 seconds per unit, so the person reaches the
		// shifted destination almost at once without changing activation.
		BeginMoveWithoutActivationChange(DestPos, 0.01f, 1f, 1f, false);
	}
	/// <summary>
	/// Переход на целевой тайл с сохранением относительного смещения
	/// </summary>
	/// <param name="destTile"></param>
	public void TeleportToTile(ELVONEXTileController destTile)
	{
		// Keeps the offset within the tile by moving by the difference of the two tile centres.
		// The zero-length move that follows clears any pending return trip and ends the move on
		// the next Tick.
		if (TileUnderPerson && TileUnderPerson != destTile)
		{
			Vector3 offset = destTile.transform.position - TileUnderPerson.transform.position;
			offset.z = 0f;
			transform.position = transform.position + offset;
			BeginMoveWithoutActivationChange(transform.position, 0.01f, 1f, 1f, false);
		}
	}
	// Use this for initialization
	void Awake()
	{
		// Registers in the world's AllPersons list; OnDestroy removes it again.
		ELVONEXWorldController.Get().AllPersons.Add(this);
		MainConfig = ELVONEXMainConfig.Get();
		KillFromSide = new Vector2(-666f, -666f);
		// Scales the inspector HPFracture, 1 by default, by the configured default.
		HPFracture *= ELVONEXMainConfig.Get().GameplaySettings.DefaultHPFracture;

		// Expected hierarchy: VisualPerson, optionally AnimPersonContainer, then AnimPerson and
		// BloodSource. When the container is absent, both are looked up directly under
		// VisualPerson.
		Transform visualPersonTransform = transform.Find("VisualPerson");
		if (visualPersonTransform)
		{
			VisualPersonObject = visualPersonTransform.gameObject;
			HaveVisualPersonObject = true;
		}
		if (VisualPersonObject)
		{
			visualPersonTransform = VisualPersonObject.transform.Find("AnimPersonContainer");
			if (visualPersonTransform)
			{
				AnimPersonContainerObject = visualPersonTransform.gameObject;
				HaveAnimPersonContainerObject = true;
			}
			if (AnimPersonContainerObject)
			{
				visualPersonTransform = AnimPersonContainerObject.transform.Find("AnimPerson");
				if (visualPersonTransform)
				{
					AnimPersonObject = visualPersonTransform.gameObject;
				}
				visualPersonTransform = AnimPersonContainerObject.transform.Find("BloodSource");
				if (visualPersonTransform)
				{
					BloodSourceObject = visualPersonTransform.gameObject;
				}
			}
			else
			{
				visualPersonTransform = VisualPersonObject.transform.Find("AnimPerson");
				if (visualPersonTransform)
				{
					AnimPersonObject = visualPersonTransform.gameObject;
				}
				visualPersonTransform = VisualPersonObject.transform.Find("BloodSource");
				if (visualPersonTransform)
				{
					BloodSourceObject = visualPersonTransform.gameObject;
				}
			}
		}
		HaveBloodSourceObject = BloodSourceObject != null;
		HaveAnimPersonObject = false;
		if (AnimPersonObject)
		{
			HaveAnimPersonObject = true;
			AnimPersonRender = AnimPersonObject.GetComponent<SpriteRenderer>();
			HaveAnimPersonRender = true;
			// The people scale is applied once here, to the sprite's local scale.
			AnimPersonRender.transform.localScale *= MainConfig.GraphicsSettings.PeopleScale;
			DefaultPersonColor = OriginalDefaultPersonColor = AnimPersonRender.color;
		}
		HaveDrowningPersonSprite = P1DrowningPersonSprite != null && P2DrowningPersonSprite != null && PNeutralDrowningPersonSprite != null;

		HavePersonDieSprite = P1PersonDieSprite != null && P2PersonDieSprite != null && PNeutralPersonDieSprite != null;
		HaveAnotherPersonDieSprite = P1AnotherPersonDieSprite != null && P2AnotherPersonDieSprite != null && PNeutralAnotherPersonDieSprite != null;
		HaveYetAnotherPersonDieSprite = P1YetAnotherPersonDieSprite != null && P2YetAnotherPersonDieSprite != null && PNeutralYetAnotherPersonDieSprite != null;

		HaveExplodeCorpseSprite = P1ExplodeCorpseSprite != null && P2ExplodeCorpseSprite != null && PNeutralExplodeCorpseSprite != null;

		HaveMountainSlidingSprite = P1MountainSlidingSprite != null && P2MountainSlidingSprite != null && PNeutralMountainSlidingSprite != null;

		// Initial placement at the spawn position plus a fresh offset; DestPos equals StartPos, so
		// no move is pending.
		StartPos = transform.position;
		ResetOffset(StartPos, 0f, 0f, 0f, 0f);
		StartPos += MoveOffset;
		CurrentPos = transform.position = StartPos;
		DestPos = StartPos;

		// Each component is searched on this object first, then on AnimPerson, then on
		// VisualPerson.
		MyComplexSpriteAnimator = GetComponent<ELVONEXComplexSpriteAnimator>();
		if (!MyComplexSpriteAnimator && AnimPersonObject)
			MyComplexSpriteAnimator = AnimPersonObject.GetComponent<ELVONEXComplexSpriteAnimator>();
		if (!MyComplexSpriteAnimator && VisualPersonObject)
			MyComplexSpriteAnimator = VisualPersonObject.GetComponent<ELVONEXComplexSpriteAnimator>();

		MyAnimator = GetComponent<Animator>();
		if (!MyAnimator && AnimPersonObject)
			MyAnimator = AnimPersonObject.GetComponent<Animator>();
		if (!MyAnimator && VisualPersonObject)
			MyAnimator = VisualPersonObject.GetComponent<Animator>();
		if (MyAnimator)
		{
			IsMyAnimator = true;
		}
		// A disabled complex sprite animator is dropped. An enabled one turns the Unity Animator
		// off, so the many MyAnimator.enabled checks skip it and only the sprite animator drives
		// frames.
		if (MyComplexSpriteAnimator)
		{
			if (!MyComplexSpriteAnimator.enabled)
				MyComplexSpriteAnimator = null;
			else
			{
				IsMyComplexSpriteAnimator = true;
				if (MyAnimator)
					MyAnimator.enabled = false;
			}
		}
		MySwapper = GetComponent<ELVONEXSpriteSwapper>();
		if (!MySwapper && AnimPersonObject)
			MySwapper = AnimPersonObject.GetComponent<ELVONEXSpriteSwapper>();
		if (!MySwapper && VisualPersonObject)
			MySwapper = VisualPersonObject.GetComponent<ELVONEXSpriteSwapper>();
		MySorter = GetComponent<ELVONEXSpriteSorter>();
		if (!MySorter && AnimPersonObject)
			MySorter = AnimPersonObject.GetComponent<ELVONEXSpriteSorter>();
		if (!MySorter && VisualPersonObject)
			MySorter = VisualPersonObject.GetComponent<ELVONEXSpriteSorter>();
		if (MySorter)
		{
			DefaultAddZToSorting = MySorter.AddZToSorting;
			HaveMySorter = true;
		}
		if (AnimPersonObject)
		{
			CurrentAnimPersonPos = AnimPersonObject.transform.position;
		}
		if (AnimPersonContainerAnimator)
		{
			AnimPersonContainerAnimator.enabled = false;
		}
		IsExplodeCorpseChunksObject = ExplodeCorpseChunksObject != null;

		//INITIALISING IDLE ANIMATIONS
		UnityEngine.Random.seed = GetInstanceID();
		TimeToStopIdleWaitAnimation = UnityEngine.Random.Range(0.02f, 0.3f);
		if (MyComplexSpriteAnimator)
			MyComplexSpriteAnimator.StartAnimation(string.Empty, Mathf.Clamp(TimeToStopIdleWaitAnimation, 0f, 5f), true);

		// Squaring a uniform value favours small stop heights. Example: 0.5 gives 0.5 squared
		// times 0.2 = 0.05.
		AdditionalOffsetWhenStopInMountains = Mathf.Pow(UnityEngine.Random.Range(0f, 1f), 2f) * 0.2f;
	}

	private void OnDestroy()
	{
		// Flags are cleared first, so any UpdatePerson or LateUpdatePerson call still made on this
		// instance returns early.
		WasDestroy = true;
		HaveTileUnderPerson = false;
		HaveVisualPersonObject = false;
		HaveAnimPersonContainerObject = false;
		HaveAnimPersonObject = false;
		HaveAnimPersonRender = false;
		HaveMySorter = false;
		HaveShadowUnderPersonRenderer = false;
		if (VisualPersonObject)
		{
			Destroy(VisualPersonObject.gameObject);
		}
		if (ELVONEXWorldController.Get())
		{
			if (ELVONEXWorldController.Get().AllPersons != null)
			{
				ELVONEXWorldController.Get().AllPersons.Remove(this);
			}
			// The corpse counter is decremented only for a person it counted, and floored at zero.
			if (WasSetAfterDieTimerToGlobalTime)
			{
				--ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount;
			}
			if (ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount < 0)
            {
				ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount = 0;
			}
		}
	}
	public void Start()
	{
		// SendMessage reaches every component on this object, including this one, so SetPlayer
		// below and any component's own SetPlayer receive the owner.
		gameObject.SendMessage("SetPlayer", Player);

		// Local rest position of the visual child; UpdateVisualPersonObject adds the tile sprite
		// height to it.
		InitialLocalPos = VisualPersonObject.transform.localPosition;

		if (ShadowPrefab)
		{
			// The shadow is parented to this object at a small positive local z, so it sits behind
			// the person.
			ShadowUnderPersonObject = Instantiate(ShadowPrefab);
			ShadowUnderPersonObject.transform.parent = transform;
			float unityLength = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)).x - Camera.main.ScreenToWorldPoint(new Vector3(1f, 0f, 0f)).x;
			ShadowUnderPersonObject.transform.localPosition = new Vector3(0f, 0f, 0.15f);
			ShadowUnderPersonObject.transform.localRotation = Quaternion.identity;
			ShadowUnderPersonRenderer = ShadowUnderPersonObject.GetComponent<SpriteRenderer>();
			HaveShadowUnderPersonRenderer = true;
			ShadowUnderPersonRenderer.color = new Color(0f, 0f, 0f, 0.3f);
			// The shadow's sorting order is derived from its height as if two units higher, so it
			// sorts behind what stands near it. Example: y 0 gives -2000.
			ShadowUnderPersonRenderer.sortingOrder = -(int)((ShadowUnderPersonObject.transform.position.y + 2f) * 1000f);
		}

		if (AnimPersonObject)
		{
			CurrentAnimPersonPos = AnimPersonObject.transform.position;
		}
		else
		{
			HaveAnimPersonObject = false;
		}

		// HaveTileUnderPerson is still false here, so the lookup always runs.
		UpdateTileUnderPerson(HaveAnimPersonObject);
		HaveTileUnderPerson = TileUnderPerson != null;
		if (MySorter)
		{
			// One Tick settles the position before the sorter is forced to refresh while it may be
			// invisible, and is then told it belongs to a squad.
			Tick();
			MySorter.ForceUpdateForInvisible = true;
			MySorter.RefreshForEditor();
			MySorter.ForceUpdateForInvisible = false;
			MySorter.SetIsSquad(this);
		}
		// Disabling stops Unity's Update and LateUpdate. SetIsDie enables the component again at
		// death, and Tick, UpdatePerson and LateUpdatePerson can also be called directly.
		enabled = false;
	}
	/// <summary>
	/// Key logic
	/// </summary>
	public void Tick()
	{
		if (!HaveAnimPersonObject)
		{
			Destroy(gameObject);
			return;
		}
		bool isMySquad = MySquad != null;
		float timeMultiplier = 1f;
		// Outside story maps, walking on a tile owned by another player scales time by
		// NoMyTileMoveSpeedMultiply, which slows or speeds movement, activation and walk animation
		// alike.
		if (!ELVONEXWorldController.IsStoryMap &&
			HaveTileUnderPerson && TileUnderPerson.Player != Player)
		{
			timeMultiplier = MainConfig.GameplaySettings.NoMyTileMoveSpeedMultiply;
		}

		if (StartDelay > 0f)
		{
			StartDelay -= Time.deltaTime;
		}
		if (DuringMovement)
		{
			if (StartDelay <= 0f)
			{
				float TimeDelta = Time.deltaTime * timeMultiplier * MovementSpeedMultiplier;
				// Both the elapsed move time and the Animator speed follow the tile multiplier;
				// the extra speed multiplier changes only the move time.
				RemainingTimeToMove -= TimeDelta;
				if (MyAnimator.enabled)
					MyAnimator.speed = timeMultiplier;
				// Finishing snaps exactly to DestPos, so rounding in the distance formula never
				// leaves the person off target. A stored return point starts the trip back at
				// once.
				if (RemainingTimeToMove <= 0f)
				{
					RemainingTimeToMove = 0f;
					CurrentPos = transform.position = DestPos;
					DuringMovement = false;
					if (ComeBackToPos.x != -666f)
					{
						BeginMoveWithoutActivationChange(ComeBackToPos, 1f, 1f, 1f, false);
					}
				}
				else
				{
					// Elapsed move time t drives distance s = BeginSpeed·t + Acceleration·t²/2
					// along Dir. Example: BeginMove to a point 2 units away with 1, 1, 1 gives
					// TimeToMove 2 and zero acceleration, so s reaches 2 at t=2.
					float PassedMoveTime = TimeToMove - RemainingTimeToMove;
					if (IsGoDiagonal)
					{
						// First half of a diagonal move: head from StartPos toward the cross
						// point.
						if (TimeToMove > 0f && RemainingTimeToMove / TimeToMove > 0.5f)
						{
							Dir = DiagonalMoveCrossPos - StartPos;
							Dir.z = 0f;
							Dir.Normalize();
						}
						else
						{
							// At the halfway mark the path bends. StartPos is moved back along the
							// cross-to-destination line by the start-to-cross distance, so the
							// same formula continues from the cross point. Dir is scaled by the
							// ratio of bent path to straight distance. Example: start (0,0), cross
							// (2,0), dest (2,2) give 4 / 2.83 ≈ 1.41.
							IsGoDiagonal = false;
							DestPos.z = StartPos.z;
							float distanceDestToStart = (StartPos - DestPos).magnitude;
							float distanceDestToCross = (DiagonalMoveCrossPos - DestPos).magnitude;
							float distanceStartToCross = (DiagonalMoveCrossPos - StartPos).magnitude;
							Vector3 DestDirection = (DestPos - DiagonalMoveCrossPos).normalized;
							Vector3 DestDirectionCross = DestDirection * distanceStartToCross;
							float multFactor = (distanceStartToCross + distanceDestToCross) / distanceDestToStart;
							StartPos = DiagonalMoveCrossPos - DestDirectionCross;
							StartPos.z = DestPos.z;
							Dir = DestPos - StartPos;
							Dir.z = 0f;
							Dir.Normalize();
							Dir *= multFactor;
						}
					}
					float distance = BeginSpeed * PassedMoveTime + Acceleration * PassedMoveTime * PassedMoveTime * 0.5f;
					Vector3 NewPos = StartPos + Dir * distance;
					ELVONEXTileController tileUnderNewPos = ELVONEXWorldController.Get().GetTileControllerAt(NewPos);
					if (tileUnderNewPos)
					{
						// A step into water or a non-enterable tile is pushed out to that tile's
						// border at 0.501 from its centre. The dominant axis goes to the edge, and
						// the other follows the direction scaled by √2·0.501. Example: offset
						// (0.1, 0.3) normalises to (0.316, 0.949), giving x ≈ centre+0.224 and y =
						// centre+0.501.
						if (tileUnderNewPos.IsWater || !tileUnderNewPos.IsRealEnterable)
						{
								Vector3 tilePos = tileUnderNewPos.Position;
								Vector2 NewPos2D = new Vector2(NewPos.x, NewPos.y);
								Vector2 TileCenter2D = new Vector2(tilePos.x, tilePos.y);
								Vector2 DirToCenter = TileCenter2D - NewPos2D;
								if (DirToCenter.magnitude > 0.0001f)
								{
									Vector2 DirToEdge = NewPos2D - TileCenter2D;
									Vector2 DirToEdgeNormalized = DirToEdge.normalized;
									float defaultRadius = 0.501f;
									if (Mathf.Abs(DirToEdgeNormalized.x) <= Mathf.Abs(DirToEdgeNormalized.y))
									{
										NewPos.x = TileCenter2D.x + DirToEdgeNormalized.x * Mathf.Sqrt(2f) * defaultRadius;
										if (DirToEdgeNormalized.y >= 0f)
										{
											NewPos.y = TileCenter2D.y + defaultRadius;
										}
										else
										{
											NewPos.y = TileCenter2D.y - defaultRadius;
										}
									}
									else
									{
										if (DirToEdgeNormalized.x >= 0f)
										{
											NewPos.x = TileCenter2D.x + defaultRadius;
										}
										else
										{
											NewPos.x = TileCenter2D.x - defaultRadius;
										}
										NewPos.y = TileCenter2D.y + DirToEdgeNormalized.y * Mathf.Sqrt(2f) * defaultRadius;
									}
									// When the corrected point shares an axis value with the
									// current one, the move is smoothed by lerping at
									// 20×deltaTime, clamped to [1/60, 1], instead of jumping.
									if (CurrentPos.x == NewPos.x || CurrentPos.y == NewPos.y)
									{
										NewPos = Vector3.Lerp(CurrentPos, NewPos, Mathf.Clamp(Time.deltaTime * 20f, 0.01666666f, 1f));
									}
								}
						}
					}
					CurrentPos = transform.position = NewPos;
				}
			}
			else
			{
				// Frozen during StartDelay: the walk animation pauses and the position is only
				// read back.
				if (MyAnimator.enabled && MyAnimator.speed != 0f)
					MyAnimator.speed = 0f;

				CurrentPos = transform.position;
			}
		}
		else
		{
			if (MyAnimator.enabled && MyAnimator.speed != 1f)
				MyAnimator.speed = 1f;

			CurrentPos = transform.position;
		}

		// The first Tick after activation re-picks the position if an active squadmate has exactly
		// the same offset, then returns, skipping the state updates below for that frame.
		if (IsJustActivate && IsActive && isMySquad)
		{
			if (Time.timeScale > 0f)
			{
				foreach (ELVONEXSquadPersonController TestPerson in MySquad.People)
				{
					if (TestPerson.MoveOffset == MoveOffset && TestPerson.IsActive && TestPerson != this)
					{
						UpdateMyPosition(0f, 0f, 0f, 0f);
						break;
					}
				}
			}
			IsJustActivate = false;
			return;
		}

		// The activation countdown is paused during StartDelay and scaled like movement.
		if (!IsActive && StartDelay <= 0f)
		{
			RemainingTimeToActive -= Time.deltaTime * timeMultiplier * MovementSpeedMultiplier;
			if (RemainingTimeToActive <= 0f)
			{
				IsActive = true;
				IsJustActivate = true;
				RemainingTimeToActive = 0f;
			}
		}

		TickToResetTarget++;
		if (TickToResetTarget >= 2 && HasTarget)
		{
			if (InDistantCombat)
			{
				SetDistantCombat(false);
			}
			InRegeneration = false;
			HasTarget = false;
			TickToResetTarget = 0;
		}

		// While moving or shooting, the combat start delay is rerolled to a tiny value, so the
		// melee animation starts almost immediately once the person stands still.
		if (InCombat && !IsDie)
		{
			if (DuringMovement || InDistantCombat)
			{
				TimeToStartCombatAnimation = UnityEngine.Random.Range(0.0001f, 0.005f);
			}
			else if (TimeToStartCombatAnimation >= 0f)
			{
				TimeToStartCombatAnimation -= Time.deltaTime;
				if (TimeToStartCombatAnimation > -666f && TimeToStartCombatAnimation <= 0f)
				{
					TimeToStartCombatAnimation = -666f;
					if (gameObject.GetActive())
					{
						if (MyAnimator.enabled)
							MyAnimator.SetBool("Combat", InCombat);
						if (IsMyComplexSpriteAnimator && InCombat && MyComplexSpriteAnimator.enabled)
							MyComplexSpriteAnimator.StartAnimation("Combat", 0f, false);
					}
				}
			}
		}
		if (InDig && TimeToStartDigAnimation >= 0f)
		{
			TimeToStartDigAnimation -= Time.deltaTime;
			if (TimeToStartDigAnimation > -666f && TimeToStartDigAnimation <= 0f)
			{
				TimeToStartDigAnimation = -666f;
				if (gameObject.GetActive())
				{
					if (MyAnimator.enabled)
						MyAnimator.SetBool("Dig", InDig);
					if (IsMyComplexSpriteAnimator && InDig && MyComplexSpriteAnimator.enabled)
						MyComplexSpriteAnimator.SetNextAnimation("Dig");
					// A random dig side is chosen at the moment the dig animation starts;
					// RefreshScale applies it as the facing.
					DigSide = UnityEngine.Random.value > 0.5f ? -1f : 1f;
				}
			}
		}
		if (InIdleWait && TimeToStopIdleWaitAnimation >= 0f)
		{
			TimeToStopIdleWaitAnimation -= Time.deltaTime;
			if (TimeToStopIdleWaitAnimation > -666f && TimeToStopIdleWaitAnimation <= 0f)
			{
				TimeToStopIdleWaitAnimation = -666f;
				if (gameObject.GetActive() && MyAnimator.enabled)
					MyAnimator.SetBool("IdleWait", false);
			}
		}
		// Reacts only to a change of the movement state: stopping re-faces, enters idle wait and
		// starts an idle animation, and starting plays the walk animation.
		if (gameObject.GetActive() && LastDuringMovement != DuringMovement)
		{
			if (MyAnimator.enabled)
				MyAnimator.SetBool("Move", DuringMovement);
			if (!DuringMovement)
			{
				RefreshScale();

				SetIdleWait(true);
				PlayIdleAnimation();
			}
			if (DuringMovement)
			{
				PlayMoveAnimation();
			}
			LastDuringMovement = DuringMovement;
		}

		// While the squad's tile morphs after a side move, idle persons look horizontally, left
		// for owner NONE and right otherwise, instead of idling.
		bool LookAtWhileMorphing = !DuringMovement && !InCombat && !InDig && (isMySquad && MySquad.MovedOnSide && MySquad.SquadTile.DuringMorph);
		if (LookAtWhileMorphing)
		{
			SetLookAtDir(true, Player == ELVONEX_PLAYER.NONE ? -1 : 1, 0f, true);
			SetIdleWait(false);
		}

		// Any activity cancels idle wait. Look-at is cleared too unless the person is shooting,
		// whose facing is kept.
		if (DuringMovement || InCombat || InDistantCombat || InDig)
		{
			if (DuringMovement)
				SetDistantCombat(false);

			if (!LookAtWhileMorphing)
			{
				if (!InDistantCombat)
				{
					SetLookAtDir(false, 0f, 0f, false);
				}
				SetIdleWait(false);
			}
		}
		else
		{
			if (!InLookAt && !LookAtWhileMorphing)
			{
				if (CanDoIdleWaitInNextFrame)
				{
					SetIdleWait(true);
				}
				else
				{
					CanDoIdleWaitInNextFrame = true;
				}
			}
		}
	}
	/// <summary>
	/// Ожидание таймера перед активацией и перемещением в новую точку
	/// </summary>
	/// <param name="destPos"></param>
	/// <param name="timeToMove"></param>
	/// <param name="beginSpeedMult"></param>
	/// <param name="endSpeedMult"></param>
    public void BeginMove(Vector3 destPos, float timeToMove, float beginSpeedMult, float endSpeedMult, bool withOffset = true)
    {
        // Makes the person inactive for the move. TimeToActive keeps the raw per-unit time, while
        // BeginMoveWithoutActivationChange overwrites RemainingTimeToActive with the
        // distance-scaled move time.
        if (HaveTileUnderPerson)
        {
            StartTileUnderPerson = TileUnderPerson;
        }
        TimeToActive = RemainingTimeToActive = timeToMove;
        IsActive = false;
        BeginMoveWithoutActivationChange(destPos, timeToMove, beginSpeedMult, endSpeedMult, withOffset, false);
    }
    private void PlayMoveAnimation()
	{
		// Picks the walk clip from LastMoveDir: (0,1) Walk10, horizontal Walk21, (0,-1) Walk12;
		// any other direction leaves the current clip playing.
		if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
		{
			if (LastMoveDir.x == 0f && LastMoveDir.y == 1f)
			{
				MyComplexSpriteAnimator.StartAnimation("Walk10", 0f, false);
			}
			else if (LastMoveDir.x != 0f && LastMoveDir.y == 0f)
			{
				MyComplexSpriteAnimator.StartAnimation("Walk21", 0f, false);
			}
			else if (LastMoveDir.x == 0f && LastMoveDir.y == -1f)
			{
				MyComplexSpriteAnimator.StartAnimation("Walk12", 0f, false);
			}
		}
	}
	private void PlayIdleAnimation()
	{
		// Idle is only possible with the sprite animator and no other activity; any activity
		// clears IsIdle so the next idle moment restarts the clip.
		if (!IsMyComplexSpriteAnimator || InCombat || InDistantCombat || IsDie || IsDieAnother || DuringMovement || InDig || InLookAt)
		{
			IsIdle = false;
		}
        else
		{
			if (!IsIdle && MyComplexSpriteAnimator.enabled)
			{
				ELVONEXComplexSpriteAnimator.AnimationSet animSet = MyComplexSpriteAnimator.GetCurrentAnimationSet();
				// Restarts only when no set is current, or when the current set is neither "Idle"
				// nor a still-playing "FunnyIdle", so a funny idle is allowed to finish.
				if (animSet == null || ((animSet.AnimationName != "FunnyIdle" || !MyComplexSpriteAnimator.isPlaying) && animSet.AnimationName != "Idle"))
				{
					MyComplexSpriteAnimator.StartAnimation(string.Empty, Mathf.Clamp(TimeToStopIdleWaitAnimation, 0f, 5f), false);
					IsIdle = true;
				}
			}
		}
    }
	private void ResetComeBackToPos()
	{
		ComeBackToPos = new Vector3(-666f, -666f, -666f);
	}
    /// <summary>
    /// Перемещения игрового объекта без ожидания
    /// </summary>
    /// <param name="destPos"></param>
    /// <param name="timeToMove"></param>
    /// <param name="beginSpeedMult"></param>
    /// <param name="endSpeedMult"></param>
    public void BeginMoveWithoutActivationChange(Vector3 destPos, float timeToMove, float beginSpeedMult, float endSpeedMult,
		bool withOffset = true, bool comeBackAfterReachDestination = false)
	{
		CurrentPos = transform.position;
		// A return trip goes back to the destination of the move in progress, or to the current
		// point if standing; without it, any stored return point is cleared.
		if (comeBackAfterReachDestination)
		{
			if (DuringMovement)
			{
				ComeBackToPos = DestPos;
			}
			else
			{
				ComeBackToPos = CurrentPos;
			}
		}
		else
		{
			ResetComeBackToPos();
		}
		destPos.z = CurrentPos.z;
		// Starting a move ends digging and clears StartDelay.
		SetDig(false);
		DuringMovement = true;
		StartPos = CurrentPos;
		IsGoDiagonal = false;
		StartDelay = 0f;

		// Only inactive persons (as after BeginMove) may bend. The start-to-target direction must
		// have |x·y| of at least 0.35, for example 0.5 at 45° and about 0.43 at 30°, and the
		// distance must exceed 0.8.
		if (!IsActive)
		{
			Vector3 beginStartDir = (StartPos - destPos).normalized;
			float beginStartDirCross = Mathf.Abs(beginStartDir.x * beginStartDir.y);
			if (beginStartDirCross >= 0.35f)
			{
				if ((StartPos - destPos).magnitude > 0.8f)
				{
					IsGoDiagonal = true;
					MoveOffset *= -1f;
					// Cross point is the midpoint of StartPos and the target minus MoveOffset; the
					// offset sign is flipped and then restored to compute it.
					DiagonalMoveCrossPos = (StartPos + (destPos + MoveOffset)) * 0.5f;
					DiagonalMoveCrossPos.z = StartPos.z;
					MoveOffset *= -1f;
				}
			}
		}
		WasMoveWithOffset = withOffset;
		if (withOffset)
		{
			DestPos = destPos + MoveOffset;
		}
		else
		{
			DestPos = destPos;
		}
		// Direction codes after snapping to an allowed direction: x 0 left, 1 none, 2 right; y 0
		// up, 1 none, 2 down. When both axes move, x is dropped so the vertical clip wins.
		// Example: dx 0.3 and dy -0.2 give moveX 0 and moveY -1, so Walk12 plays.
		Vector3 endStartDir = ELVONEXWorldController.Get().SnapToPossibleDir(StartPos, DestPos);
		endStartDir = endStartDir - StartPos;
		int moveXOrder = Mathf.Abs(endStartDir.x) > 0.0001f ? endStartDir.x > 0f ? 2 : 0 : 1;
		int moveYOrder = Mathf.Abs(endStartDir.y) > 0.0001f ? endStartDir.y > 0f ? 0 : 2 : 1;
		if (moveXOrder == 0 || moveXOrder == 2)
		{
			if (moveYOrder == 0 || moveYOrder == 2)
			{
				moveXOrder = 1;
			}
		}
		if (moveXOrder != 1 || moveYOrder != 1)
		{
			int moveX = 0, moveY = 0;
			if (moveXOrder == 0)
			{
				moveX = -1;
			}
			else if (moveXOrder == 2)
			{
				moveX = 1;
			}
			if (moveYOrder == 0)
			{
				moveY = 1;
			}
			else if (moveYOrder == 2)
			{
				moveY = -1;
			}
			// Animator direction and walk clip are updated only for an active object with an
			// Animator. LastDuringMovement is set here so Tick does not react to the same start
			// again.
			if (IsMyAnimator && gameObject.GetActive())
			{
				LastMoveDir.x = moveX;
				LastMoveDir.y = moveY;
				if (MyAnimator.enabled)
				{
					MyAnimator.SetInteger("MoveXDir", moveX);
					MyAnimator.SetInteger("MoveYDir", moveY);
					MyAnimator.SetBool("Move", true);
				}
				PlayMoveAnimation();
				LastDuringMovement = true;
				RefreshScale();

				SetIdleWait(false);
			}
		}
		Dir = DestPos - StartPos;
		Dir.z = 0f;
		float distTile = Dir.magnitude;
		Dir.Normalize();
		// The time argument is seconds per unit of distance; total move time and activation time
		// both become time × distance.
		timeToMove *= distTile;
		RemainingTimeToActive = RemainingTimeToMove = TimeToMove = timeToMove;
		// distTile is reset to 1 so the speeds stay as plain multipliers. Dir is unit length, so
		// the distance computed in Tick is measured along Dir.
		distTile = 1f;
		BeginSpeed = beginSpeedMult * distTile;
		EndSpeed = endSpeedMult * distTile;
		// Constant acceleration that turns the begin speed into the end speed over the move time.
		Acceleration = (EndSpeed - BeginSpeed) / timeToMove;
		PrevTimeToMove = timeToMove;
		PrevBeginSpeedMult = beginSpeedMult;
		PrevEndSpeedMult = endSpeedMult;
	}
	public void CreateBloodSplash(Vector3 position, float scaleX = 0f, float scaleY = 0f, bool explode = false)
	{
		// Hidden objects make no blood, and the explode effect is made at most once per person.
		if (!gameObject.GetActive() || (explode && WasExplode))
			return;
		CurrentPos = transform.position;
		Vector2 scale = new Vector2(scaleX, scaleY);
		HaveBloodSourceObject = BloodSourceObject != null;

		GameObject bloodPrefab = MainConfig.GraphicsSettings.BloodSplashPrefab;
		// The first explode request uses the explode effect, if configured, and marks WasExplode;
		// otherwise the normal splash prefab is used.
		if (!WasExplode && explode && MainConfig.GraphicsSettings.BloodExplodeEffectPrefab)
		{
			bloodPrefab = MainConfig.GraphicsSettings.BloodExplodeEffectPrefab;
			WasExplode = true;
		}
		if (bloodPrefab)
		{
			Vector2 pos = position;
			GameObject newBlood = Instantiate(bloodPrefab, pos, Quaternion.Euler(0f, 0f, 0f)) as GameObject;
			if (newBlood)
			{
				ELVONEXParabolicMove thisParabolicMove = newBlood.GetComponent<ELVONEXParabolicMove>();
				if (thisParabolicMove)
				{
					float offsetRnd = 0.5f;
					// A splash that flies picks two random landing points within ±0.5 in x and
					// ±0.075 in y of the spawn point, then is initialised.
					thisParabolicMove.MinDestinationPlace = new Vector2(pos.x + UnityEngine.Random.Range(-offsetRnd, offsetRnd), pos.y + 0.15f * UnityEngine.Random.Range(-offsetRnd, offsetRnd));
					thisParabolicMove.MaxDestinationPlace = new Vector2(pos.x + UnityEngine.Random.Range(-offsetRnd, offsetRnd), pos.y + 0.15f * UnityEngine.Random.Range(-offsetRnd, offsetRnd));
					thisParabolicMove.Ini();
				}
				if (HaveBloodSourceObject)
				{
					if (HaveAnimPersonObject)
					{
						// The blood source is moved under AnimPerson so the splash follows the
						// body; the splash sits at the source and its x scale is made positive.
						BloodSourceObject.transform.parent = AnimPersonObject.transform;
					}
					
					newBlood.transform.SetParent(BloodSourceObject.transform);
					newBlood.transform.localPosition = Vector3.zero;
					Animator bloodAnimator = newBlood.GetComponent<Animator>();
					if (bloodAnimator)
					{
						Vector3 animScale = bloodAnimator.transform.localScale;
						animScale.x = Mathf.Abs(animScale.x);
						bloodAnimator.transform.localScale = animScale;
					}
				}
				if (!thisParabolicMove)
				{
					// Only a splash that does not fly is mirrored, when scaleX is negative.
					if (scale.x < 0)
					{
						Vector3 bscale = newBlood.transform.localScale;
						bscale.x *= -1f;
						newBlood.transform.localScale = bscale;
					}
				}
			}
		}
	}
	/// <summary>
	/// Имитация ожидания для игрового объекта
	/// </summary>
	/// <param name="idleWait"></param>
	public void SetIdleWait(bool idleWait)
	{
		// Any call with false blocks the automatic idle-wait in Tick for one more frame.
		if (!idleWait)
		{
			CanDoIdleWaitInNextFrame = false;
		}
		if (InIdleWait != idleWait)
		{
			if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
				MyAnimator.SetBool("IdleWait", idleWait);
		}

		if (idleWait && !InIdleWait)
		{
			// Seeding with 756×(x+y) gives persons at different spots different delays. Example:
			// x+y = 1.5 seeds 1134.
			UnityEngine.Random.seed = (int)(756f * (transform.position.x + transform.position.y));
			TimeToStopIdleWaitAnimation = UnityEngine.Random.Range(0.02f, 0.3f);
		}
		InIdleWait = idleWait;
	}
	/// <summary>
	/// Пробуждение игрового объекта
	/// </summary>
	public void TriggerWakeUp()
	{
		if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
			MyAnimator.SetTrigger("WakeUp");
	}
	public void SetDig(bool dig)
	{
		// Leaving dig clears the animator flag at once. Entering only schedules it 0.01–0.2
		// seconds later, and Tick sets the flag when the delay runs out.
		if (!dig)
		{
			if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
				MyAnimator.SetBool("Dig", dig);
		}
		else if (!InDig)
		{
			TimeToStartDigAnimation = UnityEngine.Random.Range(0.01f, 0.2f);
		}
		InDig = dig;
	}
	/// <summary>
	/// Drives the Animator's "Die" flag; no death state, timers or sprites change.
	/// </summary>
	public void SetExhausted(bool exhausted)
	{
		if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
			MyAnimator.SetBool("Die", exhausted);
	}
	/// <summary>
	/// Clears "Die" and drives "DieAnother" with the sleep value; IsDie is untouched.
	/// </summary>
	public void SetSleep(bool sleep)
	{
		if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
		{
			MyAnimator.SetBool("Die", false);
			MyAnimator.SetBool("DieAnother", sleep);
		}
	}
	public void TriggerFunnyIdle()
	{
		if (!InDig && !InCombat && !IsDie && !InDistantCombat)
		{
			if (IsMyAnimator && gameObject.GetActive())
			{
				if (MyAnimator.enabled)
				{
					// Resetting before setting drops a still pending trigger, so only this request
					// is queued.
					MyAnimator.ResetTrigger("FunnyIdle");
					MyAnimator.SetTrigger("FunnyIdle");
				}
				if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
					MyComplexSpriteAnimator.SetNextAnimation("FunnyIdle");
			}
		}
	}
	/// <summary>
	/// Имитация боя для игрового объекта
	/// </summary>
	/// <param name="combat"></param>
	public void SetCombat(bool combat)
	{
		// Entering combat ends digging. A squad with blocked attacks is never put into combat,
		// whatever is asked.
		if (combat)
		{
			SetDig(false);
		}
		if (combat && MySquad && MySquad.IsAttackBlocked)
		{
			combat = false;
		}
		if (!combat)
		{
			if (IsMyAnimator && gameObject.GetActive() && MyAnimator.enabled)
				MyAnimator.SetBool("Combat", combat);
		}
		else if (!InCombat)
		{
			// Like digging, the melee animation is delayed 0.01–0.2 seconds and then started from
			// Tick.
			TimeToStartCombatAnimation = UnityEngine.Random.Range(0.01f, 0.2f);
		}
		InCombat = combat;
	}
	public void SetDistantCombat(bool combat)
	{
		if (combat)
		{
			SetDig(false);
		}
		// Reacts only to changes. Squads whose distant attacks come from a watch tower keep their
		// animation unchanged.
		if (InDistantCombat != combat)
		{
			InDistantCombat = combat;
			if (IsMyAnimator && gameObject.GetActive() && !MySquad.WatchTowerDistantAttacks)
			{
				if (MyAnimator.enabled)
					MyAnimator.SetBool("DistantCombat", InDistantCombat);
				if (IsMyComplexSpriteAnimator && InDistantCombat && MyComplexSpriteAnimator.enabled)
				{
					// The shot clip follows LastMoveDir: up is 10, down is 12, and horizontal or
					// unknown is 21.
					if (LastMoveDir.x == 0f && LastMoveDir.y == 1f)
					{
						MyComplexSpriteAnimator.StartAnimation("DistantAttack10", 0f, false);
					}
					else if (LastMoveDir.x != 0f)
					{
						MyComplexSpriteAnimator.StartAnimation("DistantAttack21", 0f, false);
					}
					else if (LastMoveDir.x == 0f && LastMoveDir.y == -1f)
					{
						MyComplexSpriteAnimator.StartAnimation("DistantAttack12", 0f, false);
					}
					else
						MyComplexSpriteAnimator.StartAnimation("DistantAttack21", 0f, false);
				}
			}
		}
	}
	/// <summary>
	/// Повернуть игровой объект в заданном направлении
	/// </summary>
	/// <param name="lookAt"></param>
	/// <param name="x"></param>
	/// <param name="y"></param>
	public void SetLookAtDir(bool lookAt, float x = 0, float y = 0, bool forceMoveDir = false)
	{
		// The look-at state changes only for living persons, and only when it differs. Turning
		// look-at on also ends idle wait.
		if (!IsDie && InLookAt != lookAt)
		{
			InLookAt = lookAt;
			if (IsMyAnimator && gameObject.GetActive())
			{
				if (MyAnimator.enabled)
					MyAnimator.SetBool("LookAt", lookAt);
				if (IsMyComplexSpriteAnimator && InLookAt && MyComplexSpriteAnimator.enabled)
				{
					if (x == 0f && y > 0f)
					{
						MyComplexSpriteAnimator.StartAnimation("LookAt10", 0f, false);
					}
					else if (x != 0f)
					{
						MyComplexSpriteAnimator.StartAnimation("LookAt21", 0f, false);
					}
					else if (x == 0f && y < 0f)
					{
						MyComplexSpriteAnimator.StartAnimation("LookAt12", 0f, false);
					}
					else
						MyComplexSpriteAnimator.StartAnimation("LookAt21", 0f, false);
				}

				if (lookAt)
				{
					SetIdleWait(false);
				}
			}
		}
		// With look-at on, or forced, the signs of x and y become the new LastMoveDir and Animator
		// direction, and the facing is refreshed.
		if (lookAt || forceMoveDir)
		{
			if (IsMyAnimator && gameObject.GetActive())
			{
				Vector2 tempLookAtDir = Vector2.zero;
				tempLookAtDir.x = x > 0f ? 1 : x < 0f ? -1 : 0;
				tempLookAtDir.y = y > 0f ? 1 : y < 0f ? -1 : 0;
				if (tempLookAtDir != LastMoveDir)
				{
					LastMoveDir = tempLookAtDir;
					if (MyAnimator.enabled)
					{
						MyAnimator.SetInteger("MoveXDir", (int)LastMoveDir.x);
						MyAnimator.SetInteger("MoveYDir", (int)LastMoveDir.y);
					}
				}
				RefreshScale();
			}
		}
	}
	/// <summary>
	/// Визуальное отображение
	/// </summary>
	/// <param name="value"></param>
	public void SetVisible(bool value)
	{
		// Showing reactivates the object at once. Hiding only flips IsVisible, and UpdateVisible
		// deactivates the object after the timer runs down.
		if (value != IsVisible)
		{
			IsVisible = value;
			if (value && !gameObject.GetActive())
			{
				gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Обновление визуального состояния, для скрытия объект
	/// </summary>
	private void UpdateVisible()
	{
		// Unscaled time moves the timer up while visible and down while hidden, between 0 and 0.2.
		// Example: hidden from a full timer, it deactivates the object about 0.2 real seconds
		// later, even while the game is paused.
		if ((!IsVisible && ChangeVisibleTimer > 0f) ||
			(IsVisible && ChangeVisibleTimer < MaxChangeVisibleTimer))
		{
			if (IsVisible)
			{
				ChangeVisibleTimer += Time.unscaledDeltaTime;
			}
			else
			{
				ChangeVisibleTimer -= Time.unscaledDeltaTime;
			}
			// When the period has elapsed, deactivate the game object as necessary.
			if (ChangeVisibleTimer <= 0 || 
				ChangeVisibleTimer >= MaxChangeVisibleTimer)
			{
				ChangeVisibleTimer = Mathf.Clamp(ChangeVisibleTimer, 0f, MaxChangeVisibleTimer);
				if (!IsVisible && gameObject.GetActive())
				{
					gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Присвоить для персонажа новый вид, тем же спрайтом что у смежного юнита, но как новый персонаж
	/// </summary>
	/// <param name="originalPerson"></param>
	public void Replace(ELVONEXSquadPersonController originalPerson)
	{
		// Copies placement, owner, movement timing and combat or dig state, so this person
		// continues the original's move and activity from the same point.
		transform.position = originalPerson.transform.position;
		transform.rotation = originalPerson.transform.rotation;
		Player = originalPerson.Player;
		DuringMovement = originalPerson.DuringMovement;
		IsActive = originalPerson.IsActive;
		RemainingTimeToActive = originalPerson.RemainingTimeToActive;
		TimeToActive = originalPerson.TimeToActive;
		RemainingTimeToMove = originalPerson.RemainingTimeToMove;
		TimeToMove = originalPerson.TimeToMove;
		HPFracture = originalPerson.HPFracture;
		StartPos = originalPerson.StartPos;
		CurrentPos = transform.position;
		DestPos = originalPerson.DestPos;
		MoveOffset = originalPerson.MoveOffset;
		BeginSpeed = originalPerson.BeginSpeed;
		EndSpeed = originalPerson.EndSpeed;
		Dir = originalPerson.Dir;
		Acceleration = originalPerson.Acceleration;
		InDig = originalPerson.InDig;
		InCombat = originalPerson.InCombat;
		InDistantCombat = originalPerson.InDistantCombat;
	}
	/// <summary>
	/// Присвоить для персонажа новый тип игрока, который влияет на его внешний вид
	/// </summary>
	/// <param name="player"></param>
	public void SetPlayer(ELVONEX_PLAYER player)
	{
		// Switching owner stops digging.
		if (Player != player)
		{
			SetDig(false);
		}
		Player = player;
		if (MySwapper)
		{
			// While a sprite animation plays, the swapper changes the player without forcing a
			// visual refresh; the force flag is set back to true right after.
			if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled && MyComplexSpriteAnimator.isPlaying)
				MySwapper.ForceUpdateVis = false;
			MySwapper.SetPlayer(player);
			MySwapper.ForceUpdateVis = true;
		}
		// Chooses the animation group and controller per owner. When the Player2 or neutral
		// controller is the same asset as Player1's, the Player1 group is reused. NONE is treated
		// as NEUTRAL.
		switch (Player)
		{
			case ELVONEX_PLAYER.PLAYER1:
				if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
					MyComplexSpriteAnimator.SetCurrentAnimationsGroup("Player1");
				if (MyAnimator.enabled)
					MyAnimator.runtimeAnimatorController = Player1Animator;
				break;
			case ELVONEX_PLAYER.PLAYER2:
				if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
				{
					if (Player2Animator == Player1Animator)
					{
						MyComplexSpriteAnimator.SetCurrentAnimationsGroup("Player1");
					}
					else
					{
						MyComplexSpriteAnimator.SetCurrentAnimationsGroup("Player2");
					}
				}
				if (MyAnimator.enabled)
					MyAnimator.runtimeAnimatorController = Player2Animator;
				break;
			case ELVONEX_PLAYER.NONE:
			case ELVONEX_PLAYER.NEUTRAL:
				if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
				{
					if (NeutralAnimator == Player1Animator)
					{
						MyComplexSpriteAnimator.SetCurrentAnimationsGroup("Player1");
					}
					else
					{
						MyComplexSpriteAnimator.SetCurrentAnimationsGroup("None");
					}
				}
				if (MyAnimator.enabled)
					MyAnimator.runtimeAnimatorController = NeutralAnimator;
				break;
		}
	}
	/// <summary>
	/// Признак смерти персонажа
	/// </summary>
	/// <param name="value"></param>
	/// <param name="AnotherAnimation"></param>
	/// <param name="byBossHit"></param>
	public void SetIsDie(bool value, bool AnotherAnimation = false, bool byBossHit = false)
	{
		// All the work runs only when the state changes and an Animator exists; otherwise only
		// IsDie and the IsDieAnother reset apply.
		IsDieAnother = false;
		if (IsMyAnimator && value != IsDie)
		{
			DestPersonBlackout = 0f;
			AnimPersonRender.color = DefaultPersonColor;
			// The person is stopped where its move was heading, and that point becomes
			// RealPosBeforeKill, the ground level for landing and shadow. The component is enabled
			// again so Update and LateUpdate run the death sequence.
			CurrentPos = transform.position = StartPos = DestPos;
			RealPosBeforeKill = CurrentPos;
			RemainingTimeToActive = 0f;
			RemainingTimeToMove = 0f;
			IsActive = true;
			enabled = true;
			Tick();
			if (gameObject.GetActive())
			{
				RefreshScale();
				if (!HaveAnotherPersonDieSprite)
					AnotherAnimation = false;
				else if (MySquad && MySquad.SquadTile)
				{
					// At the map edge the kickback death is forced when the person faces left on
					// the last column or right on the first.
					if ((Sign < 0f && MySquad.SquadTile.TileIndex.x >= ELVONEXWorldController.Get().SizeX - 1) ||
					   (Sign > 0f && MySquad.SquadTile.TileIndex.x <= 0f))
					{
						AnotherAnimation = true;
					}
				}
				// The sorter keeps the body in front when it leaves the map. It may compute ground
				// hits only when all three die sprite sets exist, and follows the kickback arc.
				if (value && MySorter)
				{
					MySorter.BringToFrontWhenOutOfBounds = true;
					if (HaveAnotherPersonDieSprite && HavePersonDieSprite && HaveYetAnotherPersonDieSprite)
					{
						MySorter.CanCalculateHitTheGround = true;
					}
					if (ParabolicMove)
					{
						MySorter.SetParabolicMove(ParabolicMove);
					}
					if (!MySorter.SnapToGround)
                    {
						MySorter.PositionOnStart = RealPosBeforeKill;
					}
				}

				if (AnotherAnimation)
				{
					IsDieAnother = value;
					// Explodes with the configured probability p, since value ≥ 1 - p happens with
					// chance p; for example, with p = 0.3 a value of 0.7 or more explodes. Both
					// animators stop, and the explode splash starts.
					if (
						IsExplodeCorpseChunksObject &&
						ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimationProbability > 0f &&
						UnityEngine.Random.value >= Mathf.Clamp(1f - ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimationProbability, 0f, 1f)
						)
					{
						MyAnimator.enabled = false;
						if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
						{
							MyComplexSpriteAnimator.enabled = false;
						}
						IsExplodeDie = value;
						if (IsExplodeDie)
						{
							CreateBloodSplash(CurrentPos, UnityEngine.Random.value < 0.5f ? -1 : 1, 0f, true);
						}
					}
					else
					{
						if (MyAnimator.enabled)
							MyAnimator.SetBool("DieAnother", value);
						if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled && value)
						{
							MyComplexSpriteAnimator.StartAnimation("DieAnother", 0f, false);
							MyComplexSpriteAnimator.DefaultAnimationName = string.Empty;
						}
					}
					if (ParabolicMove)
					{
						if (HaveAnimPersonContainerObject)
						{
							Animator personContainerAnim = AnimPersonContainerObject.GetComponent<Animator>();
							if (personContainerAnim)
							{
								personContainerAnim.enabled = false;
							}
						}
						// The body is thrown against its facing by a random kickback distance,
						// shortened to 20% for a boss hit.
						float RandomKickbackDieDistance = UnityEngine.Random.Range(ELVONEXMainConfig.Get().GraphicsSettings.MinKickbackDieDistance,
							ELVONEXMainConfig.Get().GraphicsSettings.MaxKickbackDieDistance);
						if (byBossHit)
						{
							RandomKickbackDieDistance *= 0.2f;
						}
						if (IsDieAnother)
						{
							// The YetAnother sprite is picked when the kickback lies beyond a
							// random 40–60% of the configured range. Example: range 0.5–1.5 and
							// kickback 1.2 give 0.7, so it is always chosen; a boss hit of 1.0
							// becomes 0.2, gives -0.3 and is never chosen.
							SetYetAnotherDieSprite = (RandomKickbackDieDistance - ELVONEXMainConfig.Get().GraphicsSettings.MinKickbackDieDistance) / 
								(ELVONEXMainConfig.Get().GraphicsSettings.MaxKickbackDieDistance - ELVONEXMainConfig.Get().GraphicsSettings.MinKickbackDieDistance) > 
								UnityEngine.Random.Range(0.4f, 0.6f);
						}
						ParabolicMove.MinDestinationPlace = ParabolicMove.MaxDestinationPlace = CurrentPos + new Vector3(-Sign * RandomKickbackDieDistance, 0f, 0f);

						ParabolicMove.Ini();
						ParabolicMove.enabled = true;
					}
				}
				else
				{
					// Ordinary death: the container animation turns on, and both animators play
					// "Die"; the sprite animator loses its default clip so it does not fall back
					// to idle.
					if (AnimPersonContainerAnimator)
					{
						AnimPersonContainerAnimator.enabled = true;
					}
					if (MyAnimator.enabled)
						MyAnimator.SetBool("Die", value);
					if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled && value)
					{
						MyComplexSpriteAnimator.StartAnimation("Die", 0f, false);
						MyComplexSpriteAnimator.DefaultAnimationName = string.Empty;
					}
				}
				if (value)
				{
					SetIdleWait(false);
					if (AnimPersonObject)
					{
						// An optional companion component on AnimPerson is told to play "Death".
						ELVONEXAnimateOtherObject otherAnimator = AnimPersonObject.GetComponent<ELVONEXAnimateOtherObject>();
						if (otherAnimator)
							otherAnimator.AnimateOther("Death");
					}
				}
			}
		}
		IsDie = value;
	}
	/// <summary>
	/// Присвоить новое положение, куда будет смотреть игровой объект
	/// </summary>
	/// <param name="newDir"></param>
	public void SetDir(Vector3 newDir)
	{
		// Stored only; RefreshScale reads it for moving, shooting and regenerating persons.
		LookAtDir = newDir;
	}
	/// <summary>
	/// Присвоить множитель скорости перемещениия игровому объекту
	/// </summary>
	/// <param name="new_speed_mult"></param>
	public void SetMovementSpeedMultiplier(float new_speed_mult)
	{
		MovementSpeedMultiplier = new_speed_mult;
	}

	void OnDrawGizmos()
	{
	}

	void UpdateTileUnderPerson(bool isAnimPersonObject)
    {
		// Looks up the tile when none is known, or when the tracked x or y moved. For a dead
		// person the "x unchanged" case adds the rest, so dead bodies look up their tile on every
		// call.
		if (!HaveTileUnderPerson ||
			(IsDie &&
				(!isAnimPersonObject && LastPosition.x == CurrentPos.x ||
				isAnimPersonObject && LastPosition.x == CurrentAnimPersonPos.x) ||
			(!isAnimPersonObject && (LastPosition.x != CurrentPos.x ||
				LastPosition.y != CurrentPos.y) ||
			isAnimPersonObject && (LastPosition.x != CurrentAnimPersonPos.x ||
				LastPosition.y != CurrentAnimPersonPos.y))))
		{
			if (isAnimPersonObject)
			{
				// Uses the animated x with the ground y, so a body in mid-air still maps to the
				// tile it flies over.
				TileUnderPerson = ELVONEXWorldController.Get().GetTileControllerAt
					(new Vector3(CurrentAnimPersonPos.x, CurrentPos.y, CurrentAnimPersonPos.z));
			}
			else
			{
				TileUnderPerson = ELVONEXWorldController.Get().GetTileControllerAt(CurrentPos);
			}
			HaveTileUnderPerson = TileUnderPerson != null;
			if (HaveTileUnderPerson)
			{
				LastTileUnderPerson = TileUnderPerson;
				
			}
		}
	}

	#region EditorStuff

	void Update()
	{
		UpdatePerson();
	}

	public void UpdatePerson()
	{
		// An object whose OnDestroy already ran does nothing more.
		if (WasDestroy)
			return;

		if (!HaveAnimPersonObject || !AnimPersonObject)
		{
			DestroyImmediate(gameObject);
			return;
		}

		NewColorTick++;

		if (IsHighlighted)
		{
			if (HighlightTick > 0)
				HighlightTick--;
			if (HighlightTick <= 0)
				IsHighlighted = false;
		}

		Vector3 tileStandedPersonPoint = CurrentPos = transform.position;
		if (HaveAnimPersonObject)
		{
			CurrentAnimPersonPos = AnimPersonObject.transform.position;
			tileStandedPersonPoint = CurrentAnimPersonPos;
		}

		// Refreshes the tile before the death code reads it.
		UpdateTileUnderPerson(HaveAnimPersonObject);

        if (IsDie)
        {
            TimeSinceDie += Time.deltaTime;

			// After landing on a non-enterable mountain tile, the body slides toward a point 0.48
			// lower, pushed sideways by half its clamped offset from the tile centre. The slide
			// lasts while the body is above its random stop height; its end latches
			// WasStopMountainsSliding.
			if (WasHitInGround && !WasStopMountainsSliding &&
				HaveAnimPersonObject && HaveTileUnderPerson &&
				!TileUnderPerson.IsRealEnterable &&
				CurrentAnimPersonPos.y > TileUnderPerson.Position.y - (0.48f - AdditionalOffsetWhenStopInMountains) &&
				TileUnderPerson.AreMountains)
            {
				AnimPersonObject.transform.position = tileStandedPersonPoint = CurrentAnimPersonPos =
					Vector3.Lerp(CurrentAnimPersonPos, CurrentAnimPersonPos + new Vector3(Mathf.Clamp(CurrentAnimPersonPos.x - TileUnderPerson.Position.x, -0.45f, 0.45f) * 0.5f, -0.48f, 0f), Time.deltaTime);
				IsDuringMountainSliding = true;
			}
            else
            {
				if (IsDuringMountainSliding)
				{
					WasStopMountainsSliding = true;
				}
				IsDuringMountainSliding = false;
			}

			HaveBloodSourceObject = BloodSourceObject != null;
			// Before landing, the blood source drifts toward the body, faster for the kickback
			// death.
			if (!WasHitInGround && !IsExplodeDie && HaveAnimPersonObject && HaveBloodSourceObject &&
				BloodSourceObject.transform.parent == AnimPersonObject.transform)
			{
				BloodSourceObject.transform.position = Vector3.Lerp(BloodSourceObject.transform.position, CurrentAnimPersonPos +
					new Vector3(0f, 0.025f), Time.deltaTime * (IsDieAnother ? 2f : 0.75f));
			}

			bool hasParabolicMove = ParabolicMove != null;

			bool isParabolicMoveDied = false;
			// Landing is tested after half the throw's lifetime or 0.35 seconds. The body has
			// landed when it is at most 0.01 above the pre-kill ground plus the tile's sprite
			// height.
			if ((hasParabolicMove && ParabolicMove.enabled && ParabolicMove.TimeOfLife > 0f && TimeSinceDie > ParabolicMove.TimeOfLife * 0.5f) ||
				TimeSinceDie > 0.35f)
            {
				if (HaveTileUnderPerson && TileUnderPerson.HaveTileSpriteRender && HaveAnimPersonObject && HaveVisualPersonObject)
				{
					isParabolicMoveDied = CurrentAnimPersonPos.y <= RealPosBeforeKill.y + TileUnderPerson.SpriteLocalPosition.y + 0.01f;
				}
			}
			// A body out of bounds counts as landed at the same height test, or at once if no tile
			// was ever known, and falls back to the last tile.
			if (MySorter.IsOutOfBounds)
			{
				if (!LastTileUnderPerson || CurrentAnimPersonPos.y <= RealPosBeforeKill.y + LastTileUnderPerson.SpriteLocalPosition.y + 0.01f)
				{
					isParabolicMoveDied = true;
					if (LastTileUnderPerson)
					{
						TileUnderPerson = LastTileUnderPerson;
						HaveTileUnderPerson = true;
					}
					else
					{
						TileUnderPerson = null;
						HaveTileUnderPerson = false;
					}
				}
			}

			// Runs once on landing: the throw component is removed, and a splash is made on land
			// when all die sprites exist. Otherwise the Another sprites are disabled so the plain
			// die sprite is used.
			if (!WasHitInGround && isParabolicMoveDied)
            {
				if (HaveTileUnderPerson)
				{
					if (hasParabolicMove)
					{
						Destroy(ParabolicMove);
						ParabolicMove = null;
						hasParabolicMove = false;
					}
					if (!TileUnderPerson.IsWater && HaveAnotherPersonDieSprite && HavePersonDieSprite && HaveYetAnotherPersonDieSprite)
					{
						CreateBloodSplash(tileStandedPersonPoint, UnityEngine.Random.value < 0.5f ? -1 : 1);
					}
					else
					{
						HaveAnotherPersonDieSprite = HaveYetAnotherPersonDieSprite = false;
					}
				}
				// A kickback body may still explode on impact, always when out of bounds.
				// Otherwise the chance rises by 0.25 on mountains; for example, p = 0.2 needs a
				// value of at least 0.55 there.
				if (IsDieAnother && !WasHitInGround && !IsExplodeDie && IsExplodeCorpseChunksObject &&
					!TileUnderPerson.IsWater &&
					(MySorter.IsOutOfBounds ||
					(ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimAfterHitGroundProbability > 0f && UnityEngine.Random.value >= Mathf.Clamp(1f - (ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimAfterHitGroundProbability + (HaveTileUnderPerson && TileUnderPerson.AreMountains ? 0.25f : 0f)), 0f, 1f)))
					)
				{
					if (MyAnimator.enabled)
						MyAnimator.enabled = false;
					if (IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
					{
						MyComplexSpriteAnimator.enabled = false;
					}
					IsExplodeDie = true;
					IsExplodeDieByHitTheGround = true;
				}
				else
				{
					// Landing on mountains resumes sliding after an earlier slide, and flips the
					// sprite toward the tile centre when the body lies behind it relative to its
					// facing.
					if (TileUnderPerson.AreMountains)
					{
						if (WasStopMountainsSliding)
						{
							IsDuringMountainSliding = true;
						}
						if (AnimPersonRender)
						{
							if ((Sign == 1f && CurrentAnimPersonPos.x < TileUnderPerson.Position.x) || 
								(Sign == -1f && CurrentAnimPersonPos.x >= TileUnderPerson.Position.x))
							{
								Vector3 animPersonScale = AnimPersonRender.transform.localScale;
								animPersonScale.x = Mathf.Abs(animPersonScale.x) * -1f;
								if (AnimPersonRender.transform.localScale != animPersonScale)
								{
									AnimPersonRender.transform.localScale = animPersonScale;
								}
							}
						}
					}
				}
				WasHitInGround = true;
				if (HaveAnimPersonContainerObject)
				{
					Animator pcontAnimator = AnimPersonContainerObject.GetComponent<Animator>();
					if (pcontAnimator)
					{
						// The container animation freezes on its current frame once the body is
						// down.
						pcontAnimator.speed = 0f;
					}
				}
				ELVONEXSoundManager.Get().SpawnRandomSound(MainConfig.AudioSettings.SquadPersonDeathSounds, tileStandedPersonPoint, 0.25f);
			}

			if (IsExplodeDie && IsExplodeCorpseChunksObject)
			{
				// After the configured delay the body is swapped for its chunks: the sprite and
				// shadow hide, the chunks appear with blood and are told the owner, and each
				// chunk's sorter and throw are set up.
				if (TimeSinceDie > ELVONEXMainConfig.Get().GraphicsSettings.TimeToExplodeAfterDie &&
					AnimPersonRender.enabled)
				{
					if (HaveAnimPersonRender)
					{
						AnimPersonRender.enabled = false;
					}
					if (HaveShadowUnderPersonRenderer)
					{
						ShadowUnderPersonRenderer.enabled = false;
					}
					ExplodeCorpseChunksObject.SetActive(true);
					CreateBloodSplash(tileStandedPersonPoint, UnityEngine.Random.value < 0.5f ? -1 : 1, 0f, true);
					ExplodeCorpseChunksObject.BroadcastMessage("SetPlayer", Player);
					HaveBloodSourceObject = BloodSourceObject != null;
					foreach (Transform chunk in ExplodeCorpseChunksObject.transform)
					{
						if (!chunk)
							continue;
						ELVONEXSpriteSorter sorter = chunk.GetComponent<ELVONEXSpriteSorter>();
						if (sorter)
						{
							sorter.BringToFrontWhenOutOfBounds = true;
							sorter.CanCalculateHitTheGround = true;
							sorter.CanCheckResortings = true;
							sorter.PositionOnStart = RealPosBeforeKill;
							sorter.SetCanSnapToAllGroundTypes(false);
						}
						MySorter.BringToFrontWhenOutOfBounds = true;
						if (chunk == ExplodeCorpseChunksObject.transform)
							continue;
						ELVONEXParabolicMove thisParabolicMove = chunk.GetComponent<ELVONEXParabolicMove>();
						if (thisParabolicMove)
						{
							if (HaveBloodSourceObject && thisParabolicMove.name.Contains("Spine1"))
								BloodSourceObjectFollowObject = chunk.gameObject;

							Vector3 parabolicMoveOffset = Vector3.zero;
							if (hasParabolicMove)
								parabolicMoveOffset = ParabolicMove.transform.localPosition * 0.25f;

							thisParabolicMove.SetSorterToGroundAfterStop = true;
							// Chunks fly against the facing, weaker after a ground hit. Example:
							// Sign 1 gives destination x -0.4 and velocity x -0.3, or -0.14 and
							// -0.105 when exploding on impact.
							float dirSign = -Sign;
							if (IsExplodeDieByHitTheGround)
								dirSign *= 0.35f;
							thisParabolicMove.MinDestinationPlace.x += dirSign * 0.4f - parabolicMoveOffset.x;
							thisParabolicMove.MaxDestinationPlace.x += dirSign * 0.4f - parabolicMoveOffset.x;

							thisParabolicMove.MinStartVelocity.x += dirSign * 0.3f;
							thisParabolicMove.MaxStartVelocity.x += dirSign * 0.3f;

							thisParabolicMove.MinDestinationPlace.y -= parabolicMoveOffset.y;
							thisParabolicMove.MaxDestinationPlace.y -= parabolicMoveOffset.y;

							thisParabolicMove.MinStartVelocity.y -= parabolicMoveOffset.y;
							thisParabolicMove.MaxStartVelocity.y -= parabolicMoveOffset.y;

							// Chunks get extra lifetime while the corpse cap is not reached; out
							// of bounds they are instead cut to 30–70% and do not roll.
							if (ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie > 0f)
                            {
								if (ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount < ELVONEXMainConfig.Get().GraphicsSettings.MaxPersonCorpsesOnScene)
								{
									if (!MySorter.IsOutOfBounds)
									{
										thisParabolicMove.StopBeforeEndTimeOfLife += ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie;
										thisParabolicMove.MinTimeOfLife += ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie;
										thisParabolicMove.MaxTimeOfLife += ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie;
									}
									else
									{
										float randomTimeScaleFactor = UnityEngine.Random.Range(0.3f, 0.7f);
										thisParabolicMove.StopBeforeEndTimeOfLife *= randomTimeScaleFactor;
										thisParabolicMove.MinTimeOfLife *= randomTimeScaleFactor;
										thisParabolicMove.MaxTimeOfLife *= randomTimeScaleFactor;
										thisParabolicMove.RollAfterStop = false;
									}
								}
							}

							thisParabolicMove.Ini();
							// Chunks start from the pre-kill ground position, and their landing
							// height is corrected by the same offset.
							thisParabolicMove.SetStartPos(RealPosBeforeKill);
							thisParabolicMove.DestinationPlace.y +=
								RealPosBeforeKill.y - thisParabolicMove.transform.position.y;
						}
					}
					if (hasParabolicMove)
					{
						Destroy(ParabolicMove);
						ParabolicMove = null;
						hasParabolicMove = false;
					}
				}
                // The person is destroyed once the chunks object has no children left.
                if (ExplodeCorpseChunksObject.transform.childCount <= 0)
                {
					Destroy(gameObject);
					return;
				}
			}
		}
        else
        {
			// Living persons restart an idle clip when not waiting, or when the wait is over;
			// during a wait IsIdle is cleared.
			if (!InIdleWait || TimeToStopIdleWaitAnimation <= 0f)
				PlayIdleAnimation();
			else
				IsIdle = false;
		}
        UpdateVisible();
	}

	#endregion

	#region Final Calculation

	public void UpdateVisualPersonObject(bool withLerp = true, bool forceAllCalculations = false)
	{
		// Inactive objects skip visual work unless a full calculation is forced.
		if (!gameObject.GetActive() && !forceAllCalculations)
		{
			return;
		}

		if (HaveVisualPersonObject)
		{
			if (HaveTileUnderPerson && TileUnderPerson.HaveTileSpriteObject)
			{
				if (HaveAnimPersonObject)
				{
					CurrentAnimPersonPos = AnimPersonObject.transform.position;
				}
				bool breakProcedure = false;
				// An ordinary sprite-animated death counts as landing once its clip ends: the
				// animator stops and the sorter is told the body hit the ground.
				if (IsDie && !IsDieAnother && !IsExplodeDie && IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
                {
					if (!MyComplexSpriteAnimator.isPlaying)
                    {
						MyComplexSpriteAnimator.enabled = false;
						WasHitInGround = true;
						MySorter.SetWasHitTheGround(true);
					}
				}
				// Heights are recomputed only on the first call, a tile sprite shift, a moved body
				// or a changed extra offset. While dead, only negative, shifted or water tiles
				// update them, so a body keeps the height it died at.
				if (IsFirstUpdateVisual || TileUnderPerson.WasSpritePositionChanged ||
					LastPosition.x != CurrentAnimPersonPos.x || LastPosition.y != CurrentAnimPersonPos.y ||
					LastAdditionalOffsetPos.x != AdditionalOffsetPos.x || LastAdditionalOffsetPos.y != AdditionalOffsetPos.y)
				{
					if (
						IsFirstUpdateVisual ||
						!IsDie ||
						TileUnderPerson.SpriteLocalPosition.y < 0f ||
						TileUnderPerson.WasSpritePositionChanged ||
						TileUnderPerson.IsWater
						)
					{

						TileUnderPersonPosBeforeKill.y = TileUnderPerson.SpriteLocalPosition.y;

						if (IsDie && MySorter.SnapToGround)
						{
							if (TileUnderPerson.IsWater && !IsExplodeDie)
							{
								// Drowning starts only for a snapped body on water that did not
								// explode. The per-player drowning sprite is shown, rotated by
								// DrowningPersonRotation, or by 180° for a kickback death.
								DrowningTimer += Time.deltaTime;

								if (HaveAnimPersonRender && HaveDrowningPersonSprite)
                                {
									switch (Player)
									{
										case ELVONEX_PLAYER.PLAYER1:
											AnimPersonRender.sprite = P1DrowningPersonSprite;
											break;
										case ELVONEX_PLAYER.PLAYER2:
											AnimPersonRender.sprite = P2DrowningPersonSprite;
											break;
										default:
											AnimPersonRender.sprite = PNeutralDrowningPersonSprite;
											break;
									}
									if (DrowningPersonRotation != 0f)
                                    {
                                        if (IsDieAnother)
                                        {
											AnimPersonRender.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
											if (BloodSourceObject)
											{
												BloodSourceObject.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
											}
										}
										else
										{
											AnimPersonRender.transform.localRotation = Quaternion.Euler(0f, 0f, DrowningPersonRotation);
											if (BloodSourceObject)
											{
												BloodSourceObject.transform.localRotation = Quaternion.Euler(0f, 0f, -DrowningPersonRotation);
											}
										}
											
									}
								}

								// During the first 15% of DrowningTime the timer gets extra time
								// that fades out. Example: DrowningTime 1.5 gives a threshold of
								// 0.225, so at t = 0 it runs twice as fast.
								if (DrowningTimer < DrowningTime * 0.15f)
									DrowningTimer += (1f - DrowningTimer / (DrowningTime * 0.15f)) * Time.deltaTime;

								// Drowning progress from 0 to 1; above 0 it stops visual
								// positioning, hides the shadow and darkens the sprite in
								// LateUpdatePerson.
								DrowningDelta = Mathf.Clamp(DrowningTimer, 0f, DrowningTime) / DrowningTime;

								if (HaveMySorter)
								{
									if (!MySorter.SnapToGround && MainConfig.GraphicsSettings.WaterSplashEffectPrefab)
									{
										GameObject newWave = Instantiate(MainConfig.GraphicsSettings.WaterSplashEffectPrefab, CurrentAnimPersonPos, Quaternion.identity) as GameObject;
										if (HaveTileUnderPerson && newWave)
										{
											ELVONEXSpriteSorter waveSorter = newWave.GetComponent<ELVONEXSpriteSorter>();
											if (TileUnderPerson.HaveTileSpriteObject)
											{
												newWave.transform.parent = TileUnderPerson.TileSpriteObject.transform;
											}
											if (waveSorter)
											{
												waveSorter.Start();
												waveSorter.AddZToSorting = -0.02f - (TileUnderPerson.SpritePosition.y + 0.5f - CurrentAnimPersonPos.y) * 0.1f;
												waveSorter.TileUnder = TileUnderPerson;
												waveSorter.UpdateSorter();
											}
										}
									}
									// Drowned bodies sort slightly behind and are snapped to the
									// ground.
									MySorter.AddZToSorting = -0.09f;
									if (!MySorter.SnapToGround)
									{
										MySorter.SnapToGround = true;
										MySorter.ForceUpdateForInvisible = true;
										MySorter.UpdateSorter();
										MySorter.ForceUpdateForInvisible = false;
									}
								}
							}
						}
					}
				}
				else if (!forceAllCalculations)
				{
					// Nothing changed this frame, so positioning is skipped after the sprite swaps
					// below.
					breakProcedure = true;
				}
				// Sprite precedence: the explode corpse sprite first. After landing without
				// drowning comes the mountain sliding sprite, which also stops the sprite
				// animator, then YetAnother, Another or the plain die sprite.
				if (IsExplodeDie && HaveExplodeCorpseSprite)
				{
					switch (Player)
					{
						case ELVONEX_PLAYER.PLAYER1:
							AnimPersonRender.sprite = P1ExplodeCorpseSprite;
							break;
						case ELVONEX_PLAYER.PLAYER2:
							AnimPersonRender.sprite = P2ExplodeCorpseSprite;
							break;
						default:
							AnimPersonRender.sprite = PNeutralExplodeCorpseSprite;
							break;
					}
				}
				else if (WasHitInGround && IsDie && DrowningTimer <= 0f)
				{
					bool fixAnimator = false;
					if (IsDuringMountainSliding && HaveMountainSlidingSprite)
					{
						fixAnimator = true;
						switch (Player)
						{
							case ELVONEX_PLAYER.PLAYER1:
								AnimPersonRender.sprite = P1MountainSlidingSprite;
								break;
							case ELVONEX_PLAYER.PLAYER2:
								AnimPersonRender.sprite = P2MountainSlidingSprite;
								break;
							default:
								AnimPersonRender.sprite = PNeutralMountainSlidingSprite;
								break;
						}
					}

					if (!fixAnimator)
					{
						if (HaveYetAnotherPersonDieSprite && IsDieAnother && SetYetAnotherDieSprite)
						{
							switch (Player)
							{
								case ELVONEX_PLAYER.PLAYER1:
									AnimPersonRender.sprite = P1YetAnotherPersonDieSprite;
									break;
								case ELVONEX_PLAYER.PLAYER2:
									AnimPersonRender.sprite = P2YetAnotherPersonDieSprite;
									break;
								default:
									AnimPersonRender.sprite = PNeutralYetAnotherPersonDieSprite;
									break;
							}
						}
						else if (HaveAnotherPersonDieSprite && IsDieAnother && !SetYetAnotherDieSprite)
						{
							switch (Player)
							{
								case ELVONEX_PLAYER.PLAYER1:
									AnimPersonRender.sprite = P1AnotherPersonDieSprite;
									break;
								case ELVONEX_PLAYER.PLAYER2:
									AnimPersonRender.sprite = P2AnotherPersonDieSprite;
									break;
								default:
									AnimPersonRender.sprite = PNeutralAnotherPersonDieSprite;
									break;
							}
						}
						else if (HavePersonDieSprite && !IsDieAnother)
						{
							switch (Player)
							{
								case ELVONEX_PLAYER.PLAYER1:
									AnimPersonRender.sprite = P1PersonDieSprite;
									break;
								case ELVONEX_PLAYER.PLAYER2:
									AnimPersonRender.sprite = P2PersonDieSprite;
									break;
								default:
									AnimPersonRender.sprite = PNeutralPersonDieSprite;
									break;
							}
						}
					}

					if (fixAnimator && IsMyComplexSpriteAnimator && MyComplexSpriteAnimator.enabled)
					{
						MyComplexSpriteAnimator.enabled = false;
					}
				}
				if (breakProcedure && !forceAllCalculations)
					return;
			}
			if (DrowningDelta <= 0f)
            {
				if (!WasHitInGround || !WasStopMountainsSliding)
				{
					// Visual position is the rest position plus the tile sprite height, eased at
					// 10×deltaTime after the first frame, plus this frame's extra offset. It is
					// not applied while drowning or after a finished mountain slide.
					NewPos =
						InitialLocalPos +
						TileUnderPersonPosBeforeKill;
					if (withLerp && !IsFirstUpdateVisual)
					{
						NewPos = Vector3.Lerp(VisualPersonObject.transform.localPosition - AdditionalOffsetPos, NewPos,
							Mathf.Clamp(Time.deltaTime * 10f, 0f, 1f));
					}
					NewPos += AdditionalOffsetPos;
					VisualPersonObject.transform.localPosition = NewPos;
					if (ShadowUnderPersonObject != null)
					{
						// The shadow follows the animated x at the visual child's height; a dead
						// body's shadow stays on the pre-kill ground.
						NewPos.x = CurrentAnimPersonPos.x;
						NewPos.y = VisualPersonObject.transform.position.y;
						if (IsDie)
						{
							if (HaveTileUnderPerson)
								NewPos.y = RealPosBeforeKill.y + TileUnderPerson.SpriteLocalPosition.y;
						}
						ShadowUnderPersonObject.transform.position = NewPos;
					}
				}
			}
			IsFirstUpdateVisual = false;
		}
		LastAdditionalOffsetPos = AdditionalOffsetPos;
		// The extra offset lasts one frame and must be set again before each call.
		AdditionalOffsetPos.x = AdditionalOffsetPos.y = AdditionalOffsetPos.z = 0f;
	}

	#endregion

	void LateUpdate()
	{
		LateUpdatePerson();
	}

	public void LateUpdatePerson()
	{
		if (WasDestroy)
			return;
		if (!HaveAnimPersonObject || !AnimPersonObject)
		{
			DestroyImmediate(gameObject);
			return;
		}

		// Hands the current tile to the sorter before the visual update.
		if (HaveMySorter && HaveTileUnderPerson)
		{
			MySorter.TileUnder = TileUnderPerson;
		}
		UpdateVisualPersonObject();
		if (!WasBornFinish && BornTime < MaxBornTime)
		{
			// Fade-in from transparent. Example: MaxBornTime 0.25 and BornTime 0.1 give lerp
			// factor 0.6, so alpha is 40% of the default.
			AnimPersonRender.color = Color.Lerp(DefaultPersonColor, new Color(1f, 1f, 1f, 0f), 1f - BornTime / MaxBornTime);
			BornTime += Time.deltaTime;
			if (BornTime >= MaxBornTime)
			{
				WasBornFinish = true;
			}
		}
		else if (!IsDie)
		{
			//Blinking
			if (!MainConfig.InputSettings.BlinkingSelectedSquad)
				BlinkDelta = 1f;
			if (!IsHighlighted)
				BlinkDelta = 0f;
			AnimPersonRender.color = Color.Lerp(DefaultPersonColor, MainConfig.InputSettings.ColorMixSelectedSquad, BlinkDelta);
		}

		bool reColor = IsDie && DrowningDelta > 0f;
		if (reColor || DestPersonBlackout > 0f)
		{
			// Blackout scales rgb by 1 - DestPersonBlackout. Early drowning also multiplies r and
			// alpha by (1-d)²·0.75, and g by half that amount plus 0.5. Example: d = 0.05 gives
			// about 0.68 and 0.84. At d ≥ 0.1 the tint stops.
			if (DrowningDelta < 0.1f)
			{
				float Blackout = Mathf.Clamp(1f - DestPersonBlackout, 0f, 1f);
				float AdditionalMult = 1f;
				if (reColor)
				{
					AdditionalMult = Mathf.Pow(1f - DrowningDelta, 2f) * 0.75f;
				}
				AnimPersonRender.color = new Color(AnimPersonRender.color.r * Blackout * AdditionalMult,
					AnimPersonRender.color.g * Blackout * (0.5f + 0.5f * AdditionalMult), AnimPersonRender.color.b * Blackout, AnimPersonRender.color.a * AdditionalMult);
			}
		}

		UpdateShadow();

		PrevDestPersonBlackout = DestPersonBlackout;
		DestPersonBlackout = 0f;

		if (!WasStart)
		{
			WasStart = true;
		}
		if (DuringMovement || InCombat || InDig)
		{
			SetIdleWait(false);
		}
		// While idle and alive, facing is refreshed after a random 0.05–0.15 second real-time
		// delay; any activity or death leaves the delay as it is.
		if (IsDie || DuringMovement || InCombat || InDig || InLookAt)
        {

        }
        else if (refreshScaleDelay == -1f)
        {
			refreshScaleDelay = 0.05f + UnityEngine.Random.value * 0.1f;
        }
        else
        {
			refreshScaleDelay -= Time.unscaledDeltaTime;
			if (refreshScaleDelay <= 0f)
            {
				refreshScaleDelay = -1f;
				RefreshScale();
			}
        }

		if (HaveBloodSourceObject && IsDie && IsExplodeDie && BloodSourceObject && BloodSourceObjectFollowObject)
		{
			BloodSourceObject.transform.position = BloodSourceObjectFollowObject.transform.position;
		}

		if (HaveAnimPersonObject)
		{
			LastPosition = CurrentAnimPersonPos;
		}
		else
		{
			LastPosition = CurrentPos;
		}

		// The corpse timers below apply only to dead persons with a sprite animator that are not
		// drowning.
		if (reColor || !IsDie || !IsMyComplexSpriteAnimator)
        {
			return;
		}
		// Under the corpse cap, a fully sprited body is counted once and its timer starts negative
		// by the configured lifetime. Example: a lifetime of 10 with the default 2.5 removes it
		// 12.5 seconds after death.
		if (!WasSetAfterDieTimerToGlobalTime && AfterDieTimer == 0f && ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie > 0f && HaveAnotherPersonDieSprite && HavePersonDieSprite && HaveYetAnotherPersonDieSprite)
		{
			if (ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount < ELVONEXMainConfig.Get().GraphicsSettings.MaxPersonCorpsesOnScene)
			{
				WasSetAfterDieTimerToGlobalTime = true;
				if (!MySorter.IsOutOfBounds)
				{
					AfterDieTimer -= ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie;
				}
				else
				{
					AfterDieTimer *= UnityEngine.Random.Range(0.3f, 0.7f);
				}
				ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount++;
			}
		}
		if (TimeToDestroyAfterDie > 0f)
        {
			AfterDieTimer += Time.deltaTime;
            if (AfterDieTimer >= TimeToDestroyAfterDie)
            {
				Destroy(gameObject);
				return;
			}
            if (TimeToFadeOutAfterDie > 0f && AfterDieTimer > TimeToStartFadeOutAfterDie)
            {
				// Alpha falls linearly over the fade time. Example: start 1.25 and length 1.25
				// give 0.5 at a timer of 1.875. Both the default and the original colours take the
				// faded alpha, so a colour reset keeps the fade.
				float alphaMultiplier = Mathf.Clamp(1f - ((AfterDieTimer - TimeToStartFadeOutAfterDie) / TimeToFadeOutAfterDie), 0f, 1f);
				Color fadedColor = DefaultPersonColor;
				fadedColor.a = alphaMultiplier;
				SetDefaultPersonColor(fadedColor);
				fadedColor = OriginalDefaultPersonColor;
				fadedColor.a = alphaMultiplier;
				OriginalDefaultPersonColor = fadedColor;
				AnimPersonRender.color = DefaultPersonColor;
			}
        }
        else
        {
			// Without a destroy time, the body disappears when its death clip stops playing.
			ELVONEXComplexSpriteAnimator.AnimationSet currentAnimSet = MyComplexSpriteAnimator.GetCurrentAnimationSet();
			if (currentAnimSet == null || !MyComplexSpriteAnimator.enabled || !MyComplexSpriteAnimator.isPlaying)
            {
				Destroy(gameObject);
				return;
			}
        }
	}

	#region Shadow

	public void UpdateShadow()
    {
		if (HaveAnimPersonRender && HaveShadowUnderPersonRenderer)
		{
			// A drowning body's shadow is switched off entirely.
			if (IsDie && DrowningDelta > 0f)
			{
				if (ShadowUnderPersonRenderer.gameObject.GetActive())
				{
					ShadowUnderPersonRenderer.gameObject.SetActive(false);
				}
			}
			else
			{
				// Shadow alpha is 0.3 × sprite alpha, fading with height above ground: it is gone
				// at 1.5 units. Example: full alpha at 0.75 height gives 0.15. A hidden sprite
				// gives 0.
				float AlphaShadow = AnimPersonRender.color.a * 0.3f *
					(1f - Mathf.Clamp(CurrentAnimPersonPos.y - CurrentPos.y, 0f, 1.5f) * 0.6666f) * (1f - DrowningDelta);
				if (!AnimPersonRender.enabled || !AnimPersonObject.GetActive())
				{
					AlphaShadow = 0f;
				}

				if (AlphaShadow != ShadowColor.a)
				{
					ShadowColor.a = AlphaShadow;
					ShadowUnderPersonRenderer.color = ShadowColor;
					// Sorting order is copied from the person only while the game is paused.
					if (Time.timeScale <= 0f)
					{
						ShadowUnderPersonRenderer.sortingOrder = (AnimPersonRender.sortingOrder - 1);
					}
				}
			}
		}
	}

	#endregion

	public void RefreshScale()
	{
		if (!gameObject.GetActive())
		{
			return;
		}
		if (!IsMyAnimator)
			return;
		bool isMySquad = MySquad != null;
		// Standing persons face the squad's look direction, or their last move direction without a
		// squad; a zero x keeps the previous sign.
		if (!DuringMovement)
		{
			if (isMySquad)
			{
				if (MySquad.LookAtDir.x > 0f)
				{
					Sign = 1f;
				}
				else if (MySquad.LookAtDir.x < 0f)
				{
					Sign = -1f;
				}
			}
			else
			{
				if (LastMoveDir.x > 0f)
				{
					Sign = 1f;
				}
				else if (LastMoveDir.x < 0f)
				{
					Sign = -1f;
				}
			}
		}
		// Moving outside melee faces the direction of travel.
		if (DuringMovement && !InCombat)
		{
			if (DestPos.x > StartPos.x)
			{
				Sign = 1f;
			}
			else if (DestPos.x < StartPos.x)
			{
				Sign = -1f;
			}
		}
		else
		{
			// A known killing side wins: rounding 0.6 gives 1, so the person faces -1. Otherwise
			// digging uses DigSide, moving left faces left, melee faces right for PLAYER2 squads
			// that can melee their own and left for the others, shooting or regenerating left
			// faces left, and owner NONE after a side move faces left.
			float KillSign = 0f;
			if (KillFromSide.x != -666f)
			{
				KillSign = KillFromSide.x;
				KillSign = Mathf.Clamp(Mathf.RoundToInt(KillSign), -1f, 1f);
			}
			else if (InDig)
			{
				Sign = DigSide;
			}

			if (KillSign != 0f)
			{
				Sign = -KillSign;
			}
			else if (DuringMovement && LookAtDir.x < -0.1f &&
				Mathf.Abs(LookAtDir.y) < 0.05f)
			{
				Sign = -1f;
			}
			else
			{
				if (InCombat &&
					(Player != ELVONEX_PLAYER.NEUTRAL ||
					(Player == ELVONEX_PLAYER.NEUTRAL && isMySquad && MySquad.CanMeleeWithHis)))
				{
					if (Player == ELVONEX_PLAYER.PLAYER2 && isMySquad && MySquad.CanMeleeWithHis)
					{
						Sign = 1f;
					}
					else
					{
						Sign = -1f;
					}
				}
				else if ((InDistantCombat || (InRegeneration && HasTarget)) && LookAtDir.x < -0.1f)
				{
					Sign = -1f;
				}
				else if (Player == ELVONEX_PLAYER.NONE && isMySquad && MySquad.MovedOnSide)
				{
					Sign = -1f;
				}
			}
			// A living squad member in melee faces the squad centre, or the squad flag when the
			// squad fights a non-dragon enemy it cannot melee as its own.
			if (!IsDie && isMySquad)
			{
				if (InCombat)
				{
					if (CurrentPos.x > MySquad.CurrentPosition.x)
					{
						Sign = -1f;
					}
					else
					{
						Sign = 1f;
					}
					if (MySquad.SquadFlag && MySquad.IsDuringCombat && !MySquad.EnemyIsDragon && !MySquad.CanMeleeWithHis)
					{
						if (MySquad.SquadFlag.transform.position.x > MySquad.CurrentPosition.x)
						{
							Sign = -1f;
						}
						else
						{
							Sign = 1f;
						}
					}
				}
			}
		}
		// The flip is written only when it changes the scale, on the visual child or else the
		// Animator's object.
		if (HaveVisualPersonObject)
		{
			Vector3 tempScale = VisualPersonObject.transform.localScale;
			tempScale.x = Mathf.Abs(tempScale.x) * Sign;
			if (VisualPersonObject.transform.localScale != tempScale)
			{
				VisualPersonObject.transform.localScale = tempScale;
			}
		}
		else
		{
			var tempScale = MyAnimator.transform.localScale;
			tempScale.x = Mathf.Abs(tempScale.x) * Sign;
			if (MyAnimator.transform.localScale != tempScale)
			{
				MyAnimator.transform.localScale = tempScale;
			}
		}
	}

	#region CustomComponentEnabler

	/// <summary>
	/// Hides Behaviour.enabled with the same behaviour; calls through a base-typed reference reach
	/// the same value.
	/// </summary>
	public new bool enabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
		}
	}

	#endregion

	#region Skill actions

	/// <summary>
	/// выделить персонажа
	/// </summary>
	/// <param name="blink_delta"></param>
	public void NotifyHighlight(float blink_delta = 0f)
	{
		// Highlight lasts two UpdatePerson calls, so callers must renew it each frame to keep it.
		BlinkDelta = blink_delta;

		HighlightTick = 2;
		IsHighlighted = true;
	}

	#endregion

	/// <summary>
	/// установить новый цвет игроку
	/// </summary>
	/// <param name="newColor"></param>
	public void SetDefaultPersonColor(Color newColor)
    {
		// Fade-out also passes through here, so the colour stays in DefaultPersonColor for the
		// blink and born lerps.
		DefaultPersonColor = newColor;
		NewColorTick = 0;
	}

	/// <summary>
	/// сброс до стандартного цвета
	/// </summary>
	public void ResetDefaultPersonColor()
	{
		DefaultPersonColor = OriginalDefaultPersonColor;
	}

	/// <summary>
	/// сортировка по жизням
	/// </summary>
	public class ComparePersonByHPFracture : IComparer<ELVONEXSquadPersonController>
	{
		/// <summary>
		/// Descending order: the person with the highest HPFracture sorts first, and equal values
		/// compare as 0.
		/// </summary>
		public int Compare(ELVONEXSquadPersonController x, ELVONEXSquadPersonController y)
		{
			if (x.HPFracture > y.HPFracture)
			{
				return -1;
			}
			else if (x.HPFracture < y.HPFracture)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
	}
}
