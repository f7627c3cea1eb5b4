/*
 * Displays the distance between two objects and the Newtonian gravitational force between them,
 * recomputed every frame from masses entered in two input fields, and draws a line joining the
 * objects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhysicsSubject
{
    public class GravityMassController : MonoBehaviour
    {
        public Transform mObject1;
        public Transform mObject2;
        public LineRenderer mLineRenderer;
        public TextMeshProUGUI mRvalue;
        public TextMeshProUGUI mGravitationalConstant;

        public TMP_InputField mObject1MassInputField;
        public TMP_InputField mObject2MassInputField;

        /// <summary>
        /// These are public serialized fields, so they can be preset in the Inspector before any
        /// input is entered.
        /// </summary>
        public float mObject1MassValue;
        public float mObject2MassValue;
        
        
        private const float G = 6.6743e-11f;

        private void Start()
        {
            mObject1MassInputField.onEndEdit.AddListener(delegate(string s)
            {
                mObject1MassValue = float.Parse(s);
            });
            
            mObject2MassInputField.onEndEdit.AddListener(delegate(string s)
            {
                mObject2MassValue = float.Parse(s);
            });
        }

        void Update()
        {
            float r = CalculateDistance(mObject1.position, mObject2.position);
            // Masses are scaled by 1000 before use; masses 2 and 3 at r = 2 give 6.6743e-11 * 2000
            // * 3000 / 4, about 1.0e-4.
            float F = CalculateGravitationalForce(mObject1MassValue * 1000f, mObject2MassValue * 1000f, r);

            mRvalue.text = "r = " + r.ToString("0.00");
            mGravitationalConstant.text = "Gravitational Force = " + F.ToString();
            
            mLineRenderer.SetPosition(0,mObject1.localPosition);
            mLineRenderer.SetPosition(1,mObject2.localPosition);
        }

        private float CalculateDistance(Vector3 position1, Vector3 position2)
        {
            return Vector3.Distance(position1, position2);
        }

        private float CalculateGravitationalForce(float m1, float m2, float r)
        {
            // Returns 0 for coincident objects instead of dividing by zero.
            if (r == 0) return 0;
            return G * ((m1 * m2) / (r * r));
        }
        
       
    }
}
