/*
 * Tweens the spine's Z scale to 1.2 over two seconds and back, looping forever.
 */
using DG.Tweening;
using UnityEngine;

public class PressureController : MonoBehaviour
{
    [SerializeField] Transform spine;

    void Start()
    {
        Vector3 localScale = spine.localScale;
        localScale.z = 1.2f;
        spine.DOScaleZ(localScale.z, 2).SetLoops(-1,LoopType.Yoyo);
    }
}
