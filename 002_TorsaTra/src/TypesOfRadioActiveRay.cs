/*
 * Plays alpha, beta or gamma emission visuals on request, each drawn from its own pool, with no
 * nucleus model changing behind them. OnEnable first hands the emission point and the pulsating
 * object to RadioActivityVisual, so the visuals play from this scene's objects.
 */
using TMPro;
using UnityEngine;

public class TypesOfRadioActiveRay : MonoBehaviour
{
    public string definition;
    public string alphaDef;
    public string betaDef;
    public string gammaDef;

    [SerializeField] Transform pulsatingObjTransform;
    [SerializeField] Transform emissionPoint;
    public GenericGameObjectPool alphaPool;
    public GenericGameObjectPool betaPool;
    public GenericGameObjectPool gammaPool;

    [SerializeField] RadioActivityVisual radioActivityVisual;

    void OnEnable()
    {
        radioActivityVisual.SetEmissionPointPulsatingObject(emissionPoint, pulsatingObjTransform);
    }

    public void AlphaDecay()
    {
        radioActivityVisual.AlphaDecay(alphaPool);
    }

    public void BetaDecay()
    {
        radioActivityVisual.BetaDecay(betaPool);
    }

    public void GammaDecay()
    {
        radioActivityVisual.GammaDecay(gammaPool);
    }
}
