/*
 * Places effect objects seen by a separate particle camera over UI elements seen by the UI camera.
 * A target's position is converted from UI world space to screen space and back into the particle
 * camera's world space, so the effect lands over that target on screen. Effects start hidden and
 * are then shown, played, moved or hidden on request.
 */
using UnityEngine;

public class ParticleCamera : MonoBehaviour
{
    public enum ParticleType
    {
        Gaf,
        Particle
    }

    public GameObject star1Clip;
    public GameObject star2Clip;
    public GameObject star3Clip;

    public GameObject cellSelectionParticle;

    public GameObject wildCardParticle;

    [Space(20)]
    public Camera uiCamera;

    public Camera particleCamera;

    private void Start()
    {
        star1Clip.SetActive(false);
        star2Clip.SetActive(false);
        star3Clip.SetActive(false);

        cellSelectionParticle.SetActive(false);
        wildCardParticle.SetActive(false);
    }

    public void ShowClip(GameObject clip, ParticleType type, Transform trans)
    {
        // The screen point's z is the depth from the UI camera, and ScreenToWorldPoint uses that z
        // as the distance from the particle camera.
        Vector3 pos = uiCamera.WorldToScreenPoint(trans.position);
        Vector3 worldPos = particleCamera.ScreenToWorldPoint(pos);

        clip.transform.position = worldPos;
        clip.SetLayerRecursively(LayerMask.NameToLayer("Particles"));
        clip.SetActive(true);
        if (type == ParticleType.Gaf)
        {
            clip.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            var mc = clip.GetComponent<GAF.Core.GAFMovieClip>();
            mc.play();
        }
        else
        {
            clip.GetComponent<ParticleSystem>().Play();
        }
    }

    public void HideClip(GameObject clip)
    {
        clip.SetActive(false);
    }

    public void TweenClipTo(GameObject clip, Transform target, float duration)
    {
        var pos = uiCamera.WorldToScreenPoint(target.position);
        var worldPos = particleCamera.ScreenToWorldPoint(pos);

        clip.transform.positionTo(duration, worldPos);
    }
}
