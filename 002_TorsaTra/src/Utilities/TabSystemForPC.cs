/*
 * Gives a form keyboard navigation. Tab moves focus to the next input field in list order and
 * wraps after the last one, while Return or keypad Enter fires the login button's click listeners.
 * Selecting a field directly updates the stored index, so the next Tab continues from that field.
 */
using System.Collections.Generic; 
using TMPro; 
using UnityEngine; 
using UnityEngine.UI;


namespace Utilities 
{ 
    public class TabSystemForPC : MonoBehaviour 
    { 
        private int indexCounter; 
        
        [SerializeField] private List<TMP_InputField> inputFieldList; 
        [SerializeField] private Button loginButton; 
        // Start is called before the first frame update 
        void Start() 
        { 
            indexCounter = 0; 

            foreach (TMP_InputField field in inputFieldList) 
            { 
                field.onSelect.AddListener(str => SetManualActivation(field)); 
            } 
        } 
        
        //this method will set index position before shifting to next input field 
        private void SetManualActivation(TMP_InputField field) 
        { 
            for (int i = 0; i < inputFieldList.Count; i++) 
            { 
                // The list is scanned in full, so if a field is listed twice, the later index
                // wins.
                if (field == inputFieldList[i]) 
                { 
                    indexCounter = i; 
                } 
            } 
        } 
        
        // Update is called once per frame 
        void Update() 
        { 
            if (Input.GetKeyDown(KeyCode.Tab)) 
            { 
                indexCounter++; 
                // With three fields, Tab at index 2 gives 3, which wraps to 0.
                if (indexCounter >= inputFieldList.Count) 
                { 
                    indexCounter = 0; 
                } 
                
                inputFieldList[indexCounter].ActivateInputField(); 
            } 

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)) 
            { 
                if (loginButton != null) 
                { 
                    loginButton.onClick.Invoke(); 
                } 
            } 
        } 
    } 
}
