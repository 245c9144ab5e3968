using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The autotiling sprites of one tile type, found by name ("&lt;prefix&gt;Single", "&lt;prefix&gt;FTR", ...).
/// </summary>
[System.Serializable]
public class ELVONEXSpriteCombineContainer
{
	public string TypeName = string.Empty;
	public List<Sprite> SpritesContainer = new List<Sprite>();
}
