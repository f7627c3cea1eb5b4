/*
 * Shows the distance between two objects and logs the gravitational field strength each one
 * produces at the other, using masses typed into two input fields. Each frame, Update recomputes
 * these values and stretches a two-point line between the objects.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhysicsSubject
{
    public class GravitationalFieldController : MonoBehaviour
    {
        public Transform mBigObject;
        public Transform mSmallObject;
        public TMP_InputField mBigObjectMassInputField;
        public TMP_InputField mSmallObjectMassInputField;

        public LineRenderer mLineRenderer;
        public TextMeshProUGUI mRValueText;

        private float _bigObjectMass = 0;
        private float _smallObjectMass = 0;
        private const float gravitationalConstant = 6.674e-11f;
        // Start is called before the first frame update
        void Start()
        {
            mBigObjectMassInputField.onEndEdit.AddListener(delegate(string s)
            {
                // float.Parse reads with the current culture and throws on empty or non-numeric
                // text, leaving the stored mass unchanged.
                _bigObjectMass = float.Parse(s);
            });
            mSmallObjectMassInputField.onEndEdit.AddListener(delegate(string s)
            {
                _smallObjectMass = float.Parse(s);
            });
        }

        // Update is called once per frame
        void Update()
        {
            CalculateGravitationalField();
            // The line uses local positions, while the distance uses world positions.
            mLineRenderer.SetPosition(0,mBigObject.localPosition);
            mLineRenderer.SetPosition(1,mSmallObject.localPosition);
        }
        
        private void CalculateGravitationalField()
        {
            Vector3 relativePosition = mSmallObject.position - mBigObject.position;
            
            mRValueText.text = "r = " + Vector3.Distance(mBigObject.position, mSmallObject.position);
            float distance = relativePosition.magnitude;

            // At zero separation the r label is still updated, but no field is computed.
            if (distance == 0f) return;
            
            // Each field is G times the other object's mass scaled by 5,000,000, divided by r
            // squared; mass 10 at r = 2 gives 6.674e-11 * 5e7 / 4, about 8.34e-4, written only to
            // the log.
            float gField2 = gravitationalConstant * (_bigObjectMass * 5000000) / (distance * distance);
            float gField1 = gravitationalConstant * (_smallObjectMass *5000000) / (distance * distance);
            Debug.Log("Gravitational Field at Object 2 due to Object 1: " + gField2);
            Debug.Log("Gravitational Field at Object 1 due to Object 2: " + gField1);
        }
    }
}
