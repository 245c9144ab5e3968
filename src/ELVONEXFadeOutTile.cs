/*
 * Fades a tile's sprite from its current alpha to transparent over FadeOutTime seconds once
 * DoFadeOut is set, then destroys the object. While the fade runs, it re-activates the story
 * battle object on the tile at this position, unless that object is a village or a bonus battle.
 */
using UnityEngine;

public class ELVONEXFadeOutTile : MonoBehaviour
{
	[HideInInspector]
	public ELVONEXTileController MyTile;
	public bool DoFadeOut;
	public float FadeOutTime = 1.0f;
	
	private float FadeOutCounter;
	
	private SpriteRenderer MySpriteRenderer;
	
	private Color MyDefaultColor;


	// Use this for initialization
	void Awake ()
	{
		MySpriteRenderer = GetComponentInChildren<SpriteRenderer>();
		if (MySpriteRenderer)
		{
			MyDefaultColor = MySpriteRenderer.color;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		MyTile = ELVONEXWorldController.Get().GetTileControllerAt(transform.position);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (DoFadeOut)
		{
			if (MyTile)
			{
				if (MyTile.StoryBattleOnTile && !MyTile.StoryBattleOnTile.GetComponent<ELVONEXStoryMapVillage>() &&
					!MyTile.StoryBattleOnTile.GetComponent<ELVONEXStoryMapBonusBattleController>())
				{
					MyTile.StoryBattleOnTile.gameObject.SetActive(true);
				}
			}
			// Each frame's step is capped at about 1/30 s, so a long frame hitch slows the fade
			// rather than jumping it forward. Example: with FadeOutTime 1 and the counter at 0.5,
			// alpha becomes 0.5.
			FadeOutCounter += Mathf.Clamp(Time.deltaTime, 0, 0.033333335f);
			SetAlpha(1.0f - Mathf.Clamp(FadeOutCounter / FadeOutTime, 0.0f, 1.0f));
			
			if (FadeOutCounter > FadeOutTime)
			{
				Destroy(this.gameObject);
			}
		}
	}
	
	void SetAlpha(float alpha)
	{
		if (MySpriteRenderer)
		{
			// Only alpha changes; the RGB values stay those captured in Awake.
			MyDefaultColor.a = alpha;
			MySpriteRenderer.color = MyDefaultColor;
		}
	}
	
	public float GetOpacity()
	{
		// Reports the last alpha applied; it stays the sprite's starting alpha if no renderer was
		// found.
		return MyDefaultColor.a;
	}
	
	public void SetOpacity(float alpha)
	{
		// This is the inverse of the alpha formula in Update, so the fade resumes from the given
		// alpha. Example: alpha 0.25 with FadeOutTime 2 sets the counter to 1.5.
		FadeOutCounter = FadeOutTime * (1.0f - alpha);
		SetAlpha(alpha);
	}
}
