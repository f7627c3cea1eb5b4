/*
 * Every LateUpdate shows the listed objects only while the Cinemachine camera's priority equals
 * 100, and disabling the component hides them all.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace BIO_CHA_2
{
    public class UIItemActivator : MonoBehaviour
    {
        public CinemachineCamera CamPriority;
        public GameObject[] itemObject;
        
        private void LateUpdate() {
            foreach (var item in itemObject)
            {
                // Any other priority value, higher or lower, hides them.
                item.SetActive(CamPriority.Priority == 100);
            }
        }

        private void OnDisable()
        {
            foreach (var item in itemObject)
            {
                item.SetActive(false);
            }
        }
    }
}
