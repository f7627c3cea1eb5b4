/*
 * Holds four system-type definition texts and has no behaviour.
 */
using UnityEngine;

public class SystemController : MonoBehaviour
{
    public string systemDefinition;
    public string openSystemDefinition;
    public string closedSystemDefinition;
    public string isolatedSystemDefinition;
}
