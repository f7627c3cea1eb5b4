/*
 * Pairs one element symbol with its compound strings, each a formula, a space, then a description.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ElementsData", menuName = "ScriptableObjects/ElementsData", order = 1)]
public class ElementsData : ScriptableObject
{
    public string elementSymbol; // สัญลักษณ์ของธาตุ
    public List<string> compounds; // สารประกอบที่ธาตุนี้สร้างขึ้น
}
