/*
 * Holds a chemistry section's camera index and transforms. InitData scans the transforms for a
 * camera panner and label controllers, as the biology data does, but collects no materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.NewInputSystem;

[Serializable]
public class ChemistrySectionData : SectionData
{
    public int m_CameraIndex;
    public List<Transform> m_Transforms;
    public readonly List<SectionLabelController> LabelControllers = new List<SectionLabelController>();

    public CameraPanner cameraPanner { get; private set; }

    public override void InitData()
    {
        foreach (Transform _transform in m_Transforms)
        {
            // When several transforms carry a panner, the last one found is kept.
            if (_transform.TryGetComponent(out CameraPanner _cameraPanner))
            {
                cameraPanner = _cameraPanner;
            }

            if (_transform.TryGetComponent(out SectionLabelController _sectionLabelController))
            {
                LabelControllers.Add(_sectionLabelController);
            }
        }
    }
}
