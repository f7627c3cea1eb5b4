using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    /// <summary>
    /// After a one-second delay, wires every child button: the last one in hierarchy order shows
    /// the note and all the others hide it.
    /// </summary>
    public class LastChildButtonBinder : MonoBehaviour
    {
        public Button lastButton;
        public GameObject Internal;
        RectTransform rectTransform;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            // The delay gives child buttons created at startup time to exist. Buttons added later
            // get no listener.
            StartCoroutine(AssignButton());
            // This is assigned after the coroutine has been started, but the first listener call
            // happens only after the one-second wait, so it is set by then.
            rectTransform = Internal.GetComponent<RectTransform>();
        }

        IEnumerator AssignButton()
        {
            yield return new WaitForSeconds(1);
            AssignButtons();
        } 


        void AssignButtons()
        {
            // Get all Button components in child objects
            Button[] childButtons = GetComponentsInChildren<Button>(true); // 'true' includes inactive objects

            if (childButtons.Length > 0)
            {
                for (int i = 0; i < childButtons.Length; i++)
                {
                    if (i < childButtons.Length - 1) // If this is NOT the last button
                    {
                        childButtons[i].onClick.AddListener(DisableNote);
                    }
                    else  // This IS the last button
                    {
                        lastButton = childButtons[childButtons.Length - 1]; // Store last button
                        lastButton.onClick.AddListener(EnableNote);
                    }
                }
           
            }
            else
            {
                Debug.LogWarning("No Buttons found in children!");
            }
        }

        void EnableNote()
        {
            Internal.SetActive(true);
        }

        void DisableNote()
        {
            Internal.SetActive(false);
            // The scale is reset to 1 each time the note is hidden.
            rectTransform.localScale = new Vector3(1, 1, 1);
        }
    }
}
