/*
 * Adds a LineRenderer extension that, unless the renderer is null or destroyed, sets exactly two
 * local-space points, a then b.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    internal static class PowerLineExt
    {
        internal static void SetPositions2(this LineRenderer l, Vector3 a, Vector3 b)
        {
            if (!l) return;
            l.useWorldSpace = false;
            l.positionCount = 2;
            l.SetPosition(0, a);
            l.SetPosition(1, b);
        }
    }
}
