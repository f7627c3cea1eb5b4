/*
 * Each SelectSurfaces call shows the object at currentSurface, hides the rest, then advances the
 * index, resetting it to zero once it exceeds the array length.
 */
using UnityEngine;

public class EquipotentialSurface : MonoBehaviour
{
    //Rotates through surfaces on click


    [SerializeField] private GameObject[] equipotentialSurfaces;


    private int currentSurface;

    public void SelectSurfaces()
    {
        for (int i = 0; i < equipotentialSurfaces.Length; i++)
        {
            equipotentialSurfaces[i].SetActive(currentSurface == i);
        }

        currentSurface++;

        if (currentSurface > equipotentialSurfaces.Length)
        {
            currentSurface = 0;
        }
    }
}
