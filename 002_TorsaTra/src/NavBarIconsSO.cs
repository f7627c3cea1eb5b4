/*
 * Defines a ScriptableObject asset type, created through the SO/NavBarMaterialSO asset menu.
 */
using UnityEngine;


[CreateAssetMenu(fileName ="NavBarMaterialSO",menuName ="SO/NavBarMaterialSO")]
public class NavBarIconsSO : ScriptableObject
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
