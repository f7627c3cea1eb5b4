/*
 * A UIPanelBase subclass that adds no behaviour of its own to the base panel.
 */
using EGF.UI;
using UnityEngine;

public class UITransition : UIPanelBase
{
   
}
