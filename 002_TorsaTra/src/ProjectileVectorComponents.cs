/*
 * Turns the controller's velocity events into a vector display. Each arrow's first child is
 * stretched along local z to the reported value, and the Arrow component then refreshes its head.
 * Theta tilts the total-velocity arrow about x and sets the angle image's fill, while speed also
 * resizes that image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectileVectorComponents : MonoBehaviour
{
    public Transform parent;
    public GameObject vXY;
    public GameObject vX;
    public GameObject vY;
    public Image angleImage;
    public ProjectileMotionGraph1Controller controller;

    private GameObject vXYBody;
    private GameObject vXBody;
    private GameObject vYBody;

    void OnEnable()
    {
        this.transform.parent = parent;

        vXYBody = vXY.transform.GetChild(0).gameObject;
        vXBody = vX.transform.GetChild(0).gameObject;
        vYBody = vY.transform.GetChild(0).gameObject;

        controller.OnVChange += (float v) =>
        {
            vXYBody.transform.localScale = new Vector3(vXYBody.transform.localScale.x, vXYBody.transform.localScale.y, v);
            UpdateImageRadius(v);
            vXY.GetComponent<Arrow>().UpdateHeadPosition();
        };

        controller.OnVxChange += (float v) =>
        {
            vXBody.transform.localScale = new Vector3(vXBody.transform.localScale.x, vXBody.transform.localScale.y, v);
            vX.GetComponent<Arrow>().UpdateHeadPosition();
        };

        controller.OnVyChange += (float y) =>
        {
            vYBody.transform.localScale = new Vector3(vYBody.transform.localScale.x, vYBody.transform.localScale.y, y);
            vY.GetComponent<Arrow>().UpdateHeadPosition();
        };

        controller.OnThetaChange += (float theta) =>
        {
            vXY.transform.localRotation = Quaternion.Euler(-theta, 0, 0);
            // theta / 90 / 4 equals theta / 360, so 45° fills one eighth of the image.
            angleImage.fillAmount = theta / 90f / 4;
        };
    }

    private void UpdateImageRadius(float v)
    {
        var rectTransform = angleImage.GetComponent<RectTransform>();
        // The side is v / 4 clamped to 0..5, times 100: v 10 gives 250 by 250, and any v of 20 or
        // more gives 500.
        var normalizedWidth = Mathf.Clamp(v / 4, 0f, 5f) * 100f;
        rectTransform.sizeDelta = new Vector2(normalizedWidth, normalizedWidth);
    }
}
