/*
 * Holds every registered sprite sorter in a linked list and calls UpdateSorter on each one every
 * frame. Sorters that reflect in water are also registered with the world's water renderer. Get
 * finds the manager in the scene; failing that, once a world controller exists, it finds the named
 * object or instantiates it from a Resources prefab. It keeps the manager across scene loads and
 * stops creating one after application quit.
 */
using UnityEngine;
using System.Collections.Generic;

public class ELVONEXSorterManager : MonoBehaviour 
{	
	private static ELVONEXSorterManager Instance;		
	private static bool WasQuit = false;

	[HideInInspector] public LinkedList <ELVONEXSpriteSorter> AllSpriteSorters = new LinkedList <ELVONEXSpriteSorter> ();

	private bool WasFirstLateUpdate = false;
	private ELVONEXWaterRender WaterRenderer;


	static GameObject Prefab = null;
	public static ELVONEXSorterManager Get ()
	{
		// Once WasQuit is set, a missing instance stays null, so calls made during shutdown create
		// no new manager.
		if (!WasQuit && Instance == null) {								
			Instance = (ELVONEXSorterManager)FindObjectOfType (typeof(ELVONEXSorterManager));
			if (Instance) {
				DontDestroyOnLoad (Instance.gameObject);
				return Instance;
			} else {								
				if (ELVONEXWorldController.Get () && Instance == null) {
					GameObject managerObject = GameObject.Find ("CYESORTERMANAGER");
					if (!managerObject) {
						Prefab = Resources.Load ("CYESORTERMANAGER") as GameObject;
						if (Prefab) {
							managerObject = Instantiate (Prefab);
							managerObject.name = "CYESORTERMANAGER";	
						}
					}

					if (managerObject) {
						DontDestroyOnLoad (managerObject);
						Instance = managerObject.GetComponent <ELVONEXSorterManager>();
					}
				}
			}
		}

		return Instance;
	}			

	void Awake ()
	{
		WasQuit = false;

		WaterRenderer = ELVONEXWorldController.Get ().WaterRender;
	}	

	void OnApplicationQuit ()
	{
		WasQuit = true;
	}

	/// <summary>
	/// Callers hand over their own node; a null node is ignored, and a node already in a list makes
	/// AddLast throw.
	/// </summary>
	public void AddSpriteSorter (LinkedListNode <ELVONEXSpriteSorter> sorter)
	{
		if (sorter == null) {
			return;
		}

		AllSpriteSorters.AddLast (sorter);

		if (WaterRenderer && sorter.Value.ReflectInWater) {
			WaterRenderer.AddSpriteToMirror (sorter.Value.Rend, sorter.Value);
		}
	}

	public void RemoveSpriteSorter (LinkedListNode <ELVONEXSpriteSorter> sorter)
	{
		if (sorter == null) {
			return;
		}

		AllSpriteSorters.Remove (sorter);

		if (WaterRenderer && sorter.Value.ReflectInWater) {
			WaterRenderer.RemoveSpriteToMirror (sorter.Value.Rend);
		}
	}
		
	void Update ()
	{		
		// Walking from the tail and taking Previous before the body runs lets a node be unlinked
		// mid-loop without losing the place.
		LinkedListNode <ELVONEXSpriteSorter> node = AllSpriteSorters.Last;
		LinkedListNode <ELVONEXSpriteSorter> nextNode = node;
		while (nextNode != null) 
		{
			node = nextNode;
			nextNode = nextNode.Previous;

			ELVONEXSpriteSorter sorter = node.Value;
			// Unity's == treats destroyed components as null, so sorters destroyed without
			// unregistering are dropped here.
			if (sorter == null) {
				AllSpriteSorters.Remove (node);
			} else {				
				sorter.UpdateSorter ();			
			}
		}	
	}

	void LateUpdate ()
	{
		if (!WasFirstLateUpdate) {
			WasFirstLateUpdate = true;
		}
	}
}
