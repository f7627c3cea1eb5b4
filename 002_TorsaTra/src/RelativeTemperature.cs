/*
 * Holds four definition texts set in the Inspector and has no behaviour.
 */
using UnityEngine;

public class RelativeTemperature : MonoBehaviour
{
    public string definition;
    public string definition2;
    public string definition3;
    public string definitionCpCv;
}
