/*
 * Runs the Joule heating scene each frame. While the bulb switch is lit, a temperature bar's x
 * scale and a temperature value ease toward their maximums; when it is off, they ease back toward
 * their minimums. Each new temperature goes to OnTempChanged. Other methods swap the thermometer
 * and graph views and remove or restore a middle point in a line's point list.
 */
using Chemistry;
using System;
using UnityEngine;
using Utilities;

public class Sec2JoulesHeatingEffectController : MonoBehaviour {
    public string definition;
    [SerializeField] Transform thermoMeter;
    [SerializeField] Transform graph;
    [SerializeField] Transform tempBarTransform;
    [SerializeField] Transform middlePointTransform;
    [SerializeField] BulbSwitch bulbSwitch;
    [SerializeField] MultiplePointsLineRenderar multiplePointsLineRenderar;
    [SerializeField] GraphController graphController;


    public float temptMinMaxTime = 5f;
    private float maxScale = 1.5f;
    private float minScale = 0.4f;
    private float maxTemp = 42.3f;
    private float minTemp = 20f;
    private float stopThreshold = 0.01f;

    public MultiplePointsLineRenderar MultiplePointsLineRenderar => multiplePointsLineRenderar;
    public GraphController GraphController => graphController;

    private float timeCounter;
    private float currentTemp;

    public Action<float> OnTempChanged;

    void Start() {
        // The temperature starts at minTemp, so a bulb already lit at start still warms up
        // gradually.
        timeCounter = temptMinMaxTime;
        currentTemp = minTemp;
    }

    void Update() {
        float targetScale = bulbSwitch.IsLightOn ? maxScale : minScale;

        float desiredTemp = bulbSwitch.IsLightOn ? maxTemp : minTemp;

        float curScale = tempBarTransform.localScale.x;

        // Lerp by Time.deltaTime only nears the target, so the bar snaps to it once within 0.01.
        // Temperature and timer still update on that frame.
        if (Mathf.Abs(curScale - targetScale) < stopThreshold) {
            Vector3 scale = tempBarTransform.localScale;
            scale.x = targetScale;
            tempBarTransform.localScale = scale;

            UpdateTemperature(desiredTemp);
            HandleTimer();

            return;
        }

        Vector3 newScale = tempBarTransform.localScale;
        // At deltaTime 0.02, a bar at 0.4 moves 2% of the way toward 1.5, to 0.422.
        newScale.x = Mathf.Lerp(curScale, targetScale, Time.deltaTime);
        tempBarTransform.localScale = newScale;

        UpdateTemperature(desiredTemp);

        HandleTimer();
    }

    private void UpdateTemperature(float desiredTemp) {
        // The temperature eases the same way but without a snap. From 20 toward 42.3 at deltaTime
        // 0.02, the first step gives 20.446, and the event fires every frame.
        float newTemp = Mathf.Lerp(currentTemp, desiredTemp, Time.deltaTime);

        currentTemp = newTemp;
        OnTempChanged?.Invoke(newTemp);
    }

    private void HandleTimer() {
        timeCounter -= Time.deltaTime;
        if (timeCounter <= 0f) {
            timeCounter = temptMinMaxTime;
        }
    }

    /// <summary>
    /// True shows the thermometer and hides the graph; false does the reverse.
    /// </summary>
    public void SetRespectiveGOActiveInactive(bool status) {
        thermoMeter.gameObject.SetActive(status);
        graph.gameObject.SetActive(!status);
    }

    int _lastRemovedIndex = -1;

    /// <summary>
    /// Removing stores the middle point's index. Restoring reinserts the point at that index while
    /// it lies within 0..Count, otherwise appends it, then forgets the index. Restoring a point
    /// that is already present does nothing.
    /// </summary>
    public void SetPoints(bool isRemovingPoints) {
        var currentList = multiplePointsLineRenderar.GetCurrentList();

        if (isRemovingPoints) {
            int index = currentList.IndexOf(middlePointTransform);
            if (index != -1) {
                _lastRemovedIndex = index;
                currentList.RemoveAt(index);
            }
        }
        else {
            if (!currentList.Contains(middlePointTransform)) {
                if (_lastRemovedIndex >= 0 && _lastRemovedIndex <= currentList.Count)
                    currentList.Insert(_lastRemovedIndex, middlePointTransform);
                else
                    currentList.Add(middlePointTransform);

                _lastRemovedIndex = -1;
            }
        }
    }





}
