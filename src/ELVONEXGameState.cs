using System.Collections.Generic;

/// <summary>
/// The player's options and what the game remembers between sessions.
/// </summary>
[System.Serializable]
public class ELVONEXGameState
{
	public float MusicVolume = 1;
	public float VoiceVolume = 1;
	public float SFXVolume = 1;
	public List <string> LastChoosedItems = new List<string> ();
}
