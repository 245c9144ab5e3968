/*
 * Exercises a tile world through a small host. Each test calls Host.Reset, builds a camera, world
 * controller and managers with NewWorld, and adds tiles and sorted sprites. It then steps
 * Host.Frame and checks positions, sorting orders and registrations. Several builders configure
 * components while their objects are inactive, so setup fields are assigned before those
 * components wake. NewWorld creates objects in a fixed order: camera, world, sorter manager, tiles
 * manager.
 */
using UnityEngine;
using Xunit;

public class WorldTests
{
	// The camera (with the water render when asked) and the world wake before the sorter manager,
	// which reads the world's water render in its Awake.
	static ELVONEXWorldController NewWorld(bool water = false)
	{
		GameObject cam = new GameObject("Camera");
		cam.AddComponent<Camera>().orthographicSize = 1;
		// With orthographic size 1 and the camera at y 0.5, the view spans y -0.5..1.5, which is
		// the y range the margin test's own comment starts from.
		cam.transform.position = new Vector3(1, 0.5f, -10);
		// Camera.main looks a camera up by the MainCamera tag, so this tag makes it the camera
		// that Camera.main returns in the water test.
		Host.SetTag(cam, "MainCamera");
		if (water) cam.AddComponent<ELVONEXWaterRender>();
		ELVONEXWorldController world = new GameObject("World").AddComponent<ELVONEXWorldController>();
		new GameObject("CYESORTERMANAGER").AddComponent<ELVONEXSorterManager>();
		new GameObject("CYETILESMANAGER").AddComponent<ELVONEXTilesManager>();
		return world;
	}

	static SpriteRenderer NewSprite(string name, Transform parent, float x, float y)
	{
		GameObject go = new GameObject(name);
		// The parent is set before localPosition, so x and y are relative to the parent; with a
		// null parent they are world coordinates.
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go.AddComponent<SpriteRenderer>();
	}

	static ELVONEXSpriteSorter NewSorted(string name, float x, float y)
	{
		return NewSprite(name, null, x, y).gameObject.AddComponent<ELVONEXSpriteSorter>();
	}

