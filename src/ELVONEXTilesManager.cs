/*
 * Keeps one persistent manager that holds every registered tile controller in a linked list and
 * calls each one's UpdateTile and LateUpdateTile from its own Update and LateUpdate. Get finds an
 * existing manager. Failing that, once a world controller exists, it uses or instantiates a
 * GameObject named CYETILESMANAGER and keeps it across scene loads. Controllers pass in their own
 * list nodes, so adding and removing take constant time.
 */
using UnityEngine;
using System.Collections.Generic;


public class ELVONEXTilesManager : MonoBehaviour {

    public LinkedList<ELVONEXTileController> AllTileControllers = new LinkedList<ELVONEXTileController>();


    static ELVONEXTilesManager Instance;
    static bool WasQuit;
    static GameObject Prefab = null;
    public static ELVONEXTilesManager Get() {
        // After OnApplicationQuit the cached instance is returned as is, so nothing is searched
        // for or created during shutdown.
        if (WasQuit) { return Instance; }
        if (Instance == null) {
            Instance = FindObjectOfType(typeof(ELVONEXTilesManager)) as ELVONEXTilesManager;
            if (Instance) { //We already have an instance!
                DontDestroyOnLoad(Instance.gameObject);
                return Instance;
            } else if (ELVONEXWorldController.Get() && Instance == null) { //We have a world but no instance!
                GameObject GO = GameObject.Find("CYETILESMANAGER");
                if (!GO) {
                    Prefab = Resources.Load("CYETILESMANAGER") as GameObject;
                    if (Prefab) {
                        GO = Instantiate(Prefab) as GameObject;
                        GO.name = "CYETILESMANAGER";
                    }
                }
                if (GO) {
                    DontDestroyOnLoad(GO);
                    Instance = GO.GetComponent<ELVONEXTilesManager>();
                }
            }
        }
        return Instance;
    }
    void Awake() {
        WasQuit = false;
    }
    void OnApplicationQuit() {
        WasQuit = true;
    }

    /// <summary>
    /// The node must not already belong to a list, and RemoveTileController needs a node of this
    /// list; LinkedList throws InvalidOperationException otherwise.
    /// </summary>
    public void AddTileController(LinkedListNode<ELVONEXTileController> tile) {
        if (tile == null) { return; }
        AllTileControllers.AddLast(tile);
    }
    public void RemoveTileController(LinkedListNode<ELVONEXTileController> tile) {
        if (tile == null) { return; }
        AllTileControllers.Remove(tile);
    }
    void Update() {
        // Walks from last to first and steps scout back before using node, so removing node does
        // not break the walk. Unity's null check is true for destroyed controllers, which are
        // pruned here.
        LinkedListNode<ELVONEXTileController> node = AllTileControllers.Last;
        LinkedListNode<ELVONEXTileController> scout = node;
        while (scout != null) {
            node = scout;
            scout = scout.Previous;
            ELVONEXTileController tileC = node.Value;
            if (tileC == null) {
                AllTileControllers.Remove(node);  // No tileC, force to remove
            } else {
                tileC.UpdateTile();
            }
        }
    }

    bool WasFirstLateUpdate;

    void LateUpdate() {
        LinkedListNode<ELVONEXTileController> node = AllTileControllers.Last;
        LinkedListNode<ELVONEXTileController> scout = node;
        while (scout != null) {
            node = scout;
            scout = scout.Previous;
            ELVONEXTileController tileC = node.Value;
            if (tileC == null) {
                AllTileControllers.Remove(node);  // No tileC, force to remove
            } else {
                tileC.LateUpdateTile();
            }
        }

        if (!WasFirstLateUpdate) {
            WasFirstLateUpdate = true;
        }
    }
}
