/*
 * Switches visibility from the current subsection transform to the one at the clicked submenu
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubSectionBIO : SubSectionController
{
   [SerializeField] private List<Transform> m_SubsectionsTransforms = new List<Transform>();

   private Transform _currentSubTransform;
   
   protected override void Awake()
   {
      base.Awake();

      // The first entry becomes current without being activated, so the first click hides it
      // regardless of its state.
      if (m_SubsectionsTransforms.Count > 0)
      {
         _currentSubTransform = m_SubsectionsTransforms[0];
      }
   }
   
   protected override void OnSubmenuButtonClicked(int index)
   {
      if (_currentSubTransform != null)
      {
         _currentSubTransform.gameObject.SetActive(false);
      }
      
      _currentSubTransform = m_SubsectionsTransforms[index];
      _currentSubTransform.gameObject.SetActive(true);
   }
}
