/*
 * Fills a TMP dropdown from a string array and shows only the GameObjects whose handler index
 * matches the selected option. Enabling rebuilds the options, selects option 0 and subscribes to
 * changes; disabling hides the objects and unsubscribes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace BIO_CHA_2
{
    public class DropdownBehavior : MonoBehaviour
    {
        [Header("Dropdown Component")]
        public TMP_Dropdown dropdown; // Reference to the TMP_Dropdown component
        
        [Header("Dropdown String")]
        public string[] data;
        
        public ItemHandler[] itemHandler;
        
        [Serializable]
        public class ItemHandler
        {
            public int dropDownIndex;
            public GameObject[] itemObject;
        }

        private void OnEnable()
        {
            PopulateDropdown();
            // The listener is added after this assignment, so any change event it raises is not
            // handled here; visibility for option 0 is set explicitly below.
            dropdown.value = 0;
            dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            UpdateObjectVisibility(0);
        }

        private void OnDisable()
        {
            DeactivateItemManager();
            // Removing the listener pairs with the AddListener in OnEnable, so re-enabling does
            // not register the handler twice.
            dropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }

        private void PopulateDropdown()
        {
            dropdown.ClearOptions(); // Clear existing options
            List<string> optionsList = new List<string>(data);
            dropdown.AddOptions(optionsList); // Add new options
        }

        private void DeactivateItemManager()
        {
            // Index -1 hides every object unless a handler's dropDownIndex is itself -1.
            UpdateObjectVisibility(-1);
        }
        
        private void OnDropdownValueChanged(int index)
        {
            UpdateObjectVisibility(index);
        }

        // Update the visibility of ItemObjects according to the dropdown selection
        private void UpdateObjectVisibility(int currentIndex)
        {
            foreach (var handler in itemHandler)
            {
                foreach (var gameObject in handler.itemObject)
                {
                    if (gameObject != null)
                    {
                        // A handler whose dropDownIndex matches no option leaves its objects
                        // hidden; an object listed under several handlers ends with the state set
                        // by the last one.
                        gameObject.SetActive(handler.dropDownIndex == currentIndex);    // Activate on certain index only
                    }
                }
            }
        }
        
    }
}
