/*
 * Shows electrons falling into the nucleus. While start is set, every Electron-tagged object found
 * at enable moves toward the nucleus each frame. Each collision report is counted; on the
 * totalElectron-th report the motion stops, and after animationDelay seconds every electron
 * returns to its position at enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DrawbacksOfRutherfordModel : MonoBehaviour
{
    [SerializeField] NucleusCenter nucleusCenter;
    /// <summary>
    /// Parallel to electronsInitPosition: index i in both lists refers to the same electron.
    /// </summary>
    List<GameObject> electrons = new List<GameObject>();
    List<Vector3> electronsInitPosition = new List<Vector3>();
    public int totalElectron = 6;
    public bool start;
    private int count = 0;
    [SerializeField] private float animationDelay = 2f;
    [SerializeField] private float moveSpeed = 1f;

   
    private void Update()
    {
        if (start)
        {
            MoveToNucleus();
        }
    }

    private void OnEnable()
    {
        nucleusCenter.OnCollide += OnCollistionBetweenNucleusAndElectron;
        foreach (GameObject electron in GameObject.FindGameObjectsWithTag("Electron"))
        {
          electrons.Add(electron);
          electronsInitPosition.Add(electron.transform.position);
        }
    }

    private void MoveToNucleus()
    {
        float step = moveSpeed * Time.deltaTime;

        foreach (GameObject electron in electrons)
        { 
            electron.transform.position = Vector3.MoveTowards(electron.transform.position, nucleusCenter.gameObject.transform.position, step);
        }
    }

    private void OnCollistionBetweenNucleusAndElectron(bool collide)
    {
        // The argument is ignored and every report counts. The counter resets so the next run
        // starts from zero, and start stays false until something sets it again.
        count++;
        if(count == totalElectron)
        {
            count = 0;
            start = false;
            StartCoroutine(AnimateDrawback());
        }
    }

    private void OnDisable()
    {
      nucleusCenter.OnCollide -= OnCollistionBetweenNucleusAndElectron;
        // Clearing both lists lets the next enable collect the electrons again, without
        // duplicates, and record their positions at that moment.
        electrons.Clear();
        electronsInitPosition.Clear();
    }

    public IEnumerator AnimateDrawback()
    {
        yield return new WaitForSeconds(animationDelay);
        ResetElectronsPosition();
    }

    private void ResetElectronsPosition()
    {
        for (int i = 0; i < electrons.Count; i++)
        {
            electrons[i].transform.position = electronsInitPosition[i];
        }
    }
}
