using UnityEngine;
using UnityEngine.SceneManagement;

namespace Guides
{
    /// <summary>
    /// Finds a guide's target by its name in a scene, without touching that scene.
    ///
    /// <para>
    /// An active <see cref="RectTransform"/> matches when its GameObject name equals the target
    /// name or when it carries a <see cref="GuideTarget"/> with that id. Inactive objects and
    /// everything beneath them are skipped.
    /// </para>
    /// </summary>
    public static class GuideTargets
    {
        /// <summary>
        /// Searches <paramref name="scene"/> for <paramref name="targetName"/>, ignoring the root
        /// <paramref name="skipRoot"/> and everything under it.
        /// </summary>
        public static bool TryFind(Scene scene, string targetName, Transform skipRoot, out RectTransform target)
        {
            target = null;
            if (string.IsNullOrEmpty(targetName)) return false;

            // The first match in root order and depth-first order wins, so a duplicate name later
            // in the scene is never returned.
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Skips only a root that is exactly skipRoot; if skipRoot sits deeper in the
                // hierarchy, its subtree is still searched.
                if (root.transform == skipRoot) continue;

                target = Search(root.transform, targetName);
                if (target != null) return true;
            }

            return false;
        }

        private static bool Matches(Transform node, string targetName)
            => node.name == targetName
            || (node.TryGetComponent(out GuideTarget tag) && tag.Id == targetName);

        private static RectTransform Search(Transform node, string targetName)
        {
            // An inactive object cuts off its whole subtree, because its children cannot be
            // visible either.
            if (!node.gameObject.activeSelf) return null;

            // A match on a plain Transform is passed over, and the search continues into its
            // children.
            if (node is RectTransform rect && Matches(node, targetName)) return rect;

            for (int i = 0; i < node.childCount; i++)
            {
                RectTransform found = Search(node.GetChild(i), targetName);
                if (found != null) return found;
            }

            return null;
        }
    }
}
