/*
 * Shows the energy-flow particle effect: the controller toggles its GameObject and asks it to play
 * both particle systems for a reaction type.
 */
using UnityEngine;

namespace WellaLio.Chemistry
{
    public class EnergyFlowUI : MonoBehaviour
    {
        public ParticleSystem leftParticles;
        public ParticleSystem rightParticles;

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// Endothermic and Exothermic both start the left and right particles. Any other type
        /// leaves them as they were.
        /// </summary>
        public void SetDirection(ReactionType type)
        {
            if (type == ReactionType.Endothermic)
            {
                leftParticles.Play();
                rightParticles.Play();
            }
            else if (type == ReactionType.Exothermic)
            {
                leftParticles.Play();
                rightParticles.Play();
            }
        }
    }
}
