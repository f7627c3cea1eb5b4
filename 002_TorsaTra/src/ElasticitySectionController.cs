/*
 * Holds definition texts and adjusts the SpringJoint on springGO, which is fetched on enable:
 * resetting sets the spring to 5000, and UpdateBreakForce sets the force at which the joint
 * breaks.
 */
using UnityEngine;

public class ElasticitySectionController : MonoBehaviour
{
    public string elasticityDefinition;
    public string fullyElasticDefinition;
    public string elasticLimitDefinition;

    public GameObject springGO;
    SpringJoint springJoint;

    void OnEnable()
    {
        springJoint = springGO.GetComponent<SpringJoint>();    
    }

    public void ResetElasticity()
    {
        springJoint.spring = 5000;
    }

    public void UpdateBreakForce(float force)
    {
        springJoint.breakForce = force;
    }
}
