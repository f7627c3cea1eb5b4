/*
 * Holds a biology section's camera index and scene transforms. InitData scans those transforms and
 * collects their camera panner, label controllers and material controllers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.NewInputSystem;

[Serializable]
public class BiologySectionData : SectionData
{
    public int m_CameraIndex;
    public List<Transform> m_Transforms;
    public readonly List<SectionLabelController> LabelControllers = new();
    public readonly List<MaterialController> MaterialControllers = new();
    public CameraPanner cameraPanner { get; private set; }

    public override void InitData()
    {
        foreach (var _transform in m_Transforms)
        {
            // If several transforms carry a CameraPanner, the last one in list order is kept.
            if (_transform.TryGetComponent(out CameraPanner _cameraPanner))
            {
                cameraPanner = _cameraPanner;
            }

            if (_transform.TryGetComponent(out SectionLabelController _sectionLabelController))
            {
                LabelControllers.Add(_sectionLabelController);
            }

            if (_transform.TryGetComponent(out MaterialController _materialController))
            {
                // Materials are gathered before the controller is stored, so every entry in
                // MaterialControllers has already run GetAllMaterials.
                _materialController.GetAllMaterials();
                MaterialControllers.Add(_materialController);
            }
        }
    }
}
