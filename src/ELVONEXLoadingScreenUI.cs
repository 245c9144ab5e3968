/*
 * Fades the full-screen image's alpha down to zero over FadeTime seconds of unscaled time;
 * IsFading reports whether any alpha remains.
 */
using UnityEngine;
using UnityEngine.UI;

public class ELVONEXLoadingScreenUI : MonoBehaviour {
	private static ELVONEXLoadingScreenUI Instance;

	public static ELVONEXLoadingScreenUI Get() {
		if ( Instance == null ) {
			Instance = FindObjectOfType( typeof( ELVONEXLoadingScreenUI ) ) as ELVONEXLoadingScreenUI;
		}

		return Instance;
	}

	private const float FadeTime = 0.5f;

	// Opaque when a scene opens; it fades out to show the scene.
	public Image FadeImage;

	void Update() {
		Color color = FadeImage.color;
		// Example: at alpha 1 with 0.1 s frames, alpha drops by 0.2 each frame and reaches 0 after
		// 5 frames, where Max holds it.
		color.a = Mathf.Max( 0.0f, color.a - Time.unscaledDeltaTime / FadeTime );
		FadeImage.color = color;
	}

	public bool IsFading() {
		return FadeImage.color.a > 0.0f;
	}
}
