/*
 * Holds the section definition and two further texts, each edited as a multi-line text area.
 */
using UnityEngine;

public class Sec4PostulatesofRelativityController : MonoBehaviour
{
    [TextArea()]
    public string definition;

    [TextArea()]
    public string firstDef;

    [TextArea()]
    public string secondDef;
}
