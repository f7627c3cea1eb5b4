/*
 * Shows one group of scene objects at a time and cross-fades between groups. InitSectionData
 * builds the section list, either from active SectionManagers under the chapter info manager or
 * from the serialized list, then hides every section and shows section 0. SetSection fades the
 * current section out and the chosen one in. Objects are only switched on or off by DOTween
 * delayed calls once each fade time has passed, and these calls ignore timeScale. The two tween
 * fields hold the single pending fade-in call and the single pending fade-out call, and both are
 * killed on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Script.Audio;
using UnityEngine;

namespace BIO_CHA_3
{
    public class BiologySequenceController : SequenceController
    {
        [SerializeField] private List<BiologySectionData> m_SectionData = new ();
        private BiologySectionData m_CurrentSectionData;
        private Tween m_FadeInTween;
        private Tween m_FadeOutTween;

        protected override void InitSectionData()
        {
            // When a Chapter Info Manager with the migration mediator enabled is
            // assigned, section data is rebuilt from its active SectionManagers
            // instead of the inline list.
            if (chapterInfoManager != null && chapterInfoManager.UseMigrationMediator)
            {
                // The mediator path replaces any hand-authored list completely, so inline entries
                // are ignored whenever the mediator is enabled.
                m_SectionData = BuildSectionDataFromSectionManagers();
                if (m_SectionData.Count == 0)
                    Debug.LogError($"[BiologySequenceController] Migration mediator is enabled on '{chapterInfoManager.name}' but no active SectionManager sections were found under it. Run the Section Manager Sync tool, or check isActive on each SectionManager.", this);
            }
            else if (chapterInfoManager == null && m_SectionData.Count == 0)
            {
                Debug.LogWarning("[BiologySequenceController] No Chapter Info Manager reference assigned and no hand-authored section data — nothing will activate. If this chapter uses the decentralized system, assign the Chapter Info Manager reference in the Inspector.", this);
            }

            // Disable all objects in all sections upon scene loading
            for (int i = 0; i < m_SectionData.Count; i++)
            {
                var dataEntry = m_SectionData[i];
                // Removing null and destroyed entries here means the later loops over m_Transforms
                // mostly meet live objects.
                dataEntry.m_Transforms.RemoveAll(trans => trans == null);
                // This overwrites any camera index copied from a SectionManager, so each camera
                // index always equals the entry's position in the list.
                dataEntry.m_CameraIndex = i;
                dataEntry.InitData();
                SetTransformsActive(dataEntry, false);
            }

            // Activate by default the first section on scene load
            if (m_SectionData.Count > 0)
                SetSection(0);
        }

        /// <summary>
        /// Converts active SectionManagers into BiologySectionData entries, in
        /// their collected order, copying each source's transforms, camera index
        /// and timings.
        /// </summary>
        private List<BiologySectionData> BuildSectionDataFromSectionManagers()
        {
            var result = new List<BiologySectionData>();

            foreach (var section in SectionManager.CollectActiveOrdered(chapterInfoManager.transform))
            {
                // Each entry gets its own copy of the transform list, so the null removal in
                // InitSectionData does not alter the SectionManager's list.
                var data = new BiologySectionData
                {
                    m_Transforms = new List<Transform>(section.m_Transforms),
                    m_CameraIndex = section.m_CameraIndex,
                    DeactivationTime = section.DeactivationTime,
                    ActivationTime = section.ActivationTime
                };

                // Hand the resulting fade times back to the source section.
                section.SetFadeTimes(FadeInTime(data), FadeOutTime(data));

                result.Add(data);
            }

            return result;
        }

        protected override void SetSection(int sectionIndex)
        {
            if (sectionIndex < 0 || sectionIndex >= m_SectionData.Count)
            {
                Debug.LogWarning($"[{nameof(BiologySequenceController)}] Invalid section index: {sectionIndex}", this);
                return;
            }

            BiologySectionData newData = m_SectionData[sectionIndex];

            // The comparison is by reference, so selecting the section that is already shown does
            // nothing: no fade, no event and no sound.
            if (m_CurrentSectionData == newData)
                return;

            bool isInitialActivation = (m_CurrentSectionData == null);

            // Announce the transition and how long it will take.
            AnnounceTransition(Mathf.Max(isInitialActivation ? 0f : FadeOutTime(m_CurrentSectionData),
                                         FadeInTime(newData)));

            // The fade-out runs before m_CurrentSectionData is replaced, because
            // DisableCurrentSection and HideSubMenus read that field.
            if (m_CurrentSectionData != null)
                DisableCurrentSection();

            m_CurrentSectionData = newData;

            // The new camera index is raised before the fade-in starts. The section's objects only
            // switch on after its fade-in time.
            InvokeOnSectionChanged(m_CurrentSectionData.m_CameraIndex);
            EnableNewSection();

            // A real switch, not the initial activation of the first section.
            if (!isInitialActivation && AudioManager.Instance != null)
                AudioManager.Instance.PlaySfx(SoundType.MenuSwitch);
        }

        protected override void EnableNewSection()
        {
            FadeInSection(m_CurrentSectionData);
        }

        protected override void DisableCurrentSection()
        {
            FadeOutSection(m_CurrentSectionData);

            // Auto-hide all sub-menus when switching sections
            HideSubMenus(m_CurrentSectionData);
        }

        /// <summary>
        /// Any transform may carry either controller, both or neither, and each one is checked on
        /// its own.
        /// </summary>
        private static void HideSubMenus(BiologySectionData sectionData)
        {
            foreach (Transform trans in sectionData.m_Transforms)
            {
                if (trans == null) continue;

                if (trans.TryGetComponent(out SubSectionController subController) && subController.SubMenu != null)
                    subController.SubMenu.Hide();

                if (trans.TryGetComponent(out ToggleSubsectionController toggleController) && toggleController.SubMenuToggleControll != null)
                    toggleController.SubMenuToggleControll.Hide();
            }
        }

        private void FadeInSection(BiologySectionData sectionData)
        {
            float fadeInTime = FadeInTime(sectionData);

            foreach (SectionLabelController labelController in sectionData.LabelControllers)
                labelController.ActivateAllLabels(fadeInTime);

            foreach (MaterialController materialController in sectionData.MaterialControllers)
                materialController.ActivateAllRenderers(fadeInTime);

            // Killing the pending call drops its callback. After a quick switch, the previously
            // requested section therefore never activates its objects or reports ready.
            m_FadeInTween?.Kill();
            m_FadeInTween = DOVirtual.DelayedCall(fadeInTime, () =>
            {
                // Objects switch on only after the label and material fades have had fadeInTime to
                // run.
                SetTransformsActive(sectionData, true);
                InvokeOnSectionReady();
            }, ignoreTimeScale: true);
        }

        private void FadeOutSection(BiologySectionData sectionData)
        {
            float fadeOutTime = FadeOutTime(sectionData);

            foreach (SectionLabelController labelController in sectionData.LabelControllers)
                labelController.FadeAllLabels(fadeOutTime);

            foreach (MaterialController materialController in sectionData.MaterialControllers)
            {
                materialController.DissolveMeshRenderers(fadeOutTime);
                materialController.DissolveLineRenderers();
            }

            // Unlike the fade-in, a pending fade-out is completed with its callback. The earlier
            // section is therefore still deactivated and its camera reset before a new fade-out is
            // scheduled.
            if (m_FadeOutTween.IsActive()) m_FadeOutTween.Complete(true);
            m_FadeOutTween = DOVirtual.DelayedCall(fadeOutTime, () =>
            {
                SetTransformsActive(sectionData, false);
                sectionData.cameraPanner.ResetCamera();
            }, ignoreTimeScale: true);
        }

        private static void SetTransformsActive(BiologySectionData sectionData, bool isActive)
        {
            // The Unity bool conversion skips null and destroyed transforms.
            foreach (Transform trans in sectionData.m_Transforms.Where(trans => trans))
                trans.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Killing both tweens stops the delayed callbacks from touching objects after this
        /// controller is gone.
        /// </summary>
        void OnDestroy()
        {
            m_FadeInTween?.Kill();
            m_FadeOutTween?.Kill();
        }
    }

}
