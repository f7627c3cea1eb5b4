/*
 * Moves a particle along its local up axis once launched, then hides it and wipes its trail when
 * it climbs past a set world height. Callers position and configure it first, then call Launch.
 */
using UnityEngine;

public class AlphaParticle : MonoBehaviour
{
    [SerializeField] private TrailRenderer trailRenderer;
    private bool showTraces;

    [SerializeField] private volatile float moveSpeed = 1f;
    [SerializeField] private bool started;
    private float vanishPosition = 6f;

    void Update()
    {
        // Draws a red debug line to the first gold nucleus each frame, for viewing in the editor.
        if(GoldNucleus.All.Count > 0)
        Debug.DrawLine(this.transform.position,GoldNucleus.All[0].transform.position, Color.red);
        if (started)
        {
            transform.Translate(moveSpeed * Time.deltaTime * Vector3.up);

            if (transform.position.y >= vanishPosition)
            {
                gameObject.SetActive(false);
                // Clearing the trail as the particle hides stops a reused particle from drawing a
                // streak back from this spot.
                trailRenderer.Clear();
            }
        }
    }

    public void ToggleTrailRendering(bool showTraces)
    {
        trailRenderer.enabled = showTraces;
    }

    public void UpdateSpeed(float speed)
    {
        moveSpeed = speed;
        trailRenderer.Clear();
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void SetVanishY(float y)
    {
        vanishPosition = y;
    }

    public void Launch()
    {
        started = true;
    }
}
