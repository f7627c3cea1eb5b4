using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MODE Gravity চালু হলে আপেল নিচে পড়ে (স্কেল শুধু দৃশ্যমান অঙ্গভঙ্গির জন্য)।
/// </summary>
public class AppleFallView : MonoBehaviour
{
    public GravityLabManager lab;
    [Header("Scene refs")]
    public Transform planet;
    public Transform apple;
    public LineRenderer heightLine;   // vertical measuring line on the side

    [Header("Layout tuning")]
    public float surfaceY = -1.2f;
    public float maxDropHeight = 4.5f;
    public float planetSpinSpeed = 8f;
    public float fallScale = 0.1f;

    /// <summary>ভূপৃষ্ঠে পড়া শেষ হলে true, scene সাময়িক থামে — reset-এ পুনরায় চালু হয়।</summary>
    public bool Landed { get; private set; }

    private float fallV, appleY, squash;

    // Reset falling state so slider resets pick up cleanly.
    public void ResetState()
    {
        fallV = 0;
        appleY = 0;
        squash = 0;
        Landed = false;
        Place();
    }

    void Update()
    {
        if (planet) planet.Rotate(Vector3.up, planetSpinSpeed * Time.deltaTime, Space.World);

        // Fall runs only while playing in Gravity mode and stops once landed until ResetState.
        if (lab.playing && lab.mode == GravityLabManager.LabMode.Gravity && !Landed)
        {
            // Acceleration = g, scaled by fallScale.
            float spd = (float)lab.SurfaceG;
            float accel = spd * fallScale;
            // The 10 and 6 factors are visual speed-ups; apple motion is not physical scale.
            fallV += accel * Time.deltaTime * 10f;
            appleY += fallV * Time.deltaTime * 6f;

            // Drop height scales with H
            float hEff = maxDropHeight * (lab.Hkm / 6400f);
            if (appleY >= hEff)
            {
                appleY = hEff;
                Landed = true;
                squash = 0.5f;
                lab.playing = false; // pause the scene on landing, auto-restarts on reset
            }
        }

        // Landing squash decays from 0.5 to 0 over about a sixth of a second.
        if (squash > 0) squash = Mathf.Max(0, squash - Time.deltaTime * 3f);
        Place();
    }

    private void Place()
    {
        float hEff = maxDropHeight * (lab.Hkm / 6400f);
        float horizon = surfaceY + hEff; // top of drop zone (apple starts here)

        // Fall moves the apple down from the horizon
        float fallOffset = appleY;
        // Apple never sinks below 0.15 above the surface, so at h = 0 it rests on the surface
        // line.
        float posY = Mathf.Max(surfaceY + 0.15f, horizon - fallOffset);

        if (apple)
        {
            apple.position = new Vector3(planet ? planet.position.x : 0f, posY, 0f);
            apple.localScale =
                new Vector3(1f + squash * 0.4f, 1f - squash * 0.4f, 1f + squash * 0.4f) * 0.35f;
        }

        if (heightLine)
        {
            heightLine.positionCount = 2;
            float lx = planet ? planet.position.x : 0f;
            heightLine.SetPosition(0, new Vector3(lx, surfaceY, 0f));
            heightLine.SetPosition(1, new Vector3(lx, horizon, 0f));
        }
    }
}