	// A tile with its sprite as a child, raised or lowered by spriteY.
	static ELVONEXTileController NewTile(string name, float x, float y, float spriteY = 0)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0);
		// Later tests reach this child through TileSpriteObject, and spriteY shifts it vertically
		// away from the tile's own grid position.
		NewSprite("Sprite", go.transform, 0, spriteY);
		return go.AddComponent<ELVONEXTileController>();
	}

	// A prefab: an active object kept under an inactive holder, so only its clones run.
	static GameObject NewPrefab(string name)
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject prefab = new GameObject(name);
		prefab.transform.parent = holder.transform;
		return prefab;
	}

	static GameObject NewMarginPrefab()
	{
		GameObject prefab = NewPrefab("Margin");
		prefab.AddComponent<SpriteRenderer>();
		prefab.AddComponent<ELVONEXSpriteSorter>();
		NewSprite("Side", prefab.transform, 0, 0);
		// Side and SpriteToMirror are found by these names in the margin tests; the mirror sits
		// 0.3 above the margin so its flipped position is easy to check.
		NewSprite("SpriteToMirror", prefab.transform, 0, 0.3f);
		prefab.AddComponent<ELVONEXMarginTile>();
		return prefab;
	}

	[Fact]
	public void MarginGeneratorFillsTheGridAroundTheTileBounds()
	{
		Host.Reset();
		ELVONEXWorldController world = NewWorld();
		for (int x = 0; x <= 2; x++)
			for (int y = 0; y <= 1; y++)
				NewTile("Grass", x, y);
		ELVONEXMarginGenerator generator = new GameObject("Margins").AddComponent<ELVONEXMarginGenerator>();
		// The prefab stays under its inactive holder, so only the generator's clones take part in
		// the frame.
		generator.MarginPrefabObject = NewMarginPrefab();

		Host.Frame(0.1f);
		Transform container = world.transform.Find("MarginsContainer");
		// View x -0.78..2.78 widened by 6 and y -0.5..1.5 by 0.25, snapped: x -7..9, y -1..2, less the 6 tiles.
		Assert.Equal(62, container.childCount);
		foreach (Transform margin in container)
			Assert.False(margin.position.x > -0.5f && margin.position.x < 2.5f && margin.position.y > -0.5f && margin.position.y < 1.5f);
		// The top margin row lies at y 2, one row above the highest tiles, across the 3 tile
		// columns.
		Assert.Equal(3, world.TopMarginTiles.Count);
		Assert.All(world.TopMarginTiles, t => Assert.Equal(2f, t.transform.position.y));
		// Clone sorters are live after the first frame and all switched off after the second, so
		// margin orders stay fixed from then on.
		Assert.True(generator.AllMarginTiles[0].AllSorters[0].enabled);
		Host.Frame(0.1f);
		Assert.All(generator.AllMarginTiles, t => Assert.False(t.AllSorters[0].enabled));
	}

	[Fact]
	public void MarginRecomposePlacesEdgeSpritesThenFreezesThem()
	{
		Host.Reset();
		NewWorld();
		NewTile("Grass", 0, 0);
		NewTile("Grass", 2, 1);
		ELVONEXMarginRecompose recompose = new GameObject("Edges").AddComponent<ELVONEXMarginRecompose>();
		// All four edge sprites start at the origin; the frame has to move them.
		recompose.TopMargin = NewSorted("Top", 0, 0).Rend;
		recompose.BottomMargin = NewSorted("Bottom", 0, 0).Rend;
		recompose.LeftMargin = NewSorted("Left", 0, 0).Rend;
		recompose.RightMargin = NewSorted("Right", 0, 0).Rend;

		Host.Frame(0.1f);
		// Tiles at (0,0) and (2,1) span x -0.5..2.5 and y -0.5..1.5; top and bottom sit at centre
		// x 1 on those y edges, left and right on the x edges at y 1.5.
		Assert.Equal(new Vector3(1, 1.5f, 0), recompose.TopMargin.transform.position);
		Assert.Equal(new Vector3(1, -0.5f, 0), recompose.BottomMargin.transform.position);
		Assert.Equal(new Vector3(-0.5f, 1.5f, 0), recompose.LeftMargin.transform.position);
		Assert.Equal(new Vector3(2.5f, 1.5f, 0), recompose.RightMargin.transform.position);
		Host.Frame(0.1f);
		// The order is read only after a second frame, which also disables the component and the
		// sprite's sorter.
		int order = recompose.TopMargin.sortingOrder;
		Assert.Equal(-1501, order);
		Assert.False(recompose.enabled);
		Assert.False(recompose.TopMargin.GetComponent<ELVONEXSpriteSorter>().enabled);
		// Moving the sprite after the freeze must leave its order unchanged, showing nothing
		// re-sorts it.
		recompose.TopMargin.transform.position = new Vector3(1, 7, 0);
		Host.Frame(0.1f);
		Assert.Equal(order, recompose.TopMargin.sortingOrder);
	}

	[Fact]
	public void MarginTileSideFollowsTheTileBelowAndMirrorsOverWater()
	{
		Host.Reset();
		NewWorld();
		ELVONEXTileController water = NewTile("Water", 0, 0);
		water.IsWater = true;
		water.TileSpriteObject.AddComponent<ELVONEXSpriteSorter>();
		// This grass sprite sits 0.5 below its tile, so the margin at (2,1) has a low tile below
		// it.
		NewTile("Grass", 2, 0, -0.5f);
		GameObject prefab = NewMarginPrefab();
		// The three clones sit one row above water, above the lowered grass, and at x 5 over no
		// tile.
		GameObject overWater = Object.Instantiate(prefab, new Vector3(0, 1, 0), Quaternion.identity) as GameObject;
		GameObject overLow = Object.Instantiate(prefab, new Vector3(2, 1, 0), Quaternion.identity) as GameObject;
		GameObject overNothing = Object.Instantiate(prefab, new Vector3(5, 1, 0), Quaternion.identity) as GameObject;

		Host.Frame(0.1f);
		// Over water the side piece is hidden, over the low grass it stays shown, and with no tile
		// below it is removed, so Find returns null.
		Assert.False(overWater.transform.Find("Side").gameObject.activeInHierarchy);
		Assert.True(overLow.transform.Find("Side").gameObject.activeInHierarchy);
		Assert.Null(overNothing.transform.Find("Side"));
		Transform mirror = overWater.transform.Find("SpriteToMirror");
		// The mirror starts at world y 1.3, 0.3 above its margin at y 1, and ends at -0.3 with its
		// y scale flipped.
		Assert.Equal(-0.3f, mirror.position.y, 4);
		Assert.Equal(-1f, mirror.localScale.y);
		Assert.Equal(-1, overWater.transform.Find("Side").GetComponent<SpriteRenderer>().sortingOrder);
		Assert.Equal(-151, mirror.GetComponent<SpriteRenderer>().sortingOrder);
		Assert.True(mirror.GetComponent<SpriteRenderer>().enabled);
		// Only the margin over water shows its mirror sprite.
		Assert.False(overLow.transform.Find("SpriteToMirror").GetComponent<SpriteRenderer>().enabled);
	}

	static ELVONEXTileCombine NewCombinedTile(float x, float y, string type = "Grass")
	{
		GameObject root = new GameObject(type);
		root.transform.position = new Vector3(x, y, 0);
		SpriteRenderer sprite = NewSprite("Sprite", root.transform, 0, 0);
		// Unity defers Awake of a component added to an inactive object until activation, so
		// MainGameObject, TileTypeName and the four corner renderers are all set before the
		// combine component runs.
		sprite.gameObject.SetActive(false);
		ELVONEXTileCombine combine = sprite.gameObject.AddComponent<ELVONEXTileCombine>();
		combine.MainGameObject = root;
		combine.TileTypeName = type;
		combine.SpriteRendererTL = NewSprite("TL", sprite.transform, 0, 0);
		combine.SpriteRendererTR = NewSprite("TR", sprite.transform, 0, 0);
		combine.SpriteRendererBL = NewSprite("BL", sprite.transform, 0, 0);
		combine.SpriteRendererBR = NewSprite("BR", sprite.transform, 0, 0);
		sprite.gameObject.SetActive(true);
		root.AddComponent<ELVONEXTileController>();
		return combine;
	}

	[Fact]
	public void TileCombineChoosesSpritesByNeighboursOnceTilesAreRegistered()
	{
		Host.Reset();
		NewWorld();
		// Sprites are picked from these containers by type name and sprite name; the names listed
		// are exactly the ones the assertions expect.
		ELVONEXSpriteCombineContainer grass = new ELVONEXSpriteCombineContainer();
		grass.TypeName = "Grass";
		foreach (string name in new[] { "Single", "FTLB", "TL_FIX", "TTR", "BLL", "BR" })
			grass.SpritesContainer.Add(Host.CreateSprite(name));
		ELVONEXMainConfig.Get().GraphicsSettings.SpritesCombineContainers.Add(grass);
		ELVONEXSpriteCombineContainer walls = new ELVONEXSpriteCombineContainer();
		walls.TypeName = "Wall";
		foreach (string name in new[] { "TL_FIX", "TR_FIX" })
			walls.SpritesContainer.Add(Host.CreateSprite(name));
		ELVONEXMainConfig.Get().GraphicsSettings.SpritesCombineContainers.Add(walls);
		// The assertions expect corner, with neighbours to its left and above, to hide its main
		// sprite and fill four quarter renderers, and left to use one whole sprite.
		ELVONEXTileCombine corner = NewCombinedTile(0, 0);
		ELVONEXTileCombine left = NewCombinedTile(-1, 0);
		NewCombinedTile(0, 1);
		// No neighbour at all: one whole sprite.
		ELVONEXTileCombine single = NewCombinedTile(10, 10);
		// A wall over a wall, open at both sides with empty bottom diagonals: fix pieces at the bottom.
		ELVONEXTileCombine wall = NewCombinedTile(20, 0, "Wall");
		// The lower wall gives the upper one a neighbour only underneath.
		NewCombinedTile(20, -1, "Wall");

		Host.Frame(0.1f);
		Assert.Equal("Single", single.GetComponent<SpriteRenderer>().sprite.name);
		Assert.False(single.SpriteRendererTL.enabled);
		Assert.Equal("FTLB", left.GetComponent<SpriteRenderer>().sprite.name);
		Assert.False(corner.GetComponent<SpriteRenderer>().enabled);
		Assert.Equal("TL_FIX", corner.SpriteRendererTL.sprite.name);
		Assert.Equal("TTR", corner.SpriteRendererTR.sprite.name);
		Assert.Equal("BLL", corner.SpriteRendererBL.sprite.name);
		Assert.Equal("BR", corner.SpriteRendererBR.sprite.name);
		Assert.Equal("TL_FIX", wall.SpriteRendererBL.sprite.name);
		Assert.Equal("TR_FIX", wall.SpriteRendererBR.sprite.name);
	}

	static ELVONEXStuffOnTileRandomizer NewRandomizer(float coverage)
	{
		GameObject go = new GameObject("Stuff");
		go.SetActive(false);
		ELVONEXStuffOnTileRandomizer randomizer = go.AddComponent<ELVONEXStuffOnTileRandomizer>();
		// Min and max are equal, so the decorated share is fixed at the given coverage.
		randomizer.MinValueOfMapCoverage = randomizer.MaxValueOfMapCoverage = coverage;
		// Tile types are matched against this comma separated list; the Rock tile in the first
		// test gets no bush.
		randomizer.DestTileTypes = "Grass, Meadow";
		// Bushes are placed as clones of this held prefab, which Unity names Bush(Clone).
		randomizer.StuffPrefab = NewPrefab("Bush");
		go.SetActive(true);
		return randomizer;
	}

	[Fact]
	public void StuffOnTileRandomizerDecoratesAShareOfMatchingTiles()
	{
		Host.Reset();
		NewWorld();
		ELVONEXTileController[] tiles = { NewTile("Grass", 0, 0), NewTile("Meadow", 4, 0), NewTile("Grass", 8, 0), NewTile("Grass", 12, 0), NewTile("Rock", 16, 0) };
		NewRandomizer(0.5f);

		Host.Frame(0.1f);
		int placed = 0;
		foreach (ELVONEXTileController tile in tiles)
			if (tile.TileSpriteObject.transform.Find("Bush(Clone)")) placed++;
		// Four of the five tiles are Grass or Meadow, and half of four is 2.
		Assert.Equal(2, placed);
		Assert.Null(tiles[4].TileSpriteObject.transform.Find("Bush(Clone)"));
	}

	[Fact]
	public void StuffAtFullCoverageLoosensSpacingUntilEveryTileHasOne()
	{
		Host.Reset();
		NewWorld();
		ELVONEXTileController[] tiles = new ELVONEXTileController[40];
		for (int i = 0; i < tiles.Length; i++) tiles[i] = NewTile("Grass", i, 0);
		// Coverage 1 over 40 grass tiles; each tile must end with exactly one child.
		NewRandomizer(1);

		Host.Frame(0.1f);
		Assert.All(tiles, t => Assert.Equal(1, t.TileSpriteObject.transform.childCount));
	}

	[Fact]
	public void SpriteSorterSortsFromTileRegistersAndHandsMirrorsToWater()
	{
		Host.Reset();
		NewWorld(true);
		// The tile sits at (2,3) with its sprite 0.25 lower.
		NewTile("Grass", 2, 3, -0.25f);
		ELVONEXSpriteSorter sorter = NewSorted("Hut", 2, 3.25f);
		sorter.ReflectInWater = true;

		Host.Frame(0.1f);
		Assert.Equal(-3502, sorter.Rend.sortingOrder);
		// Besides the sorter manager, ReflectInWater puts the sorter into the water render's
		// mirror list.
		Assert.Contains(sorter, ELVONEXSorterManager.Get().AllSpriteSorters);
		Assert.Same(sorter, ELVONEXWaterRender.Get().AllSpritesToMirror[0].Sorter);
		sorter.transform.position = new Vector3(2.5f, 3.5f, 0);
		Host.Frame(0.1f);
		// Moving up by 0.25 shifts the order by -250, from -3502 to -3752.
		Assert.Equal(-3752, sorter.Rend.sortingOrder);
		// Destroying the sorter component removes it from both lists by the next frame.
		Object.Destroy(sorter);
		Host.Frame(0.1f);
		Assert.Empty(ELVONEXSorterManager.Get().AllSpriteSorters);
		Assert.Empty(ELVONEXWaterRender.Get().AllSpritesToMirror);
	}

	// Sprite at y 0.125 over a tile whose sprite is 0.25 lower: plain 0.375, on the ground line
	// 0.75, behind a building base edge at 0.25 it sorts 0.125; off the map (x 3) it goes to front.
	[Theory]
	[InlineData("plain", 0, -375)]
	[InlineData("ground", 0, -750)]
	[InlineData("edge", 0, -125)]
	[InlineData("offmap", 3, 19872)]
	public void SpriteSorterRules(string rule, float x, int expected)
	{
		Host.Reset();
		NewWorld();
		NewTile("Grass", 0, 0, -0.25f);
		GameObject building = new GameObject("Hall");
		ELVONEXSpriteSorter wall = NewSorted("base", 0, 0);
		wall.transform.parent = building.transform;
		// Both points lie at local y 0.25, forming an edge from x -1 to 1 just above the sprite at
		// y 0.125.
		wall.PointsOfResortingEdges.Add(new Vector3(-1, 0.25f, 0));
		wall.PointsOfResortingEdges.Add(new Vector3(1, 0.25f, 0));
		building.AddComponent<ELVONEXBuildingController>();
		ELVONEXSpriteSorter sorter = NewSorted("Body", x, 0.125f);
		// Each case turns on at most one rule, so the plain case has all three off.
		sorter.SnapToGround = rule == "ground";
		sorter.CanCheckResortings = rule == "edge";
		sorter.BringToFrontWhenOutOfBounds = rule == "offmap";

		Host.Frame(0.1f);
		Assert.Equal(expected, sorter.Rend.sortingOrder);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SpriteSorterLandsOnGroundButNotOnWaterWhenTold(bool water)
	{
		Host.Reset();
		NewWorld();
		NewTile("Ground", 0, 0).IsWater = water;
		// The corpse starts 0.4 above the tile centre.
		ELVONEXSpriteSorter sorter = NewSorted("Corpse", 0, 0.4f);
		Host.Frame(0.1f);
		// Ground hits are checked only from the second frame, with the start position at the
		// origin and snapping restricted by SetCanSnapToAllGroundTypes(false).
		sorter.CanCalculateHitTheGround = true;
		sorter.PositionOnStart = Vector3.zero;
		sorter.SetCanSnapToAllGroundTypes(false);
		Host.Frame(0.1f);
		// At y 0.4 the sprite has not reached the ground, so it does not snap yet.
		Assert.False(sorter.SnapToGround);
		sorter.transform.position = Vector3.zero;
		Host.Frame(0.1f);
		// Once at the origin it snaps onto plain ground but not onto water.
		Assert.Equal(!water, sorter.SnapToGround);
	}

	[Fact]
	public void ParticleSorterSortsFromItsTile()
	{
		Host.Reset();
		NewWorld();
		// Here the tile sprite is 0.25 above the tile at (1,2).
		ELVONEXTileController tile = NewTile("Grass", 1, 2, 0.25f);
		GameObject smoke = new GameObject("Smoke");
		smoke.transform.position = new Vector3(1, 2, 0);
		ParticleSystemRenderer rend = smoke.AddComponent<ParticleSystemRenderer>();
		smoke.AddComponent<ELVONEXParticleSorter>();
		// Under a root named Visual, the tile is the one under that root.
		GameObject visual = new GameObject("Visual");
		visual.transform.position = new Vector3(1, 2, 0);
		GameObject spark = new GameObject("Spark");
		// Setting a parent keeps the world position, so spark and banner stay at the origin where
		// no tile exists; finding the tile at (1,2) shows the lookup goes through the Visual root.
		spark.transform.parent = visual.transform;
		ELVONEXParticleSorter sparkSorter = spark.AddComponent<ELVONEXParticleSorter>();
		ELVONEXSpriteSorter banner = NewSorted("Banner", 0, 0);
		banner.transform.parent = visual.transform;

		Host.Frame(0.1f);
		Assert.Equal(-1751, rend.sortingOrder);
		Assert.Same(tile, sparkSorter.TileUnder);
		Assert.Same(tile, banner.TileUnder);
	}

	[Fact]
	public void TilesRegisterAndTheWorldAnswersFromThem()
	{
		Host.Reset();
		ELVONEXWorldController world = NewWorld();
		// Three tiles in an L give a 2 by 2 grid with (1,1) empty.
		ELVONEXTileController home = NewTile("Grass", 0, 0);
		ELVONEXTileController east = NewTile("Grass", 1, 0);
		ELVONEXTileController north = NewTile("Grass", 0, 1);
		GameObject hall = new GameObject("Hall");
		hall.transform.position = new Vector3(1, 0, 0);
		ELVONEXBuildingController building = hall.AddComponent<ELVONEXBuildingController>();
		GameObject ore = new GameObject("Ore");
		ore.transform.position = new Vector3(0, 1, 0);
		ELVONEXResourceController resource = ore.AddComponent<ELVONEXResourceController>();

		Host.Frame(0.1f);
		Assert.Equal(3, world.AllTiles.Count);
		Assert.Contains(home.gameObject, world.AllObjectsWithTileTag);
		Assert.Contains(home, ELVONEXTilesManager.Get().AllTileControllers);
		// Max is the far tile centre plus half a unit: 1.5 in x and y, 0.5 in z.
		Assert.Equal(new Vector3(1.5f, 1.5f, 0.5f), world.GlobalBounds.max);
		Assert.Equal(2, world.SizeX);
		Assert.Equal(new Vector2(1, 0), east.TileIndex);
		// (0.4,-0.3) lies within half a tile of (0,0), so it resolves to home; (5,5) has no tile.
		Assert.Same(home, world.GetTileControllerAt(new Vector3(0.4f, -0.3f, 0)));
		Assert.Null(world.GetTileControllerAt(new Vector3(5, 5, 0)));
		// Grid snapping rounds x and y, 0.6 to 1 and 1.4 to 1, and keeps z as given.
		Assert.Equal(new Vector3(1, 1, 2), world.SnapToTileGrid(new Vector3(0.6f, 1.4f, 2)));
		// (1,0) is the registered tile nearest (3,0.2).
		Assert.Equal(new Vector3(1, 0, 0), world.SnapToEveryTile(new Vector3(3, 0.2f, 0)));
		// (2,1.8) comes back as (1.9,1.9), both components set to their mean.
		Vector3 dir = world.SnapToPossibleDir(Vector3.zero, new Vector3(2, 1.8f, 0));
		Assert.Equal(1.9f, dir.x, 4);
		Assert.Equal(1.9f, dir.y, 4);
		// The hall at (1,0) is found from 0.2 away and links to the east tile.
		Assert.Same(building, world.GetBuildingAt(new Vector3(1.2f, 0, 0)));
		Assert.Same(east, building.Tile);
		Assert.Same(resource, world.GetResourceAt(new Vector3(0, 1, 0)));
		Assert.Null(world.GetResourceAt(new Vector3(1, 0, 0)));

		// Lowering the sprite by 0.3 must raise WasSpritePositionChanged for one frame only.
		home.TileSpriteObject.transform.localPosition = new Vector3(0, -0.3f, 0);
		Host.Frame(0.1f);
		Assert.Equal(new Vector3(0, -0.3f, 0), home.SpritePosition);
		Assert.True(home.WasSpritePositionChanged);
		Host.Frame(0.1f);
		Assert.False(home.WasSpritePositionChanged);
		// Destroying a tile drops it from the world and the tiles manager by the next frame.
		Object.Destroy(north.gameObject);
		Host.Frame(0.1f);
		Assert.Equal(2, world.AllTiles.Count);
		Assert.Equal(2, ELVONEXTilesManager.Get().AllTileControllers.Count);
	}

	[Theory]
	[InlineData(null, true)]
	[InlineData(typeof(ELVONEXStoryMapVillage), false)]
	[InlineData(typeof(ELVONEXStoryMapBonusBattleController), false)]
	public void FadeOutTileShowsItsStoryBattleAndGoes(System.Type marker, bool shown)
	{
		Host.Reset();
		ELVONEXWorldController world = NewWorld();
		NewTile("Fog", 0, 0);
		world.StoryMapController = new GameObject("StoryMap").AddComponent<ELVONEXStoryMapController>();
		GameObject battle = new GameObject("Battle");
		battle.transform.parent = world.StoryMapController.transform;
		battle.AddComponent<ELVONEXStoryMapBattleController>();
		// With no marker the battle is shown; a village or bonus battle marker keeps it hidden.
		if (marker != null) battle.AddComponent(marker);
		battle.SetActive(false);
		ELVONEXFadeOutTile fade = NewSprite("Cloud", null, 0, 0).gameObject.AddComponent<ELVONEXFadeOutTile>();
		// A fade time of 0.125 with frames of 0.03125 takes a quarter per frame: alpha 0.75 after
		// one frame, 0 after four.
		fade.FadeOutTime = 0.125f;
		fade.DoFadeOut = true;

		Host.Frame(0.03125f);
		Assert.Equal(shown, battle.activeInHierarchy);
		Assert.Equal(0.75f, fade.GetComponent<SpriteRenderer>().color.a);
		for (int i = 0; i < 3; i++) Host.Frame(0.03125f);
		// A Unity object tests false once destroyed, so the tile outlives the fourth frame and is
		// gone after the fifth.
		Assert.True(fade);
		Host.Frame(0.03125f);
		Assert.False(fade);
	}

	[Fact]
	public void WaterRenderMirrorsSpritesForItsPassAndPutsThemBack()
	{
		Host.Reset();
		NewWorld(true);
		NewTile("Grass", 0, 1);
		ELVONEXSpriteSorter tree = NewSorted("Tree", 0, 1.25f);
		tree.ReflectInWater = true;
		ELVONEXSpriteSorter ghost = NewSorted("Ghost", 0, 1.25f);
		ghost.ReflectInWater = true;
		// The ghost's renderer is off; the mirror pass shows it only while mirrored.
		ghost.Rend.enabled = false;
		ELVONEXWaterRender water = ELVONEXWaterRender.Get();

		Host.Frame(0.1f);
		// One frame gives one camera render and one pixel read into the water texture.
		Assert.Equal(1, Camera.main.RenderCount);
		Assert.Equal(1, water.RenderTargetTexture.ReadPixelsCount);
		int order = tree.Rend.sortingOrder;
		Assert.Equal(new Vector3(0, 1.25f, 0), tree.transform.position);
		Assert.Equal(1f, tree.transform.localScale.y);

		// Passing true mirrors the tree from y 1.25 to -0.25, about y 0.5, flips its y scale and
		// adds 1500 to its order; passing false restores all three and hides the ghost again.
		water.UpdateObjectsForWaterRender(true);
		Assert.Equal(new Vector3(0, -0.25f, 0), tree.transform.position);
		Assert.Equal(-1f, tree.transform.localScale.y);
		Assert.Equal(order + 1500, tree.Rend.sortingOrder);
		Assert.True(ghost.Rend.enabled);
		water.UpdateObjectsForWaterRender(false);
		Assert.Equal(new Vector3(0, 1.25f, 0), tree.transform.position);
		Assert.Equal(1f, tree.transform.localScale.y);
		Assert.Equal(order, tree.Rend.sortingOrder);
		Assert.False(ghost.Rend.enabled);
	}

	[Fact]
	public void GetActiveIsFalseUnderAnInactiveParent()
	{
		Host.Reset();
		GameObject parent = new GameObject("Parent");
		GameObject child = new GameObject("Child");
		child.transform.parent = parent.transform;
		parent.SetActive(false);
		// GetActive follows the parent chain like activeInHierarchy, not only the child's own
		// flag.
		Assert.False(child.GetActive());
		parent.SetActive(true);
		Assert.True(child.GetActive());
	}
}
