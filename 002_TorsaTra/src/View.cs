/*
 * Reuses the click-to-display behaviour of Interctable without changes.
 */
using UnityEngine;

public class View : Interctable
{
}
