/*
 * Start and Update are empty, so this component adds no behaviour.
 */
using UnityEngine;

public class InsideTheMine : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
