/*
 * On enable, fetches the Dragger from dragObj and stores it.
 */
using UnityEngine;

public class SyringeController : MonoBehaviour
{
    Dragger dragger;

    public GameObject dragObj;

    void OnEnable()
    {
        dragger = dragObj.GetComponent<Dragger>();
    }
}
