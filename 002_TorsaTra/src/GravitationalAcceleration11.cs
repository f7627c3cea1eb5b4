/*
 * Each click hides every entry in actions, then shows the next one in a cycle, plus entry 0 when
 * the next index is 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravitationalAcceleration11 : MonoBehaviour
{
    public List<GameObject> actions;
    int nextTopic = 0;

    private void OnMouseDown()
    {
        // With three entries, clicks give 1, 2, 0; an empty list makes the modulo throw.
        nextTopic = ++nextTopic % actions.Count;

        foreach (var action in actions)
        {
            action.SetActive(false);
        }

        if(nextTopic == 1)
        {
            actions[nextTopic - 1].SetActive(true);
        }

        actions[nextTopic].SetActive(true);
    }
}
