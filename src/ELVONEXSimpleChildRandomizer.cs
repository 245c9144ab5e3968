/*
 * Keeps one randomly chosen child active and either hides or destroys the rest, as HideYourKids
 * decides. The pick happens in Start, and again on each enable when OnlyOnce is off and children
 * are only hidden. LastIDs holds recent picks so they are skipped while other children remain. The
 * chosen child's Text is refreshed from its localization term.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class ELVONEXSimpleChildRandomizer : MonoBehaviour {

	public bool HideYourKids = false;
	public bool OnlyOnce = true;
	public float NonRepeatRatio = 0.5f;
	List <int> LastIDs = new List<int>();

	void Start ()
	{
		PickYourFavKid ();
	}

	void OnEnable()
	{
		if (!OnlyOnce && HideYourKids) {
			PickYourFavKid ();
		}
	}

	void PickYourFavKid()
	{
		int result = UnityEngine.Random.Range (0, transform.childCount);

		// Clamping to 0.9, together with the childCount-1 cap, keeps at least one child out of the
		// history. Example: 4 children at 0.5 remember 2 picks, so the next pick comes from the
		// other 2.
		NonRepeatRatio = Mathf.Clamp (NonRepeatRatio, 0, 0.9f);
		if (NonRepeatRatio > 0 && transform.childCount > 1) {
			
			int canSaveCount = (int)Mathf.Min (transform.childCount * NonRepeatRatio, transform.childCount-1);
			List <int> listOfPossibleID = new List<int> ();
			for (int i = 0; i < transform.childCount; i++) {
				bool wasInLastID = false;

				foreach (int idAfterRand in LastIDs) {
					if (i == idAfterRand) {
						wasInLastID = true;
						break;
					}
				}

				if (!wasInLastID) {
					listOfPossibleID.Add (i);
				}
			}

			// If every index is in the history, the first unfiltered random pick stands.
			if (listOfPossibleID.Count > 0) {
				int randFromListIndex = UnityEngine.Random.Range (0, listOfPossibleID.Count);
				result = listOfPossibleID [randFromListIndex];
			}

			if (LastIDs.Count < canSaveCount) {
				LastIDs.Add (result);
			} else {
				LastIDs.Add (result);
				LastIDs.RemoveAt (0);
			}
		}

		int counter = 0;
		// Destroy takes effect at the end of the frame, so the loop still walks every child and
		// the indices stay aligned with the pick.
		foreach (Transform child in transform) {
			if (counter != result) {
				if (HideYourKids) {
					child.gameObject.SetActive (false);
				} else {
					Destroy (child.gameObject);
				}
			} else {
				child.gameObject.SetActive (true);

				Localize localize = child.gameObject.GetComponent<Localize>();
				if (localize) {
					Text text = localize.GetComponent<Text>();
					if (text) {
						text.text = I2.Loc.ScriptLocalization.Get (localize.Term);
					}
				}
			}
			counter++;
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
