/*
 * Holds references to the straight and curved MirrorRay objects and a curved-mirror subsection
 * controller, exposing them read-only.
 */
using UnityEngine;

public class Sec2MirrorController : MonoBehaviour
{
    public string definition;
    public string straightDef;
    public string curvedDef;
    public string concaveDef;
    public string convexDef;

    [SerializeField] private MirrorRay straightMirror;
    [SerializeField] private MirrorRay curvedMirror;
    [SerializeField] private SubSecCurvedMirrorController sec2SubSecCurvedMirrorController;
    [SerializeField] private MirrorType mirrorType;

    public MirrorRay StraightMirror { get => straightMirror; }
    public MirrorRay CurvedMirror { get => curvedMirror; }
    public SubSecCurvedMirrorController Sec2SubSecCurvedMirrorController { get => sec2SubSecCurvedMirrorController; }
    public MirrorType MirrorType { get => mirrorType; }

    /// <summary>
    /// Only records the type; no objects are toggled here.
    /// </summary>
    public void SetCurrentMirrorType(MirrorType newMirrorType)
    {
        mirrorType = newMirrorType;
    }
}
