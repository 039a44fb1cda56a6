/*
 * Loops a UI sprite through a sprite array at a fixed delay while the object is enabled, playing a
 * frame animation.
 */
using System.Collections;
using UnityEngine;

public class BingoGIFPlayer : MonoBehaviour {
    public UI2DSprite gif;
    public Sprite[] sprites;
    public float animationDelay;

    void OnEnable()
    {
        gif.nextSprite = sprites[0];
        StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < sprites.Length; i++)
        {
            gif.nextSprite = sprites[i];
            yield return new WaitForSeconds(animationDelay);
        }
        // Restarts after the last frame, so the cycle repeats until the object is disabled.
        StartCoroutine(Play());
    }
}
