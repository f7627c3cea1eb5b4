/*
 * Physics section data with a camera index and transforms, and nothing to collect in InitData.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PhysicsSectionData : SectionData
{
    public int m_CameraIndex;
    public List<Transform> m_Transforms;

    public override void InitData()
    {
    }
}
