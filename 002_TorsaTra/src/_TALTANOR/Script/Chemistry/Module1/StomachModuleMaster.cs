using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Chemistry.Module1;

namespace _TALTANOR.Script.Chemistry.Module1
{
    /// <summary>
    /// Wires the reset button and returns the stomach and all tablets to their start.
    /// </summary>
    public class StomachModuleMaster : MonoBehaviour
    {
        public StomachController stomachController;
        public AntacidDragDrop antacidTablet;
        public AntacidDragDrop antacidTablet1;
        public AntacidDragDrop antacidTablet2;

        public Button btnReset;

        void Start()
        {
            // Add reset listener
            if (btnReset)
            {
                // Removing the listeners first keeps a re-run Start from adding a duplicate reset
                // handler.
                btnReset.onClick.RemoveAllListeners();
                btnReset.onClick.AddListener(ResetSimulation);
            }
        }

        /// <summary>
        /// A reset on disable means the module reopens in its acidic start.
        /// </summary>
        void OnDisable()
        {
            ResetSimulation();
        }

        public void ResetSimulation()
        {
            // 1. Reset the Stomach visual & state
            if (stomachController != null)
            {
                stomachController.SetAcidicState();
            }

            // 2. Reset the Tablet position & state
            if (antacidTablet != null)
            {
                antacidTablet.ResetTablet();
            }

            // 2.5. Reset the Tablet 1 position & state
            if (antacidTablet1 != null)
            {
                antacidTablet1.ResetTablet();
            }

            // 2.6. Reset the Tablet 2 position & state
            if (antacidTablet2 != null)
            {
                antacidTablet2.ResetTablet();
            }

            // 3. Reset every other tablet in the scene, including inactive ones
            foreach (var drag in FindObjectsOfType<AntacidDragDrop>(true))
            {
                if (drag != null)
                {
                    drag.ResetTablet();
                }
            }
        }
    }
}
