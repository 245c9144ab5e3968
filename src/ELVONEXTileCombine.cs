/*
 * Picks a tile's look from its eight grid neighbours among the world's tagged tile objects,
 * matched by type name. It then shows either one whole sprite on its own renderer or four quarter
 * sprites on the corner renderers. Awake caches components and the wall flag. Recombine does the
 * rest, and on its first call it resolves the sprite container from the global config and keeps
 * it. Neighbours' IsBig values are read as they stand, so results depend on the order in which
 * tiles are recombined. Every sprite is found by name: SpriteNamePrefix plus a suffix built from
 * which sides and corners connect.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXTileCombine : MonoBehaviour
{
    /// <summary>
    /// Set in Awake when TileTypeName contains "Wall". Walls handle their top corners differently
    /// in Recombine.
    /// </summary>
    bool IsWall;
    ELVONEXTileController MyTile; //cache

    public GameObject MainGameObject;
    SpriteRenderer MySpriteRenderer; //cache
    ELVONEXSpriteSorter MySpriteSorter; //cache

    /// <summary>
    /// Sorter offset used while the "Big" sprite is shown. DefaultAddZToSorting keeps the sorter's
    /// Awake value so it can be restored.
    /// </summary>
    public float AddZToSortingForBig;
    float DefaultAddZToSorting;

    public SpriteRenderer SpriteRendererTL;
    public SpriteRenderer SpriteRendererTR;
    public SpriteRenderer SpriteRendererBL;
    public SpriteRenderer SpriteRendererBR;

    /// <summary>
    /// Comma-separated list. The first entry is this tile's own type, and every entry is a type
    /// that neighbours may connect through.
    /// </summary>
    public string TileTypeName = string.Empty;
    public string SpriteNamePrefix = string.Empty;

    /// <summary>
    /// Resolved once in Recombine. If no config container matches, it stays null and Recombine
    /// never draws anything.
    /// </summary>
    ELVONEXSpriteCombineContainer MySpriteContainer;

    /// <summary>
    /// Set after the first Recombine even if no container was found, so TileTypeName changes made
    /// later do not trigger a new lookup.
    /// </summary>
    bool WasIni; //cache

    /// <summary>
    /// Public so neighbouring tiles can read it. A neighbour that is already Big does not count
    /// toward making this tile Big.
    /// </summary>
    [HideInInspector]
    public bool IsBig;

    List<ELVONEXSpriteSorter> AllSpriteSorters = new List<ELVONEXSpriteSorter>();

    /// <summary>
    /// The four quarter renderers in TL, TR, BL, BR order, filled on the first Recombine.
    /// </summary>
    List<SpriteRenderer> MySpriteRenderers = new List<SpriteRenderer>();

    void Awake()
    {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        // The sorter is optional. Without one, the Big and Single sprites are shown with no
        // sorting update.
        MySpriteSorter = GetComponent<ELVONEXSpriteSorter>();
        if (MySpriteSorter)
            DefaultAddZToSorting = MySpriteSorter.AddZToSorting;

        if (MainGameObject)
            MyTile = MainGameObject.GetComponent<ELVONEXTileController>();

        var OtherSorters = GetComponentsInChildren<ELVONEXSpriteSorter>(true);
        AllSpriteSorters.AddRange(OtherSorters);

        // Case-sensitive substring test, so a type such as "StoneWall" also counts as a wall.
        IsWall = TileTypeName.Contains("Wall");
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Recomputes the sprites from the current neighbours. Call it again whenever neighbouring
    /// tiles change; the Big roll is redone each time.
    /// </summary>
    public  void Recombine()
    {
        // The assignment inside the condition compares the old string to the new one and repeats
        // until nothing changes. For example, ",  Dirt" becomes ", Dirt" and then ",Dirt".
        while (TileTypeName.Length > 1 && TileTypeName != (TileTypeName = TileTypeName.Replace(", ", ","))) { } //remove spaces after comma
        var TypesSplited = TileTypeName.Split(',');
        var MyTypeName = TileTypeName;
        var MyTypeNameContainer = TileTypeName;

        // String.Split always returns at least one element, so the first entry becomes the own
        // type used for matching.
        if (TypesSplited.Length > 0)
        {
            MyTypeName = TypesSplited[0];
            MyTypeNameContainer = TypesSplited[0];
        }

        if (!WasIni)
        {
            MySpriteRenderers.Clear();
            MySpriteRenderers.Add(SpriteRendererTL);
            MySpriteRenderers.Add(SpriteRendererTR);
            MySpriteRenderers.Add(SpriteRendererBL);
            MySpriteRenderers.Add(SpriteRendererBR);
            // First pass: the first container in config order whose TypeName equals the tile's own
            // type.
            foreach (var TmpCont in ELVONEXMainConfig.Get().GraphicsSettings.SpritesCombineContainers)
            {
                if (MyTypeNameContainer == TmpCont.TypeName)
                {
                    MySpriteContainer = TmpCont;
                    break;
                }
            }
            // Fallback: the first container in config order whose TypeName equals any listed type.
            if (MySpriteContainer == null && TypesSplited.Length > 0)
            {
                foreach (var TmpCont in ELVONEXMainConfig.Get().GraphicsSettings.SpritesCombineContainers)
                {
                    var WasValid = false;
                    foreach (var ItemSplited in TypesSplited)
                    {
                        if (ItemSplited == TmpCont.TypeName)
                        {
                            WasValid = true;
                            break;
                        }
                    }
                    if (WasValid)
                    {
                        MyTypeNameContainer = TmpCont.TypeName;
                        MySpriteContainer = TmpCont;
                        break;
                    }
                }
            }
            WasIni = true;
        }
        // Every reference, a non-empty container and a non-empty world tile list are required. If
        // any is missing, no renderer is touched.
        if (MainGameObject != null && TileTypeName != string.Empty && MySpriteRenderer && MySpriteRenderers.Count > 0 && SpriteRendererTL && SpriteRendererTR && SpriteRendererBL && SpriteRendererBR
                && MySpriteContainer != null && MySpriteContainer.SpritesContainer.Count > 0 && ELVONEXWorldController.Get().AllObjectsWithTileTag.Count > 0)
        {
            var NeighbourOffset = Vector3.zero;
            // Sides start false and turn true when a matching neighbour sits there. Corners start
            // true and turn false when a matching diagonal neighbour exists, so a true corner
            // means the diagonal cell is empty.
            bool CanTop = false;
            bool CanBot = false;
            bool CanLeft = false;
            bool CanRight = false;
            bool CanTL = true;
            bool CanTR = true;
            bool CanBL = true;
            bool CanBR = true;

            IsBig = false;
            // Starts with the tile itself, counted at the centre cell. Each own-type, non-Big
            // neighbour adds one, so 9 means all eight neighbours qualify.
            int Count = 0;
            for (var i = -1; i <= 1; i++)
            {
                for (var j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0)
                    {
                        Count++;
                        continue;
                    }
                    // i is the x offset and j the y offset, so j > 0 is the row above.
                    NeighbourOffset = new Vector3(i, j, 0);
                    var CurrentPos = MainGameObject.transform.position + NeighbourOffset;
                    GameObject Neighbour = null;
                    // Linear scan for an object at exactly these x and y values. Float equality
                    // only matches when tiles sit on whole-unit grid positions.
                    foreach (var item in ELVONEXWorldController.Get().AllObjectsWithTileTag)
                    {
                        if (item)
                        {
                            if (item.transform.position.x == CurrentPos.x)
                            {
                                if (item.transform.position.y == CurrentPos.y)
                                {
                                    Neighbour = item;
                                    break;
                                }
                            }
                        }
                    }
                    if (Neighbour != null && Neighbour != MainGameObject) // check for null
                    {

                        if (Neighbour.transform.position.x == CurrentPos.x)
                        {
                            if (Neighbour.transform.position.y == CurrentPos.y)
                            {
                                bool WasFind = false;
                                bool WasFindInAll = false;
                                // Splits the neighbour's name into words. For example, "Grass
                                // (3)(Clone)" becomes "Grass  3  " and splits to "Grass", "", "3",
                                // "", "", so "Grass" matches exactly.
                                var NeighbourName = Neighbour.name.Replace("(Clone)", " ");
                                NeighbourName = NeighbourName.Replace("(", " ");
                                NeighbourName = NeighbourName.Replace(")", " ");
                                var NeighbourNameWords = NeighbourName.Split(' ');
                                if (TypesSplited.Length > 0)
                                {
                                    // The first listed type found among the words decides the
                                    // match. Only the first entry, the own type, also sets
                                    // WasFindInAll.
                                    foreach (var strType in TypesSplited)
                                    {
                                        var tmpContainsType = false;
                                        if (NeighbourNameWords.Length > 0)
                                        {
                                            foreach (var NameWord in NeighbourNameWords)
                                            {
                                                if (NameWord == strType)
                                                {
                                                    tmpContainsType = true;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (Neighbour.name.Contains(strType)) tmpContainsType = true;

                                        if (tmpContainsType)
                                        {
                                            WasFind = true;
                                            if (strType == MyTypeName)
                                            {
                                                WasFindInAll = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    bool tmpContainsType = false;
                                    if (NeighbourNameWords.Length > 0)
                                    {
                                        foreach (var NameWord in NeighbourNameWords)
                                        {
                                            if (NameWord == MyTypeName)
                                            {
                                                tmpContainsType = true;
                                                break;
                                            }
                                        }
                                    }
                                    else if (Neighbour.name.Contains(MyTypeName)) tmpContainsType = true;

                                    if (tmpContainsType)
                                    {
                                        WasFind = true;
                                        WasFindInAll = true;
                                    }
                                }
                                // Any listed type makes the neighbour connect. Only the own type
                                // with a non-Big neighbour counts toward the nine.
                                if (WasFind)
                                {
                                    if (WasFindInAll)
                                    {
                                        var LocalTile = Neighbour.GetComponentInChildren<ELVONEXTileCombine>();
                                        // IsBig is the neighbour's value from its own last
                                        // Recombine.
                                        if (LocalTile && !LocalTile.IsBig)
                                            Count++;
                                    }


                                    if (i < 0 && j > 0)
                                    {
                                        CanTL = false;
                                    }
                                    else if (i > 0 && j > 0)
                                    {
                                        CanTR = false;
                                    }
                                    else if (i < 0 && j < 0)
                                    {
                                        CanBL = false;
                                    }
                                    else if (i > 0 && j < 0)
                                    {
                                        CanBR = false;
                                    }
                                    else
                                    {

                                        // The remaining cells are the four straight neighbours. j
                                        // < 0 is below, j > 0 above, i < 0 left and i > 0 right.
                                        if (j < 0) CanBot = true;
                                        else if (j > 0) CanTop = true;
                                        else if (i < 0) CanLeft = true;
                                        else if (i > 0) CanRight = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Random.value lies in [0, 1], so a fully surrounded tile turns Big on about 59% of
            // calls.
            if (Count >= 9 && Random.value > 0.4123456f)
                IsBig = true;

            // Stays hidden unless a whole sprite with the wanted name is found below.
            MySpriteRenderer.enabled = false;
            // The Single sprite is used when no side and no diagonal neighbour connects; the Big
            // sprite is used when IsBig is set.
            if ((!CanTop && !CanBot && !CanLeft && !CanRight && CanTL && CanTR && CanBL && CanBR) || IsBig)  //disable combine and look for simple sprite
            {
                MySpriteRenderer.enabled = false;
                foreach (var tmpSpr in MySpriteContainer.SpritesContainer)
                {
                    if ((IsBig && tmpSpr.name == (SpriteNamePrefix + "Big")) || (!IsBig && tmpSpr.name == (SpriteNamePrefix + "Single")))
                    {
                        MySpriteRenderer.sprite = tmpSpr;
                        MySpriteRenderer.enabled = true;

                        if (MySpriteSorter)
                        {
                            if (IsBig)
                                MySpriteSorter.AddZToSorting = AddZToSortingForBig;
                            else
                                MySpriteSorter.AddZToSorting = DefaultAddZToSorting;

                            // The force flag is raised only for this UpdateSorter call, so the
                            // sorter updates even if the renderer is treated as invisible.
                            MySpriteSorter.ForceUpdateForInvisible = true;
                            MySpriteSorter.UpdateSorter();
                            MySpriteSorter.ForceUpdateForInvisible = false;
                        }

                        break;
                    }
                }
            }

            // Walls never keep a top inner corner of their own. When the left side is open but the
            // bottom connects and the bottom-left diagonal is empty, the BL flag moves to TL; the
            // right side is handled the same way.
            if (IsWall)
            {
                CanTL = false;
                if (!CanLeft && CanBot && CanBL)
                {
                    CanBL = false;
                    CanTL = true;
                }
                CanTR = false;
                if (!CanRight && CanBot && CanBR)
                {
                    CanBR = false;
                    CanTR = true;
                }
            }
            else
            {
                // An inner corner stays only when both sides next to it connect and its diagonal
                // is empty.
                if (!CanTop || !CanLeft)
                    CanTL = false;
                if (!CanTop || !CanRight)
                    CanTR = false;
            }
            if (!CanBot || !CanLeft)
                CanBL = false;
            if (!CanBot || !CanRight)
                CanBR = false;

            // With no inner corners, a whole sprite is tried: "F" plus the letters of the missing
            // sides in T, L, B, R order, or "FC" when all four sides connect. For example, top and
            // left connecting gives "FBR". If a sprite with that name exists, it replaces the
            // Single sprite chosen above.
            if (!CanTL && !CanTR && !CanBL && !CanBR && !IsBig)
            {
                string afterFullText = "F";
                var CanTopString = !CanTop ? "T" : string.Empty;
                var CanBotString = !CanBot ? "B" : string.Empty;
                var CanLeftString = !CanLeft ? "L" : string.Empty;
                var CanRightString = !CanRight ? "R" : string.Empty;


                if (CanTop && CanBot && CanLeft && CanRight)
                {
                    afterFullText += "C";
                }
                else
                    afterFullText += CanTopString + CanLeftString + CanBotString + CanRightString;

                afterFullText = SpriteNamePrefix + afterFullText;

                foreach (var TmpSpr in MySpriteContainer.SpritesContainer)
                {
                    if (TmpSpr.name == afterFullText)
                    {
                        MySpriteRenderer.sprite = TmpSpr;
                        MySpriteRenderer.enabled = true;
                        break;
                    }
                }
            }

            // Quarters are shown only when no whole sprite was enabled. Each quarter's name starts
            // from its renderer's GameObject name.
            foreach (var ItemRend in MySpriteRenderers)
            {
                ItemRend.enabled = !MySpriteRenderer.enabled;
                if (ItemRend.enabled)
                {
                    string myName = ItemRend.name;


                    // Wall corners moved down above: the bottom quarter takes the TL_FIX or TR_FIX
                    // sprite.
                    if (IsWall && CanTL && CanBot && !CanLeft && ItemRend == SpriteRendererBL)
                        myName = "TL_FIX";
                    else if (IsWall && CanTR && CanBot && !CanRight && ItemRend == SpriteRendererBR)
                        myName = "TR_FIX";

                    else if (CanTL && CanTop && CanLeft && ItemRend == SpriteRendererTL)
                        myName = "TL_FIX";

                    else if (CanTR && CanTop && CanRight && ItemRend == SpriteRendererTR)
                        myName = "TR_FIX";

                    else if (CanBL && CanBot && CanLeft && ItemRend == SpriteRendererBL)
                        myName = "BL_FIX";

                    else if (CanBR && CanBot && CanRight && ItemRend == SpriteRendererBR)
                        myName = "BR_FIX";

                    else
                    {
                        // Otherwise a connecting top or bottom side prepends "T" or "B", and a
                        // connecting left or right side appends "L" or "R". For example, a
                        // renderer named "TL" with top and left connecting becomes "TTLL".
                        if (CanTop)
                        {
                            if (ItemRend == SpriteRendererTL || ItemRend == SpriteRendererTR)
                                myName = 'T' + ItemRend.name;
                        }
                        if (CanBot)
                        {
                            if (ItemRend == SpriteRendererBL || ItemRend == SpriteRendererBR)
                                myName = 'B' + ItemRend.name;
                        }

                        if (CanLeft)
                        {
                            if (ItemRend == SpriteRendererTL || ItemRend == SpriteRendererBL)
                                myName += "L";
                        }
                        if (CanRight)
                        {
                            if (ItemRend == SpriteRendererTR || ItemRend == SpriteRendererBR)
                                myName += "R";
                        }
                    }

                    myName = SpriteNamePrefix + myName;
                    // If no sprite has this name, the quarter keeps whatever sprite it had before.
                    foreach (var TmpSpr in MySpriteContainer.SpritesContainer)
                    {
                        if (TmpSpr.name == myName)
                        {
                            ItemRend.sprite = TmpSpr;
                            break;
                        }
                    }
                }
            }
        }
    }
}
