using UnityEngine;
namespace WellaLio.Chemistry{public class OrbitMarker:MonoBehaviour{public Transform center;public float angularSpeed=4f;void Update(){if(center==null)return;transform.RotateAround(center.position,Vector3.forward,angularSpeed*Time.deltaTime);} }}
