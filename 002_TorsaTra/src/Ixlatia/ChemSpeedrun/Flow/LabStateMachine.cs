/*
 * Declarative model of a lab run. A LabFlow is built with chained Phase and Step calls, each Step
 * attaching to the most recent Phase through a private cursor, and the finished flow is handed to
 * a LabStateMachine. LabStep and LabPhase hold ids, localization keys and optional enter/complete
 * callbacks. Completion is stored per step, and a phase derives its own completion from its
 * required steps.
 */
using System;
using System.Collections.Generic;

namespace Ixlatia.ChemSpeedrun.Flow
{
    public class LabStep
    {
        public string Id;
        public string PromptKey;
        public bool Optional;
        public bool Silent;
        public Action OnEnter;
        public Action OnComplete;
        /// <summary>
        /// The setter is internal, so only code in this assembly can mark a step complete.
        /// </summary>
        public bool IsComplete { get; internal set; }
        public LabPhase Phase { get; internal set; }
    }

    public class LabPhase
    {
        public string Id;
        public string TitleKey;
        public string SubtitleKey;
        public Action OnEnter;
        public Action OnComplete;
        public readonly List<LabStep> Steps = new List<LabStep>();
        /// <summary>
        /// Optional steps never block a phase. A phase with no steps, or with only optional steps,
        /// reports complete immediately.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                for (int i = 0; i < Steps.Count; i++)
                {
                    if (!Steps[i].IsComplete && !Steps[i].Optional) { return false; }
                }
                return true;
            }
        }
    }

    public class LabFlow
    {
        public readonly List<LabPhase> Phases = new List<LabPhase>();
        public readonly string ModuleId;
        private LabPhase _cursor;

        public LabFlow(string moduleId) { ModuleId = moduleId; }

        /// <summary>
        /// Each call starts a new phase and moves the cursor there, so later Step calls attach to
        /// it. Phase ids are not checked for duplicates.
        /// </summary>
        public LabFlow Phase(string id, string titleKey, string subtitleKey = null, Action onEnter = null, Action onComplete = null)
        {
            _cursor = new LabPhase { Id = id, TitleKey = titleKey, SubtitleKey = subtitleKey, OnEnter = onEnter, OnComplete = onComplete };
            Phases.Add(_cursor);
            return this;
        }

        /// <summary>
        /// Step ids are not checked for uniqueness. Find returns the first match in phase-then-step
        /// order, so a later step with a duplicate id cannot be reached through Find.
        /// </summary>
        public LabFlow Step(string id, string promptKey = null, Action onEnter = null, Action onComplete = null, bool optional = false, bool silent = false)
        {
            if (_cursor == null) { throw new InvalidOperationException("LabFlow.Step called before any Phase. Declare a Phase first."); }
            var step = new LabStep { Id = id, PromptKey = promptKey, Optional = optional, Silent = silent, OnEnter = onEnter, OnComplete = onComplete, Phase = _cursor };
            _cursor.Steps.Add(step);
            return this;
        }

        public LabStep Find(string stepId)
        {
            for (int p = 0; p < Phases.Count; p++)
            {
                var list = Phases[p].Steps;
                for (int s = 0; s < list.Count; s++)
                {
                    if (list[s].Id == stepId) { return list[s]; }
                }
            }
            return null;
        }

        /// <summary>
        /// Counts optional steps too. Phases of 3 and 2 steps, one of them optional, give 5.
        /// </summary>
        public int TotalSteps { get { int n = 0; for (int i = 0; i < Phases.Count; i++) { n += Phases[i].Steps.Count; } return n; } }
    }
}
