/*
 * Draws the four strokes of a Carnot cycle in order while a timeline plays alongside. Each phase
 * raises OnPhaseChange, then copies its list of transforms' local positions into its LineRenderer
 * one point per delay. Between phases it shows the finished phase's arrow and the next corner
 * point, then waits. ResetSimulation stops every coroutine, rewinds the timeline, empties the
 * lines and hides points and arrows. StartSimulation calls it first, so a restart in the middle of
 * a run begins clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class CarnotCycleController : MonoBehaviour
{
    public PlayableDirector playableDirector;

    public string step1IsothermalExpansion;
    public string step2AdiabaticExpansion;

    public string step3IsothermalCompression;
    public string step4AdiabaticCompression;


    public string heatEngineDefinition;
    public string carnotEngineDefinition;
    public string carnotCycleDefinition;

    public LineRenderer step1LineRenderer;
    public LineRenderer step2LineRenderer;
    public LineRenderer step3LineRenderer;
    public LineRenderer step4LineRenderer;

    /// <summary>
    /// A phase lasts its point count times its delay; for example, 16 points at 0.3125 s take 5 s.
    /// </summary>
    public float step1PointsTraverseDelay = 0.3125f;
    public float step2PointsTraverseDelay = 0.3125f;
    public float step3PointsTraverseDelay = 0.3125f;
    public float step4PointsTraverseDelay = 0.3125f;

    public List<Transform> step1Points;
    public List<Transform> step2Points;
    public List<Transform> step3Points;
    public List<Transform> step4Points;

    public GameObject point1GO;
    public GameObject point2GO;
    public GameObject point3GO;
    public GameObject point4GO;

    public float point2Delay = 0.55f;
    public float point3Delay = 0.55f;
    public float point4Delay = 0.55f;

    public GameObject arrow1GO;
    public GameObject arrow2GO;
    public GameObject arrow3GO;
    public GameObject arrow4GO;

    public enum Phase
    {
        One,
        Two,
        Three,
        Four
    }

    /// <summary>
    /// Raised at the start of each phase, before its first point is drawn.
    /// </summary>
    public event Action<Phase> OnPhaseChange;

    void OnEnable()
    {
        // Every enable begins from the empty state; playback starts only through StartSimulation.
        ResetSimulation();
    }

    public void StartSimulation()
    {
        ResetSimulation();
        // The timeline and the drawing coroutine run independently; only the delays keep them in
        // step.
        playableDirector.Play();
        StartCoroutine(StartCarnotCycle());
    }

    private IEnumerator StartCarnotCycle()
    {
        point1GO.SetActive(true);

        // Yielding the nested coroutine waits for the phase to finish. Because it is started on
        // this MonoBehaviour, StopAllCoroutines in ResetSimulation stops it too.
        yield return StartCoroutine(StartPhase1());

        arrow1GO.SetActive(true); // Show arrow 1 after phase 1
        point2GO.SetActive(true);

        yield return new WaitForSeconds(point2Delay);

        yield return StartCoroutine(StartPhase2());

        arrow2GO.SetActive(true); // Show arrow 2 after phase 2
        point3GO.SetActive(true);

        yield return new WaitForSeconds(point3Delay);

        yield return StartCoroutine(StartPhase3());

        arrow3GO.SetActive(true); // Show arrow 3 after phase 3
        point4GO.SetActive(true);

        yield return new WaitForSeconds(point4Delay);

        yield return StartCoroutine(StartPhase4());

        arrow4GO.SetActive(true); // Show arrow 4 after phase 4
    }

    private IEnumerator StartPhase4()
    {
        OnPhaseChange?.Invoke(Phase.Four);
        for (int i = 0; i < step4Points.Count; i++)
        {
            // Growing positionCount before SetPosition(i) relies on ResetSimulation having set the
            // count to 0.
            step4LineRenderer.positionCount++;
            step4LineRenderer.SetPosition(i, step4Points[i].localPosition);
            yield return new WaitForSeconds(step4PointsTraverseDelay);
        }
    }

    private IEnumerator StartPhase3()
    {
        OnPhaseChange?.Invoke(Phase.Three);
        for (int i = 0; i < step3Points.Count; i++)
        {
            step3LineRenderer.positionCount++;
            step3LineRenderer.SetPosition(i, step3Points[i].localPosition);
            yield return new WaitForSeconds(step3PointsTraverseDelay);
        }
    }

    private IEnumerator StartPhase2()
    {
        OnPhaseChange?.Invoke(Phase.Two);
        for (int i = 0; i < step2Points.Count; i++)
        {
            step2LineRenderer.positionCount++;
            step2LineRenderer.SetPosition(i, step2Points[i].localPosition);
            yield return new WaitForSeconds(step2PointsTraverseDelay);
        }
    }

    private IEnumerator StartPhase1()
    {
        OnPhaseChange?.Invoke(Phase.One);
        for (int i = 0; i < step1Points.Count; i++)
        {
            step1LineRenderer.positionCount++;
            step1LineRenderer.SetPosition(i, step1Points[i].localPosition);
            yield return new WaitForSeconds(step1PointsTraverseDelay);
        }
    }

    public void ResetSimulation()
    {
        StopAllCoroutines();
        // Rewinds to time 0, stops, then evaluates once so bound objects take their time-0 pose
        // instead of staying where playback left them.
        playableDirector.time = 0;
        playableDirector.Stop();
        playableDirector.Evaluate();
        step1LineRenderer.positionCount = 0;
        step2LineRenderer.positionCount = 0;
        step3LineRenderer.positionCount = 0;
        step4LineRenderer.positionCount = 0;

        // Everything shown during the cycle is hidden again; StartCarnotCycle shows each item in
        // turn.
        point1GO.SetActive(false);
        point2GO.SetActive(false);
        point3GO.SetActive(false);
        point4GO.SetActive(false);

        arrow1GO.SetActive(false);
        arrow2GO.SetActive(false);
        arrow3GO.SetActive(false);
        arrow4GO.SetActive(false);
    }

}
