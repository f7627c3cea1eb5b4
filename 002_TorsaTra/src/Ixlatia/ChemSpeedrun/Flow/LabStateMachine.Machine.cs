/*
 * Walks a LabFlow's phases and their steps strictly in order, with one active step at a time.
 * Begin resets the counters and enters the first phase. From then on the flow moves forward only
 * through CompleteStep for the active step's id, or SkipStep for an optional step. Either call
 * moves to the next step, finishes the phase when its steps run out, and enters the next phase.
 * Entering calls the phase's or step's OnEnter before raising the matching event, and completion
 * calls OnComplete first in the same way. FlowCompleted fires once the last phase is passed.
 */
using System;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Flow {
public class LabStateMachine
{
    public LabFlow Flow { get; private set; }
    public LabPhase CurrentPhase { get; private set; }
    public LabStep CurrentStep { get; private set; }
    public bool IsFinished { get; private set; }

    public event Action<LabPhase> PhaseEntered, PhaseCompleted;
    public event Action<LabStep> StepEntered, StepCompleted;
    public event Action FlowCompleted;

    /// <summary>
    /// -1 means not started. _completedSteps counts both completed and skipped steps for Progress.
    /// </summary>
    private int _phaseIndex = -1, _stepIndex = -1, _completedSteps;

    public LabStateMachine(LabFlow flow) { Flow = flow; }

    /// <summary>
    /// Fraction of all steps done: 3 of 8 gives 0.375, and a flow with no steps reports 1.
    /// </summary>
    public float Progress {
        get {
            int total = Flow.TotalSteps;
            return total == 0 ? 1f : Mathf.Clamp01((float)_completedSteps / total);
        }
    }

    public void Begin() {
        _phaseIndex = -1; _stepIndex = -1; _completedSteps = 0; IsFinished = false;
        AdvancePhase();
    }

    public bool IsActive(string stepId) =>
        CurrentStep != null && CurrentStep.Id == stepId;

    public bool HasCompleted(string stepId) {
        var s = Flow.Find(stepId);
        return s != null && s.IsComplete;
    }

    /// <summary>
    /// Ids other than the active step are logged and refused with false, as is any call after the
    /// flow has finished.
    /// </summary>
    public bool CompleteStep(string stepId) {
        if (IsFinished) return false;
        if (CurrentStep == null || CurrentStep.Id != stepId) {
            Debug.LogWarning("[LabStateMachine] Ignored out-of-order completion of '" + stepId + "'. Active step is '" + (CurrentStep != null ? CurrentStep.Id : "<none>") + "'.");
            return false;
        }
        CurrentStep.IsComplete = true;
        _completedSteps++;
        CurrentStep.OnComplete?.Invoke();
        StepCompleted?.Invoke(CurrentStep);
        AdvanceStep();
        return true;
    }

    /// <summary>
    /// Only optional steps can be skipped. A skip counts toward Progress but calls neither the
    /// step's OnComplete nor StepCompleted.
    /// </summary>
    public void SkipStep() {
        if (CurrentStep == null || !CurrentStep.Optional) return;
        CurrentStep.IsComplete = true;
        _completedSteps++;
        AdvanceStep();
    }

    private void AdvanceStep() {
        _stepIndex++;
        if (CurrentPhase != null && _stepIndex < CurrentPhase.Steps.Count) {
            EnterStep(CurrentPhase.Steps[_stepIndex]);
        } else {
            if (CurrentPhase != null) {
                CurrentPhase.OnComplete?.Invoke();
                PhaseCompleted?.Invoke(CurrentPhase);
            }
            AdvancePhase();
        }
    }

    private void AdvancePhase() {
        _phaseIndex++;
        if (_phaseIndex >= Flow.Phases.Count) {
            CurrentPhase = null; CurrentStep = null; IsFinished = true;
            FlowCompleted?.Invoke();
            return;
        }
        CurrentPhase = Flow.Phases[_phaseIndex];
        CurrentPhase.OnEnter?.Invoke();
        PhaseEntered?.Invoke(CurrentPhase);
        _stepIndex = 0;
        // A phase with no steps still raises its enter events but never its completion events, and
        // the recursion moves straight on to the next phase.
        if (CurrentPhase.Steps.Count == 0) { AdvancePhase(); return; }
        EnterStep(CurrentPhase.Steps[0]);
    }

    private void EnterStep(LabStep step) {
        CurrentStep = step;
        step.OnEnter?.Invoke();
        StepEntered?.Invoke(step);
    }
}
}
