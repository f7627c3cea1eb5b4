using UnityEngine;

public static class ScaleUtils
{
    /// <summary>
    /// 根據即時拉力大小動態改變 Transform 的 localScale
    /// </summary>
    /// <param name="target">要改變大小的物件 (你的鞭子/接球器)</param>
    /// <param name="baseScale">初始大小 (避免一直用 current scale 導致複利變大)</param>
    /// <param name="force">當前受到的力量 (pullTension)</param>
    /// <param name="maxForce">力的上限 (要跟 PullJoint 的 maxForce 對齊)</param>
    /// <param name="maxMultiplier">最大膨脹倍率 (例如 2.0 代表撐到最大時兩倍大)</param>
    /// <param name="smoothSpeed">縮放平滑度 (越大反應越快)</param>
    public static void LerpScaleByForce(Transform target, Vector3 baseScale, float force, float maxForce = 90f, float maxMultiplier = 4.5f, float smoothSpeed = 10f)
    {
        if (!target) return;

        // 計算當前進度 (0 ~ 1)，並防止超過 maxForce
        float clampedForce = Mathf.Clamp(force, 0f, maxForce);
        // A zero or negative maxForce gives progress 0, so the scale settles on baseScale.
        float progress = maxForce > 0 ? clampedForce / maxForce : 0f;

        // 根據進度算出目標倍率 (從 1.0 平滑過渡到 maxMultiplier)
        float targetMultiplier = Mathf.Lerp(1f, maxMultiplier, progress);

        // 計算出最終的目標 Vector3 大小
        Vector3 targetScaleVector = baseScale * targetMultiplier;

        // 平滑過渡 (拉越大 localScale 才漸漸膨脹，放開則漸漸恢復)
        float t = 1 - Mathf.Exp(-smoothSpeed * Time.deltaTime);
        // 1 − exp(−speed × dt) makes easing independent of frame rate; at speed 10 and dt 0.016 it
        // moves about 15% per frame.
        target.localScale = Vector3.Lerp(target.localScale, targetScaleVector, t);
    }
}
