/*
 * Marks the weight as dropped on its first hit with an object named busket or WeightBMesh.002,
 * raises OnCollideWithBusket, parents the weight to that object and makes its Rigidbody kinematic.
 */
using System;
using UnityEngine;

public partial class WeightController : MonoBehaviour
{
    public void OnCollisionEnter(Collision collision)
    {
        if(!isDropped && (collision.gameObject.name == "busket" || collision.gameObject.name == "WeightBMesh.002"))
        {
            isDropped = true;
            OnCollideWithBusket?.Invoke(true);
            
            gameObject.transform.parent = collision.gameObject.transform;

            GetComponent<Rigidbody>().isKinematic = true;
        }
    }


}
