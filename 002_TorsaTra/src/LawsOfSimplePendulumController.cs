/*
 * Passes mass, effective length, drag and gravity values one-to-one to the SimplePendulum's update
 * methods; the four law strings are only stored.
 */
using UnityEngine;

public class LawsOfSimplePendulumController : MonoBehaviour
{
    public SimplePendulum simplePendulum;
    public string firstLaw;
    public string secondLaw;
    public string thirdLaw;
    public string fourthLaw;

    public void UpdateMass(float mass)
    {
        simplePendulum.UpdateMass(mass);
    }

    public void UpdateEffectiveLength(float l)
    {
        simplePendulum.UpdateL(l);
    }

    public void UpdateDrag(float drag)
    {
        simplePendulum.UpdateDrag(drag);
    }

    public void UpdateGravity(float gravity)
    {
        simplePendulum.UpdateG(gravity);
    }
}
