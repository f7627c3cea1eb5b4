/*
 * Writes the inspector-set ClassId to the PlayerPrefs key "ClassId" at Start and on each SetID
 * call.
 */
using UnityEngine;

public class ClassIDSelector : MonoBehaviour
{
    [SerializeField]
    private string ClassId;

    void Start()
    {
        PlayerPrefs.SetString("ClassId", ClassId);
    }

    public void SetID()
    {
        PlayerPrefs.SetString("ClassId", ClassId);
    }
}
