using System.Collections.Generic;
using UnityEngine;

/// <summary>The whole menu: every class, and the books each one contains.</summary>
[CreateAssetMenu(fileName = "AllClassesMenuDataSO", menuName = "SubjectMenuData/AllClassesMenuDataSO")]
public class AllClassesMenuDataSO : ScriptableObject
{
    /// <summary>
    /// Order here is the order classes are held in the asset.
    /// </summary>
    public List<ClassSO> classes = new List<ClassSO>();
}
