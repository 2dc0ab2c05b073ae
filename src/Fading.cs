using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a full-screen black image: away with a direction of -1, in with 1.
/// </summary>
public class Fading : MonoBehaviour {

    public Image fadeImage;
    public float fadeTime = 1f;

    public void BeginFade(float direction){
        fadeImage.CrossFadeAlpha(direction > 0 ? 1f : 0f, fadeTime, false);
    }
}
