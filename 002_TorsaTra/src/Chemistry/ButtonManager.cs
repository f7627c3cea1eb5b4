using UnityEngine;
using UnityEngine.UI; // Required for Button
using System;
using System.Collections.Generic;
using System.Reflection; // Required for MethodInfo

namespace Chemistry
{
    /// <summary>
    /// Wires buttons to methods by name at start, so renaming a target method breaks the binding
    /// with no compile error.
    /// </summary>
    public class ButtonManager : MonoBehaviour
    {
        [Serializable]
        public class ButtonAssignment
        {
            public Button button;
            public GameObject targetGameObject;
            public string methodName;
        }
        // Holds all button-method bindings
        public List<ButtonAssignment> assignments;


        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            foreach (var assignment in assignments)
            {
                // Incomplete entries are skipped without a warning.
                if (assignment.button == null || assignment.targetGameObject == null || string.IsNullOrEmpty(assignment.methodName))
                {
                    continue;
                }

                // Look for any component on the GameObject that has the method
                MonoBehaviour[] components = assignment.targetGameObject.GetComponents<MonoBehaviour>();

                foreach (var comp in components)
                {

                    // GetMethod finds only public methods and throws if a name has several public
                    // overloads.
                    MethodInfo method = comp.GetType().GetMethod(assignment.methodName);
                    
                    // Only parameterless methods fit UnityAction; components without a fit are
                    // passed over, and nothing is logged when none match.
                    if (method != null && method.GetParameters().Length == 0)
                    {
                        UnityEngine.Events.UnityAction action = Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), comp, method.Name) as UnityEngine.Events.UnityAction;

                        if (action != null)
                        {
                            assignment.button.onClick.AddListener(action);
                            Debug.Log($"Bound {assignment.methodName} to {assignment.button.name}");
                            // The first matching component wins; the rest on the same GameObject
                            // are ignored.
                            break; // Stop after binding to the first matching component
                        }
                        else
                        {
                            Debug.LogWarning($"Could not create delegate for method: {assignment.methodName}");
                            break;
                        }
                    }
                }
            }
        }
    }
}
