/*
 * Shows one subsection transform at a time for submenu selections. Each selection also replays the
 * PlayableDirector found on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class NuronSubSections : SubSectionController
{
   [SerializeField] private List<Transform> m_SubsectionsTransforms = new List<Transform>();

   private Transform _currentSubTransform;
   private PlayableDirector m_PlayableDirector;
   
   protected override void Awake()
   {
      base.Awake();

      // The first entry is only recorded as current, not activated, so the first click deactivates
      // it whatever its state.
      if (m_SubsectionsTransforms.Count > 0)
      {
         _currentSubTransform = m_SubsectionsTransforms[0];
      }
      
      m_PlayableDirector = GetComponent<PlayableDirector>();
      
   }
   
   protected override void OnSubmenuButtonClicked(int index)
   {
      if (_currentSubTransform != null)
      {
         _currentSubTransform.gameObject.SetActive(false);
      }
      
      _currentSubTransform = m_SubsectionsTransforms[index];
      _currentSubTransform.gameObject.SetActive(true);
      
      m_PlayableDirector.Play();
   }
}
