/*
 * Runs a two-material mixing experiment. AddMaterial collects up to two ids and then starts a
 * coroutine. The coroutine waits, finds a recipe with those two materials in either order, shows
 * the energy-flow effect, animates the temperature from the recipe's start value to its end value,
 * and raises OnReactionCompleted. selectedMaterials and isRunning are the shared state, and
 * ResetExperiment is the only call that clears them for a new try.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// One pairing of two material ids with its result. The default temperatures fall from 30 to 26
    /// over the animation.
    /// </summary>
    [Serializable]
    public class ReactionRecipe
    {
        public string materialA;
        public string materialB;

        [Header("Result")]
        public string resultName;

        public ReactionType reactionType;

        [TextArea]
        public string explanation;

        [Header("Temperature")]
        public float startTemperature = 30f;
        public float endTemperature = 26f;
    }

    public class ExperimentController : MonoBehaviour
    {
        [Header("Recipes")]
        public List<ReactionRecipe> recipes = new List<ReactionRecipe>();

        [Header("UI References")]
        public TemperatureDashboardUI temperatureUI;
        public StepProgressUI stepUI;
        public EnergyFlowUI energyFlowUI;

        private List<string> selectedMaterials =
            new List<string>();

        private bool isRunning;

        public event Action<ReactionRecipe>
            OnReactionCompleted;

        void Start()
        {
            // Puts the step display, a 30-degree reading and the hidden effect into the same state
            // that ResetExperiment restores.
            stepUI.SetStep(0);
            temperatureUI.SetTemperatureInstant(30);
            energyFlowUI.SetActive(false);
        }

        public void AddMaterial(string materialId)
        {
            if (isRunning)
                return;

            // ইতিমধ্যে ২টো উপাদান দেওয়া হয়ে গেলে নতুন উপাদান যোগ করা যাবে না।
            if (selectedMaterials.Count >= 2)
                return;

            selectedMaterials.Add(materialId);

            // The step index follows the material count. Step 1 lights circles 0 and 1, and step 2
            // lights circles 0 to 2.
            if (selectedMaterials.Count == 1)
            {
                stepUI.SetStep(1);
            }

            if (selectedMaterials.Count == 2)
            {
                stepUI.SetStep(2);

                // StartCoroutine runs ProcessReaction up to its first yield at once, so isRunning
                // is already true when this call returns.
                StartCoroutine(ProcessReaction());
            }
        }

        // মিল থাকা বিক্রিয়া খুঁজে শক্তিপ্রবাহ দেখানো এবং temperature animate করা।

        IEnumerator ProcessReaction()
        {
            isRunning = true;

            yield return new WaitForSeconds(0.5f);
            // If no recipe matches, nothing is shown and both materials stay selected. Further
            // AddMaterial calls are then ignored until ResetExperiment.
            ReactionRecipe recipe = FindRecipe();
            if (recipe != null)
            {
                energyFlowUI.SetActive(true);

                energyFlowUI.SetDirection(recipe.reactionType);

                // Yielding the nested enumerator makes the completion event wait until the
                // three-second animation ends.
                yield return temperatureUI.AnimateTemperature(
                    recipe.startTemperature,
                    recipe.endTemperature,
                    3f
                );

                OnReactionCompleted?.Invoke(recipe);
            }

            isRunning = false;
        }

        /// <summary>
        /// Returns the first recipe in list order whose pair matches in either order, so A+B and
        /// B+A both match, and null when none does. It needs exactly two selected entries.
        /// </summary>
        ReactionRecipe FindRecipe()
        {
            foreach (var recipe in recipes)
            {
                if (
                    (selectedMaterials[0] == recipe.materialA &&
                     selectedMaterials[1] == recipe.materialB) ||
                    (selectedMaterials[0] == recipe.materialB &&
                     selectedMaterials[1] == recipe.materialA)
                )
                {
                    return recipe;
                }
            }

            return null;
        }

        public void ResetExperiment()
        {
            // Stopping coroutines first means an interrupted reaction never raises
            // OnReactionCompleted.
            StopAllCoroutines();

            selectedMaterials.Clear();
            isRunning = false;

            stepUI.SetStep(0);
            temperatureUI.SetTemperatureInstant(30f);
            energyFlowUI.SetActive(false);
        }
    }
}
