/*
 * Shows one group of scene objects at a time and tweens a Cinemachine camera's field of view to
 * the value stored with that group. Start hides every group. Each enable schedules group 0 to play
 * one second later through DOTween, and after that callers can switch groups with PlaySequence.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace PhysicsSubject
{
    public class NorthSouthPoleController : MonoBehaviour
    {
        public List<NorthSouthPoleData> mData = new List<NorthSouthPoleData>();
        public CinemachineVirtualCamera mVirtualCamera;

        private void Start()
        {
            CloseAll();
        }

        private void OnEnable()
        {
            // The delay also makes this run after Start's CloseAll on first enable, even though
            // OnEnable is called before Start.
            DOVirtual.DelayedCall(1, delegate
            {
                PlaySequence(0);
            });
        }

        public void CloseAll()
        {
            for (int i = 0; i < mData.Count; i++)
            {
                for (int j = 0; j < mData[i].mObjects.Count; j++)
                {
                    mData[i].mObjects[j].SetActive(false);
                }
            }
        }
        
        public void PlaySequence(int index)
        {
            CloseAll();
            
            for (int i = 0; i < mData[index].mObjects.Count; i++)
            {
                mData[index].mObjects[i].SetActive(true);
            }
            
            // Tweens from the current field of view to the group's value over 0.35 seconds,
            // writing each intermediate value into the lens.
            DOVirtual.Float(mVirtualCamera.m_Lens.FieldOfView, mData[index].mCameraVirtualCameraFOV, .35f, delegate(float value)
            {
                mVirtualCamera.m_Lens.FieldOfView = value;
            });
        }
    }

    /// <summary>
    /// Serializable, so entries can be edited as list items in the Inspector.
    /// </summary>
    [Serializable]
    public class NorthSouthPoleData
    {
        public int mCameraVirtualCameraFOV;
        public List<GameObject> mObjects = new List<GameObject>();
    }
}
