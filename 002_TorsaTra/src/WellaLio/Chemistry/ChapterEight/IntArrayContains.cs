/*
 * Adds an int array extension that scans each element for a value, returning false on an empty
 * array.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterEight
{
    internal static class IntArrayContains{
        public static bool ContainsInt(this int[] a,int x){
            foreach(var d in a)
                if(d==x)
                    return true;
            return false;
        }
    }
}
