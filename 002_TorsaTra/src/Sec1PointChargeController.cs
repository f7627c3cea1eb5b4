/*
 * Holds five definition texts set in the Inspector and has no behaviour.
 */
using UnityEngine;

public class Sec1PointChargeController : MonoBehaviour
{
    public string definition;
    public string pointChargeDefinition;
    public string positiveDef;
    public string negativeDef;
    public string attractDef;
}
