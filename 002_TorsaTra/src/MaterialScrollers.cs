using UnityEngine;

public class MaterialScrollers : MonoBehaviour
{
    public Renderer m_TargetRenderer;
    public float m_ScrollSpeed = 0.5f;
    public float m_ResetValue = 1f; // Range before resetting offset

    private Material _material;
    private float _currentOffsetX;
    private bool _isScrolling;

    void Start()
    {
        if (m_TargetRenderer != null)
        {
            // Cache the material and current offset
            _material = m_TargetRenderer.material; // Get instance of material
            // Starts from the material's current offset, so scrolling continues from the authored
            // position.
            _currentOffsetX = _material.mainTextureOffset.x; // Initialize current offset
        }
        else
        {
            Debug.LogWarning("No Renderer assigned!");
        }
    }

    void OnEnable()
    {
        _isScrolling = true;
    }

    void OnDisable()
    {
        _isScrolling = false;
    }

    void Update()
    {
        if (_isScrolling && _material != null)
        {
            // Increment the offset
            _currentOffsetX += m_ScrollSpeed * Time.deltaTime;

            // Reset the offset if it exceeds the reset value
            if (Mathf.Abs(_currentOffsetX) >= Mathf.Abs(m_ResetValue))
            {
                _currentOffsetX %= m_ResetValue;
            }

            // Apply the updated offset to the material
            _material.mainTextureOffset = new Vector2(_currentOffsetX, _material.mainTextureOffset.y);
        }
    }
}
