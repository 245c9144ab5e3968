/*
 * Get finds the instance or creates one. Its Awake loads GameState.json from the persistent data
 * path into both fields, and without a file the defaults stay. SaveState writes both fields back
 * together as indented JSON.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Holds the save: the game state and the current campaign. It loads the save file when it wakes
/// and writes it on SaveState.
/// </summary>
public class ELVONEXGameStateController : MonoBehaviour
{
	class SaveData
	{
		public ELVONEXGameState GameState;
		public ELVONEXCampaignState CurrentCampaign;
	}

	static ELVONEXGameStateController Instance;
	const string SaveFileName = "GameState.json";

	[HideInInspector] public ELVONEXGameState GameState = new ELVONEXGameState ();
	[HideInInspector] public ELVONEXCampaignState CurrentCampaign = new ELVONEXCampaignState ();

	public static ELVONEXGameStateController Get ()
	{
		if (!Instance) {
			Instance = FindObjectOfType (typeof (ELVONEXGameStateController)) as ELVONEXGameStateController;
			if (!Instance) {
				// AddComponent on a new active object wakes it immediately, so the save is loaded
				// before Get returns.
				Instance = new GameObject ("ELVONEXGameStateController").AddComponent<ELVONEXGameStateController> ();
			}
		}
		return Instance;
	}

	void Awake ()
	{
		LoadState ();
	}

	string SavePath ()
	{
		return Path.Combine (Application.persistentDataPath, SaveFileName);
	}

	void LoadState ()
	{
		if (File.Exists (SavePath ())) {
			SaveData data = JsonUtility.FromJson<SaveData> (File.ReadAllText (SavePath ()));
			GameState = data.GameState;
			CurrentCampaign = data.CurrentCampaign;
		}
	}

	public void SaveState ()
	{
		SaveData data = new SaveData ();
		data.GameState = GameState;
		data.CurrentCampaign = CurrentCampaign;
		// Creates the folder if it is missing, so the write cannot fail for lack of one.
		Directory.CreateDirectory (Application.persistentDataPath);
		File.WriteAllText (SavePath (), JsonUtility.ToJson (data, true));
	}
}
