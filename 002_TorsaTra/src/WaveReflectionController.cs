/*
 * Keeps a marker 0.5 units below the first point of the summed wave line. SetGetResultantPoint
 * spawns the marker at x −4.8, parented to the wave object, and OnDisable destroys it. Update
 * reads pointTransform directly, so SetGetResultantPoint must run before the first Update and
 * again after each re-enable.
 */
using UnityEngine;

public class WaveReflectionController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [Space]
    public string definition;
    [SerializeField] private Transform pointTransformPrefab;
    private Transform pointTransform;
    #region Functions
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    private void OnDisable()
    {
        if (pointTransform!=null)
        {
            Destroy(pointTransform.gameObject);
        }
    }

    public void SetGetResultantPoint() 
    {
        pointTransform = Instantiate(pointTransformPrefab, 
            new Vector3(-4.8f, superPositionofWaves.GetSumLineRendered().GetPosition(0).y, 0), pointTransformPrefab.rotation, superPositionofWaves.transform);
    }

    private void Update()
    {
        // Only y follows the summed line; x and z keep their spawn values.
        pointTransform.position = new Vector3(pointTransform.position.x, superPositionofWaves.GetSumLineRendered().GetPosition(0).y + -0.5f, pointTransform.position.z);
    }
    #endregion
}
