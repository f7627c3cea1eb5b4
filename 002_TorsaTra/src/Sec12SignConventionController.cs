/*
 * Holds a definition and five rule texts as serialized strings; no behavior.
 */
using UnityEngine;

public class Sec12SignConventionController : MonoBehaviour
{
    public string definition;
    public string rulesDef1;
    public string rulesDef2;
    public string rulesDef3;
    public string rulesDef4;
    public string rulesDef5;
}
