/*
 * Holds one group of subsection transforms. Initialisation caches the label and material
 * controllers found on those transforms so that a toggle controller can fade the whole group
 * together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BiologySubSectionData: SubSectionData
{
     public List<Transform> m_Transforms;

     public readonly List<SectionLabelController> LabelControllers = new();
     public readonly List<SubSectionMatarialController> SubSectionMatarialControllers = new();

     /// <summary>
     /// Only components on each listed transform itself are picked up, not those on its children.
     /// The lists are never cleared, so calling this twice adds duplicates.
     /// </summary>
     public override void SubSectionInitData()
     {
         foreach (Transform subSectionTransform in m_Transforms)
         {
             if (subSectionTransform.TryGetComponent(out SectionLabelController sectionLabelController))
             {
                 LabelControllers.Add(sectionLabelController);
             }
             
             if (subSectionTransform.TryGetComponent(out SubSectionMatarialController subSectionMatarialController))
             {
                 subSectionMatarialController.GetAllSubSectionsMatarial();
                 SubSectionMatarialControllers.Add(subSectionMatarialController);
             }
         }
     }
}
