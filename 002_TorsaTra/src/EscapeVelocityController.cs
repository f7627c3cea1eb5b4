/*
 * Runs a launch simulation. A button click reads a force from the input field and pushes the
 * rigidbody upward, while Update shows its absolute vertical speed every frame. Enabling the
 * component puts the rigidbody back at its Awake position with zero velocity.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EscapeVelocityController : MonoBehaviour
{
    [SerializeField] private float m_LaunchForce = 5f;
    [SerializeField] private float m_Factor = 0.001f;
    [SerializeField] private Rigidbody m_LaunchObjectRB;
    [SerializeField] private Button m_Button;
    [SerializeField] private TMP_InputField m_Input;

    [SerializeField] private TextMeshProUGUI m_VelocityText;
    private Vector3 _initialPos;

    private void Awake()
    {
        _initialPos = m_LaunchObjectRB.transform.position;
    }

    private void OnEnable()
    {
        ResetSimulation();
    }

    public void ResetSimulation()
    {
        m_LaunchObjectRB.linearVelocity = Vector3.zero;
        m_LaunchObjectRB.angularVelocity = Vector3.zero;
        m_LaunchObjectRB.transform.position = _initialPos;
        m_LaunchObjectRB.isKinematic = false;
    }

    private void Start()
    {
        m_Button.onClick.AddListener(Launch);
    }

    // Update is called once per frame
    private void Update()
    {
        m_VelocityText.text = "Velocity: " + Mathf.Abs(m_LaunchObjectRB.linearVelocity.y).ToString("0.00");
    }

    private void Launch()
    {
        if (m_Input.text == null)
        {
            return;
        }

        // Text that does not parse as a number launches nothing.
        if (!float.TryParse(m_Input.text, out float force))
        {
            return;
        }

        // Inputs of 600 or more are raised to 1000, and one second later the body is made
        // kinematic so it stops responding to physics.
        if (force >= 600)
        {
            force = 1000;
            DOVirtual.DelayedCall(1, () => { m_LaunchObjectRB.isKinematic = true; });
        }

        // With the default factor, 1000 becomes 1000 * 0.001 = 1 unit of upward force.
        m_LaunchObjectRB.AddForce(Vector3.up * force * m_Factor);
    }
}
