/*
 * Starts or stops the photoelectric-effect visuals. StartStopPE shows or hides both particle
 * systems' GameObjects and sets every texture scroller moving at 0.5 horizontally and 6
 * vertically, or stops them at zero.
 */
using Chemistry;
using UnityEngine;
using UnityEngine.Rendering;

public class Sec14PhotoelectricEffectController : MonoBehaviour
{
    public string definition;
    [SerializeField] ParticleSystem _particleSystem;
    [SerializeField] ParticleSystem _particleSystem2;

    ParticleSystem.EmissionModule particleSystemEmissionType;
    ParticleSystem.EmissionModule particleSystemEmissionType2;

    [SerializeField] private TextureScroller[] textureScrollers;

    private void Start()
    {
        particleSystemEmissionType = _particleSystem.emission;
        particleSystemEmissionType2 = _particleSystem2.emission;
    }
    public void StartStopPE(bool isStart)
    {
        _particleSystem.gameObject.SetActive(isStart);
        _particleSystem2.gameObject.SetActive(isStart);

        foreach (var item in textureScrollers)
        {
           // These fixed speeds overwrite whatever scroll speeds the scrollers had, on every call.
           item.scrollSpeedX = isStart ? 0.5f : 0f;
           item.scrollSpeedY = isStart ? 6f : 0f;
        }
    }
}
