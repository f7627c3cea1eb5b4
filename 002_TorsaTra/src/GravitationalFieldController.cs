/*
 * Points Physics.gravity from sphere2 toward sphere1 with magnitude 9.81, recomputing it on Awake,
 * on enable and on each frame sphere1 is dragged, when the field object also moves to sphere1.
 */
using UnityEngine;

public class GravitationalFieldController : MonoBehaviour
{
    public GameObject sphere1GO;
    public GameObject sphere2GO;

    private EarthController earthController;
    
    public GameObject gravitationalField;
    void Awake()
    {
        ChangeGravityDirection();
    }

    private void OnEnable()
    {
        earthController = sphere1GO.GetComponent<EarthController>();

        earthController.OnDrag += UpdateGravity;

        ChangeGravityDirection();
    }

    private void UpdateGravity(bool obj)
    {
        if(obj == true)
        {
            gravitationalField.transform.position = sphere1GO.transform.position;
            ChangeGravityDirection();
        }        
    }

    private void ChangeGravityDirection()
    {
        // E.g. sphere1 at (0, 5, 0) and sphere2 at the origin give (0, 9.81, 0).
        Physics.gravity = (sphere1GO.transform.position - sphere2GO.transform.position).normalized * 9.81f;
    }
}
