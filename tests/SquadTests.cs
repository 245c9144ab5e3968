/*
 * Builds small Unity scenes by hand and drives them frame by frame through Host to check how
 * squads, their soldiers and their banners behave. Each test starts with NewScene, which clears
 * the sprite cache, creates the world, sorter and tile managers and the Prefabs holder, and lays
 * out four tiles. Squads are then made with NewSquad, which relies on Prefabs already being set.
 * Tests move squads by filling Path and MovementPath through SendTo, advance time with Run, and
 * read the results from the banner TextMesh and the soldiers' animators and sprite renderers.
 * Sprites come from S, so within one test a name yields the same Sprite object and can be compared
 * by reference.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SquadTests
{
	/// <summary>
	/// Inactive holder created by NewScene; objects built under it are inactive in the hierarchy
	/// while they serve as the squad's PersonPrefab or the test's Blood and Dot prefabs.
	/// </summary>
	static Transform Prefabs;
	/// <summary>
	/// Name-to-sprite cache filled by S and emptied by NewScene; tests compare sprites by
	/// reference, so each lookup of a name must return the instance created first.
	/// </summary>
	static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

	static Sprite S(string name)
	{
		// Creates a sprite only on the first request for a name, so a later S("dead") returns the
		// very object the soldier holds and Assert.Equal can match it.
		if (!Sprites.ContainsKey(name)) Sprites[name] = Host.CreateSprite(name);
		return Sprites[name];
	}

	static GameObject Go(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// With worldPositionStays false the new object keeps a zero local position, so it sits
		// exactly at its parent's position.
		go.transform.SetParent(parent, false);
		return go;
	}

	static void Run(int frames, float dt = 0.05f)
	{
		// Each iteration advances Host by one frame of dt; with the default 0.05, Run(40) covers
		// 2.0 and Run(12) covers 0.6.
		for (int i = 0; i < frames; i++) Host.Frame(dt);
	}

	// World, managers and a row of tiles x = 0..3 (tile 1 owned by PLAYER2, tile 'water' as water).
	static ELVONEXTileController[] NewScene(int water = -1)
	{
		// The sprite cache is cleared before anything is built, so sprites made for a previous
		// test are not reused.
		Host.Reset();
		Sprites.Clear();
		new GameObject("World").AddComponent<ELVONEXWorldController>();
		new GameObject("CYESORTERMANAGER").AddComponent<ELVONEXSorterManager>();
		new GameObject("CYETILESMANAGER").AddComponent<ELVONEXTilesManager>();
		// Both explosion probabilities are zeroed so a death does not explode unless a test raises
		// one again, as the explosion test does.
		ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimationProbability = 0;
		ELVONEXMainConfig.Get().GraphicsSettings.ExplodeDieAnimAfterHitGroundProbability = 0;
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		Prefabs = holder.transform;
		// Tile x sits at world position (x, 0, 0), one unit apart, which is why squad positions
		// and path points in the tests are given as bare x values.
		var tiles = new ELVONEXTileController[4];
		for (int x = 0; x < 4; x++) {
			GameObject tile = new GameObject("Tile");
			tile.transform.position = new Vector3(x, 0, 0);
			Go("Sprite", tile.transform).AddComponent<SpriteRenderer>();
			tiles[x] = tile.AddComponent<ELVONEXTileController>();
			// Only tile 1 belongs to PLAYER2. The default water of -1 matches no tile, so a plain
			// NewScene() has no water.
			tiles[x].Player = x == 1 ? ELVONEX_PLAYER.PLAYER2 : ELVONEX_PLAYER.PLAYER1;
			tiles[x].IsWater = x == water;
		}
		return tiles;
	}

	static ELVONEXComplexSpriteAnimator.AnimationSet Set(string name, string group, bool loop)
	{
		// Frames are named group + name + index; for example Set("DistantAttack21", "Player2",
		// true) yields Player2DistantAttack210 and Player2DistantAttack211, and the animation test
		// expects the first of these after a player switch.
		var set = new ELVONEXComplexSpriteAnimator.AnimationSet();
		set.AnimationName = name;
		set.GroupName = group;
		set.Loop = loop;
		set.Frames = new[] { S(group + name + "0"), S(group + name + "1") };
		return set;
	}

	// A soldier prefab as the scene has it: VisualPerson/AnimPersonContainer/AnimPerson with the
	// sprite, Animator, sorter and swapper; complex ones also play ELVONEXComplexSpriteAnimator sets.
	static GameObject PersonPrefab(bool complex)
	{
		// The root is built under the inactive Prefabs holder, and NewSquad assigns it to the
		// squad as PersonPrefab.
		GameObject root = Go("Person", Prefabs);
		GameObject container = Go("AnimPersonContainer", Go("VisualPerson", root.transform).transform);
		GameObject anim = Go("AnimPerson", container.transform);
		Go("BloodSource", container.transform);
		// body0 is also the swapper's neutral sprite, while body1 and body2 are the per-player
		// sprites, which lets the animation test expect S("body2") on a PLAYER2 soldier.
		anim.AddComponent<SpriteRenderer>().sprite = S("body0");
		anim.AddComponent<Animator>();
		anim.AddComponent<ELVONEXSpriteSorter>();
		var swapper = anim.AddComponent<ELVONEXSpriteSwapper>();
		swapper.Player1Sprites.Add(S("body1"));
		swapper.Player2Sprites.Add(S("body2"));
		swapper.NeutralSprites.Add(S("body0"));
		// The container's Animator is both this OtherAnimator and, further down,
		// AnimPersonContainerAnimator, where the death test counts the Death trigger.
		anim.AddComponent<ELVONEXAnimateOtherObject>().OtherAnimator = container.AddComponent<Animator>();
		// Without complex the soldier has no ELVONEXComplexSpriteAnimator, and tests check the
		// Animator's parameters instead of a set name.
		if (complex) {
			var animator = anim.AddComponent<ELVONEXComplexSpriteAnimator>();
			foreach (string group in new[] { "Player1", "Player2" }) {
				// Each of the two groups gets four looping sets and three one-shot sets, fourteen
				// sets in all.
				foreach (string loop in new[] { "Idle", "Combat", "DistantAttack21", "LookAt10" }) animator.AnimationSets.Add(Set(loop, group, true));
				foreach (string once in new[] { "Die", "DieAnother", "FunnyIdle" }) animator.AnimationSets.Add(Set(once, group, false));
			}
		}
		var knockback = container.AddComponent<ELVONEXParabolicMove>();
		// Equal minimum and maximum fix the knock-back life at exactly 0.5, which the death test's
		// Run(10) of 0.05 frames covers.
		knockback.MinTimeOfLife = knockback.MaxTimeOfLife = 0.5f;
		knockback.StopBeforeEndTimeOfLife = 0.3f;
		var person = root.AddComponent<ELVONEXSquadPersonController>();
		person.ParabolicMove = knockback;
		person.Player1Animator = Host.CreateOverrideController("P1");
		person.Player2Animator = Host.CreateOverrideController("P2");
		person.AnimPersonContainerAnimator = container.GetComponent<Animator>();
		// One sprite is shared by all three player variants of each death sprite, so tests can
		// identify the kind of death without regard to the player.
		person.P1PersonDieSprite = person.P2PersonDieSprite = person.PNeutralPersonDieSprite = S("dead");
		person.P1AnotherPersonDieSprite = person.P2AnotherPersonDieSprite = person.PNeutralAnotherPersonDieSprite = S("deadOther");
		person.P1YetAnotherPersonDieSprite = person.P2YetAnotherPersonDieSprite = person.PNeutralYetAnotherPersonDieSprite = S("deadYetOther");
		person.P1DrowningPersonSprite = person.P2DrowningPersonSprite = person.PNeutralDrowningPersonSprite = S("drowning");
		return root;
	}

	static ELVONEXSquadFlag NewFlag(bool target)
	{
		// target chooses both the name and IsTargetFlag; NewSquad attaches a non-target banner and
		// SendTo a target one.
		GameObject go = new GameObject(target ? "TargetFlag" : "Flag");
		GameObject visual = Go("Visual", go.transform);
		visual.AddComponent<SpriteRenderer>();
		// This Count TextMesh under Visual is the text that Count() reads back.
		Go("Count", visual.transform).AddComponent<TextMesh>();
		var flag = go.AddComponent<ELVONEXSquadFlag>();
		flag.IsTargetFlag = target;
		flag.VisualPartsObject = visual;
		return flag;
	}

	/// <summary>
	/// count may be 0, as in the dragon and explosion tests, so the squad or its prefab can be
	/// changed before those tests call IniPersonsByCount themselves.
	/// </summary>
	static ELVONEXSquadController NewSquad(float x, ELVONEX_PLAYER player, int count, bool complex = true)
	{
		GameObject go = new GameObject("Squad");
		go.transform.position = new Vector3(x, 0, 0);
		var squad = go.AddComponent<ELVONEXSquadController>();
		squad.PersonPrefab = PersonPrefab(complex);
		squad.SquadFlag = NewFlag(false);
		squad.SetPlayer(player);
		squad.IniPersonsByCount(count);
		return squad;
	}

	static ELVONEXSquadFlag SendTo(ELVONEXSquadController squad, params float[] xs)
	{
		// Each call makes a fresh target banner and raises JustCreatetNewTargetFlag; every x
		// becomes (x, 0, 0) appended to both Path and MovementPath, so SendTo(p2, 2, 3) appends
		// (2,0,0) then (3,0,0).
		squad.MovementTargetSquadFlag = NewFlag(true);
		squad.JustCreatetNewTargetFlag = true;
		foreach (float x in xs) {
			squad.Path.Add(new Vector3(x, 0, 0));
			squad.MovementPath.Add(new Vector3(x, 0, 0));
		}
		return squad.MovementTargetSquadFlag;
	}

	/// <summary>
	/// GetComponentInChildren finds the Count TextMesh built by NewFlag.
	/// </summary>
	static string Count(ELVONEXSquadFlag flag) { return flag.GetComponentInChildren<TextMesh>().text; }
	static Animator Anim(ELVONEXSquadPersonController p) { return p.AnimPersonObject.GetComponent<Animator>(); }
	static ELVONEXComplexSpriteAnimator Complex(ELVONEXSquadPersonController p) { return p.AnimPersonObject.GetComponent<ELVONEXComplexSpriteAnimator>(); }
	/// <summary>
	/// Only meaningful for soldiers built with complex set, since only those carry an
	/// ELVONEXComplexSpriteAnimator.
	/// </summary>
	static string Playing(ELVONEXSquadPersonController p) { return Complex(p).GetCurrentAnimationSet().AnimationName; }

	static void Near(Vector3 expected, Vector3 actual, float eps = 0.02f)
	{
		// Compares by Euclidean distance, so with eps 0.02 an error of 0.015 in both x and y
		// (distance about 0.021) fails; the message prints only x and y.
		Assert.True((expected - actual).magnitude < eps, "expected " + expected.x + "," + expected.y + " got " + actual.x + "," + actual.y);
	}

	[Fact]
	public void BannerShowsTroopCountAndRedrawsWhenItChanges()
	{
		NewScene();
		var p1 = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 3);
		var p2 = NewSquad(2, ELVONEX_PLAYER.PLAYER2, 4, false);
		Run(3);
		Assert.Equal("3", Count(p1.SquadFlag));
		Assert.Equal("4", Count(p2.SquadFlag));

		// Killing one of three soldiers drops the text to 2 after one frame and removes the
		// soldier from People, while the squad stays in AllSquads.
		p1.People[0].SetIsDie(true);
		Run(1);
		Assert.Equal("2", Count(p1.SquadFlag));
		Assert.Equal(2, p1.People.Count);
		Assert.Contains(p1, ELVONEXWorldController.Get().AllSquads);
	}

	/// <summary>
	/// Two PLAYER1 squads of 7 and 6 both target tile 3; the WARRIORS row expects a single visible
	/// target banner reading 10, the ARCHERS row two banners, the first reading 7.
	/// </summary>
	[Theory]
	[InlineData(ELVONEX_SQUADTYPE.WARRIORS, 1, "10")] // merged 7 + 6, capped at PeopleCapPerSquad
	[InlineData(ELVONEX_SQUADTYPE.ARCHERS, 2, "7")]   // another type keeps its own banner
	public void TargetBannersOfOnePlayerAndTypeOnOneTileMergeUpToTheCap(ELVONEX_SQUADTYPE otherType, int visible, string shown)
	{
		NewScene();
		var a = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 7);
		var b = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 6);
		b.SquadType = otherType;
		var flags = new[] { SendTo(a, 3), SendTo(b, 3) };
		Run(2);
		// FindAll keeps array order, so when both banners are visible shownFlags[0] is a's banner.
		var shownFlags = System.Array.FindAll(flags, f => f.IsVisible);
		Assert.Equal(visible, shownFlags.Length);
		Assert.Equal(shown, Count(shownFlags[0]));
	}

	[Theory]
	[InlineData(false, "8.5")]
	[InlineData(true, "9")]
	public void BannerCountIsRoundedUpOnlyWithCeilingDisplayedSquadCount(bool ceiling, string shown)
	{
		// One of nine soldiers at HPFracture 0.5 leaves eight whole soldiers plus half of one,
		// 8.5, shown as is or rounded up to 9 when CeilingDisplayedSquadCount is on.
		NewScene();
		ELVONEXMainConfig.Get().DebugSettings.CeilingDisplayedSquadCount = ceiling;
		var squad = NewSquad(0, ELVONEX_PLAYER.PLAYER2, 9);
		Run(1);
		squad.People[0].HPFracture = 0.5f;
		Run(1);
		Assert.Equal(shown, Count(squad.SquadFlag));
	}

	[Fact]
	public void BannersGoToTheirPlaceAndTheTargetBannerFollowsThePath()
	{
		NewScene();
		var p1 = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 3);
		// At rest with no enemy on the tile, the banner settles 0.2 right of and 0.35 above the
		// tile centre at (0, 0).
		Run(40);
		Near(new Vector3(0.2f, 0.35f, 0), p1.SquadFlag.transform.position);
		// All walking: the banner rides above the troops.
		foreach (var person in p1.People.ToArray()) person.BeginMove(new Vector3(2, 0, 0), 0.5f, 1, 1);
		Run(12);
		// Walking soldiers sit in InactivePeople rather than People, so People is empty, and the
		// banner follows their average position lowered by 0.06, within 0.1.
		Assert.Empty(p1.People);
		Near(p1.AvargePeoplePosition + new Vector3(0, -0.06f, 0), p1.SquadFlag.transform.position, 0.1f);
		// Walking them back to (0,0,0) and waiting 30 frames lets them come to rest before the
		// enemy squad is added.
		foreach (var person in p1.InactivePeople.ToArray()) person.BeginMove(new Vector3(0, 0, 0), 0.5f, 1, 1);
		Run(30);

		// An enemy on the tile: PLAYER1's banner goes to the mirrored side, PLAYER2's to the default.
		var p2 = NewSquad(0, ELVONEX_PLAYER.PLAYER2, 3, false);
		Run(40);
		Near(new Vector3(-0.2f, 0.35f, 0), p1.SquadFlag.transform.position);
		Near(new Vector3(0.2f, 0.35f, 0), p2.SquadFlag.transform.position);

		// With Path (2,0) then (3,0), the target banner ends at the last point, (3,0,0), after 20
		// frames.
		ELVONEXSquadFlag target = SendTo(p2, 2, 3);
		Run(20);
		Near(new Vector3(3, 0, 0), target.transform.position);
		// Far from the squad banner: full opacity, capped at 0.75.
		Assert.Equal(0.75f, target.VisualPartsObject.GetComponent<SpriteRenderer>().color.a, 3);

		// Clearing Path is enough: within two frames the target banner is destroyed and
		// MovementTargetSquadFlag cleared; == null is used because it honours Unity's
		// destroyed-object comparison.
		p2.Path.Clear();
		Run(2);
		Assert.True(p2.MovementTargetSquadFlag == null);
		Assert.True(target == null);
	}

	[Fact]
	public void TargetBannerStopsBeforeARestingSquadOfAnotherTypeAndSwingsOnAnEnemyTile()
	{
		NewScene();
		var squad = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 2);
		var other = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 2);
		other.SquadType = ELVONEX_SQUADTYPE.WORKERS;
		squad.LineDrawer = new GameObject("Line").AddComponent<ELVONEXLineDrawer>();
		squad.LineDrawer.PointPrefab = Go("Dot", Prefabs);
		// The path reaches tile 2, where other rests with a different type; MovementPath is cut to
		// one point that becomes the banner's DestPosition, while the line still draws all three
		// points.
		ELVONEXSquadFlag target = SendTo(squad, 1, 2, 3);
		Run(5);
		Assert.Single(squad.MovementPath);
		Assert.Equal(4, squad.LineDrawer.transform.childCount); // the squad and the 3 path points
		Assert.Equal(squad.MovementPath[0], target.DestPosition);
		// Tile 1 belongs to PLAYER2 and is empty: the target banner swings.
		Assert.NotEqual(0f, target.VisualPartsObject.transform.localEulerAngles.z);
	}

	[Fact]
	public void BannerBesideABuildingOnItsTile()
	{
		ELVONEXTileController[] tiles = NewScene();
		GameObject house = new GameObject("House");
		house.transform.position = tiles[2].transform.position;
		// BannerPosition (0.3, 0.6) is taken from the building at tile 2, giving (2.3, 0.6) rather
		// than the default (2.2, 0.35).
		house.AddComponent<ELVONEXBuildingController>().BannerPosition = new Vector3(0.3f, 0.6f, 0);
		var squad = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 2);
		Run(40);
		Near(new Vector3(2.3f, 0.6f, 0), squad.SquadFlag.transform.position);
	}

	[Fact]
	public void DistantAttackBouncingSetsClearsAndReportsOnTheMaster()
	{
		NewScene();
		GameObject net = new GameObject("Net");
		net.AddComponent<PhotonView>();
		net.AddComponent<ELVONEXNetArmyController>();
		// With this client as master, the bouncing calls below produce network messages: one after
		// the first four calls, a second after FinishDuringDistantAttackBouncing.
		PhotonNetwork.SetMasterClient(true);
		var shooter = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 2);
		var hit = NewSquad(1, ELVONEX_PLAYER.PLAYER2, 2, false);
		var next = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 2);
		var source = shooter.gameObject.AddComponent<ELVONEXSquadDistantAttacks>();
		var bounce = hit.gameObject.AddComponent<ELVONEXSquadDistantAttacks>();
		Run(1);

		hit.StartForcedDistantAttackBouncing(source, next);
		hit.BeginDuringDistantAttackBouncing(bounce);
		hit.NewTargetSquadForDistantAttackBouncing(next);
		// The same target is given twice, yet Sent holds only one message after these four calls.
		hit.NewTargetSquadForDistantAttackBouncing(next);
		Assert.Equal(next, hit.CurrentDistantTargetSquad);
		Assert.Equal(shooter, bounce.GetPreviousOwner());
		Assert.Single(PhotonNetwork.Sent);

		// Soldiers are put into distant combat first, so the stop can be seen clearing the
		// DistantCombat bool.
		foreach (var person in hit.People) person.SetDistantCombat(true);
		hit.StopForcedDistantAttackBouncing();
		Assert.True(hit.DistantAttackingForcedTargetSquadJustFinished);
		Assert.Null(hit.SourceDistantAttack);
		Assert.False(Anim(hit.People[0]).GetBool("DistantCombat"));
		hit.FinishDuringDistantAttackBouncing();
		Assert.Equal(2, PhotonNetwork.Sent.Count);
		Run(1);
		// One frame after finishing, the bounce component is destroyed and the current distant
		// target is cleared.
		Assert.True(bounce == null);
		Assert.Null(hit.CurrentDistantTargetSquad);
	}

	[Fact]
	public void SoldiersAreCreatedInsideTheirTileWalkAroundWaterAndShift()
	{
		// Water on tile 1 lies between p1 at x = 0 and the walker's destination at x = 2.
		ELVONEXTileController[] tiles = NewScene(1);
		var p1 = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 4);
		var p2 = NewSquad(3, ELVONEX_PLAYER.PLAYER2, 4, false);
		Run(1);
		foreach (var squad in new[] { p1, p2 }) {
			Assert.Equal(4, squad.People.Count);
			foreach (var person in squad.People) {
				// Every soldier starts within 0.5 of its squad in x and of 0 in y, that is, inside
				// its unit tile.
				Assert.True(Mathf.Abs(person.transform.position.x - squad.transform.position.x) <= 0.5f);
				Assert.True(Mathf.Abs(person.transform.position.y) <= 0.5f);
			}
		}

		var walker = p1.People[0];
		Vector3 offset = walker.MoveOffset;
		// The walker crosses from x = 0 to x = 2; every frame checks it never enters the square of
		// half-width 0.5 around the water tile's centre (1, 0).
		walker.BeginMove(new Vector3(2, 0, 0), 1, 1, 1);
		for (int i = 0; i < 60; i++) {
			// Shifted on the way, it keeps its destination, shifted too.
			if (i == 10) walker.TranslatePosition(new Vector3(0.1f, 0, 0));
			Run(1);
			Vector3 pos = walker.transform.position;
			Assert.False(Mathf.Abs(pos.x - 1) < 0.5f && Mathf.Abs(pos.y) < 0.5f, "on water at " + pos.x + "," + pos.y);
			// Five frames in, it is walking and so listed in InactivePeople.
			if (i == 5) Assert.Contains(walker, p1.InactivePeople);
		}
		// Destination (2,0,0) plus the 0.1 shift plus its own MoveOffset gives 2.1 + offset, to
		// within 0.001.
		Near(new Vector3(2.1f, 0, 0) + offset, walker.transform.position, 0.001f);
		Assert.Contains(walker, p1.People);

		// A shift at rest moves it as well: 2.1 + 0.1 = 2.2, plus offset, after one frame.
		walker.TranslatePosition(new Vector3(0.1f, 0, 0));
		Run(1);
		Near(new Vector3(2.2f, 0, 0) + offset, walker.transform.position, 0.001f);
		// Teleporting keeps both the offset and the accumulated 0.2 shift: tile 3 at x = 3 gives
		// 3.2 + offset, with no frame run.
		walker.TeleportToTile(tiles[3]);
		Near(new Vector3(3.2f, 0, 0) + offset, walker.transform.position, 0.001f);
	}

	// A soldier knows its squad as it wakes: a dragon's soldiers and a lone soldier stand at the centre.
	[Fact]
	public void DragonAndLoneSoldiersWakeAtTheTileCentre()
	{
		NewScene();
		// Created with no soldiers so ThisIsDragon is set before IniPersonsByCount(2) creates
		// them.
		var dragon = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 0);
		dragon.ThisIsDragon = true;
		dragon.IniPersonsByCount(2);
		// A squad of one soldier is the lone-soldier case.
		var lone = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 1);
		Run(1);
		foreach (var person in new[] { dragon.People[0], dragon.People[1], lone.People[0] })
			Near(person.MySquad.transform.position, person.transform.position, 0.001f);
	}

	[Fact]
	public void SoldiersOnAResourceStandInsideItsExtractingArea()
	{
		ELVONEXTileController[] tiles = NewScene();
		GameObject mine = new GameObject("Mine");
		mine.transform.position = tiles[2].transform.position;
		var resource = mine.AddComponent<ELVONEXResourceController>();
		// ExtractingArea spans x 0.1 to 0.3 and y -0.4 to -0.2 (position plus size), the range
		// every MoveOffset must fall in; one frame runs before the squad is created.
		resource.Quantity = 5;
		resource.ExtractingArea = new Rect(0.1f, -0.4f, 0.2f, 0.2f);
		Run(1);
		var squad = NewSquad(2, ELVONEX_PLAYER.PLAYER1, 5);
		foreach (var person in squad.People) {
			Assert.InRange(person.MoveOffset.x, 0.1f, 0.3f);
			Assert.InRange(person.MoveOffset.y, -0.4f, -0.2f);
		}
	}

	[Fact]
	public void SoldiersAnimateThroughTheAnimatorOrTheComplexAnimator()
	{
		NewScene();
		var p1 = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 2);
		var p2 = NewSquad(2, ELVONEX_PLAYER.PLAYER2, 2, false);
		Run(2);
		// Complex soldiers report a set name, while the plain PLAYER2 soldier shows body2 and runs
		// the P2 override controller.
		Assert.Equal("Idle", Playing(p1.People[0]));
		Assert.Equal(S("body2"), p2.People[0].AnimPersonRender.sprite);
		Assert.Equal("P2", Anim(p2.People[0]).runtimeAnimatorController.name);

		foreach (var person in p1.People) person.SetCombat(true);
		foreach (var person in p2.People) person.SetCombat(true);
		Run(6);
		Assert.Equal("Combat", Playing(p1.People[1]));
		Assert.True(Anim(p2.People[1]).GetBool("Combat"));
		Assert.True(p1.IsDuringCombat);

		p2.People[0].SetCombat(false);
		p2.People[0].SetDistantCombat(true);
		// These setters are checked with no frame run, so their values must reach the Animator at
		// once.
		p2.People[0].TriggerWakeUp();
		p2.People[0].SetLookAtDir(true, 0, 1);
		Assert.True(Anim(p2.People[0]).GetBool("DistantCombat"));
		Assert.Equal(1, Anim(p2.People[0]).GetTriggerCount("WakeUp"));
		Assert.Equal(1, Anim(p2.People[0]).GetInteger("MoveYDir"));

		p1.People[0].SetCombat(false);
		p1.People[0].SetDistantCombat(true);
		Assert.Equal("DistantAttack21", Playing(p1.People[0]));
		// Switching to PLAYER2 during DistantAttack21 makes the next frame show the first frame of
		// the Player2 group's set.
		p1.SetPlayer(ELVONEX_PLAYER.PLAYER2);
		Run(1);
		Assert.Equal(S("Player2DistantAttack210"), p1.People[0].AnimPersonRender.sprite);
	}

	[Fact]
	public void HiddenSoldierFadesOutThenComesBackAndAHighlightTintsIt()
	{
		NewScene();
		var squad = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 1);
		Run(10);
		var person = squad.People[0];
		// Two frames (0.1) after hiding, the soldier is still active while it fades; by six frames
		// (0.3) it is deactivated, and SetVisible(true) reactivates it at once.
		person.SetVisible(false);
		Run(2);
		Assert.True(person.gameObject.activeInHierarchy);
		Run(4);
		Assert.False(person.gameObject.activeInHierarchy);
		person.SetVisible(true);
		Assert.True(person.gameObject.activeInHierarchy);

		// NotifyHighlight(1) tints the renderer with ColorMixSelectedSquad after one frame.
		person.NotifyHighlight(1);
		Run(1);
		Assert.Equal(ELVONEXMainConfig.Get().InputSettings.ColorMixSelectedSquad, person.AnimPersonRender.color);
	}

	[Fact]
	public void DeadSoldiersFallOrAreKnockedBackThenFadeAndGo()
	{
		NewScene();
		// Counted from the deaths, the checks come at 0.5 after Run(10), at 2.75 after Run(45)
		// with alpha partway, and at 4.25 after Run(30) with both destroyed.
		ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie = 1;
		var p1 = NewSquad(1, ELVONEX_PLAYER.PLAYER1, 2);
		var p2 = NewSquad(2, ELVONEX_PLAYER.PLAYER2, 2);
		Run(10);
		var plain = p1.People[0];
		var thrown = p2.People[0];
		Transform container = thrown.AnimPersonObject.transform.parent;
		float startX = container.position.x;
		plain.SetIsDie(true);
		// The second argument selects the knock-back death, which plays DieAnother rather than
		// Die.
		thrown.SetIsDie(true, true);
		Assert.Equal("Die", Playing(plain));
		Assert.Equal("DieAnother", Playing(thrown));
		Assert.Equal(1, plain.AnimPersonContainerAnimator.GetTriggerCount("Death"));

		Run(10);
		Assert.Single(p1.People);
		// The container, not the soldier root, is thrown: 0.19 to 0.61 away after 0.5, by which
		// time ParabolicMove is gone.
		Assert.InRange(Mathf.Abs(container.position.x - startX), 0.19f, 0.61f);
		Assert.True(thrown.ParabolicMove == null);
		Assert.Equal(S("dead"), plain.AnimPersonRender.sprite);
		Assert.Contains(thrown.AnimPersonRender.sprite.name, new[] { "deadOther", "deadYetOther" });
		// Both corpses count toward CurrentPersonCorpsesOnSceneCount until they are destroyed.
		Assert.Equal(2, ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount);

		Run(45);
		Assert.InRange(plain.AnimPersonRender.color.a, 0.01f, 0.99f);
		Run(30);
		Assert.True(plain == null && thrown == null);
		Assert.Equal(0, ELVONEXWorldController.Get().CurrentPersonCorpsesOnSceneCount);
	}

	[Fact]
	public void CorpsesOverTheCapAreNotKeptLonger()
	{
		NewScene();
		// With a cap of one corpse and a life of 2, one of the two is gone after 60 frames (3.0)
		// and the other after 100 (5.0).
		ELVONEXMainConfig.Get().GraphicsSettings.MaxPersonCorpsesOnScene = 1;
		ELVONEXMainConfig.Get().GraphicsSettings.TimeToDestroyPersonAfterDie = 2;
		var squad = NewSquad(0, ELVONEX_PLAYER.PLAYER1, 2);
		Run(2);
		var dead = new List<ELVONEXSquadPersonController>(squad.People);
		foreach (var person in dead) person.SetIsDie(true);
		Run(60);
		// p != null uses Unity's overloaded comparison, so destroyed soldiers are filtered out.
		Assert.Single(dead.FindAll(p => p != null));
		Run(40);
		Assert.Empty(dead.FindAll(p => p != null));
	}

	[Fact]
	public void ExplodingSoldierThrowsChunksWithBloodAndGoesWhenTheyAreGone()
	{
		NewScene();
		var graphics = ELVONEXMainConfig.Get().GraphicsSettings;
		// Probability 1 forces the explode path for this death.
		graphics.ExplodeDieAnimationProbability = 1;
		graphics.TimeToDestroyPersonAfterDie = 0.5f;
		GameObject blood = Go("Blood", Prefabs);
		blood.AddComponent<ELVONEXParabolicMove>();
		graphics.BloodSplashPrefab = blood;
		var squad = NewSquad(0, ELVONEX_PLAYER.PLAYER2, 0, false);
		// Chunks is added to PersonPrefab before IniPersonsByCount(1), so the created soldier
		// carries its own inactive Chunks/Spine1.
		GameObject chunks = Go("Chunks", squad.PersonPrefab.transform);
		chunks.SetActive(false);
		GameObject spine = Go("Spine1", chunks.transform);
		spine.AddComponent<SpriteRenderer>();
		spine.AddComponent<ELVONEXSpriteSwapper>();
		var chunkMove = spine.AddComponent<ELVONEXParabolicMove>();
		chunkMove.MinTimeOfLife = chunkMove.MaxTimeOfLife = 0.5f;
		squad.PersonPrefab.GetComponent<ELVONEXSquadPersonController>().ExplodeCorpseChunksObject = chunks;
		squad.IniPersonsByCount(1);
		var person = squad.People[0];
		Run(2);
		person.SetIsDie(true, true);
		// The blood splash appears at once under Unity's (Clone) name, and the soldier's Animator
		// is disabled.
		Assert.NotNull(GameObject.Find("Blood(Clone)"));
		Assert.False(Anim(person).enabled);

		// After 22 frames (1.1) the chunk is flying and the body sprite hidden; after 30 more (2.6
		// in all) both chunk and soldier are destroyed.
		Run(22);
		Transform flying = person.transform.Find("Chunks/Spine1");
		Assert.True(flying.gameObject.activeInHierarchy);
		Assert.False(person.AnimPersonRender.enabled);
		Run(30);
		Assert.True(flying == null && person == null);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SoldierDyingOverWaterDrowns(bool knockedBack)
	{
		ELVONEXTileController[] tiles = NewScene(1);
		var squad = NewSquad(1, ELVONEX_PLAYER.PLAYER1, 1);
		Run(2);
		var person = squad.People[0];
		// A boss's knock-back is short and keeps the soldier over the water.
		person.SetIsDie(true, knockedBack, knockedBack);
		// Plain and knocked-back deaths over water alike end with the drowning sprite, a positive
		// DrowningDelta and alpha below 0.75.
		for (int i = 0; i < 20; i++) {
			// Waves move the water sprite.
			tiles[1].TileSpriteObject.transform.localPosition = new Vector3(0, 0.01f * (i % 2), 0);
			// i % 2 alternates the water sprite's local y between 0 and 0.01 each frame.
			Run(1);
		}
		Assert.Equal(S("drowning"), person.AnimPersonRender.sprite);
		Assert.True(person.DrowningDelta > 0);
		Assert.True(person.AnimPersonRender.color.a < 0.75f);
	}
}
