/*
 * Once at Start, places a text label on the canvas for every step-th integer from -numberLineLimit
 * to numberLineLimit, at a world x equal to its value; a limit of 2 and a step of 1 give five
 * labels.
 */
using TMPro;
using UnityEngine;

public class NumberLineController : MonoBehaviour
{

    public int numberLineLimit = 100;
    public int step = 1;

    public Canvas canvas;

    public GameObject textmeshProPrefab;

    void Start()
    {
        Init();
    }

    void Init()
    {

        // A step of zero or less never reaches the limit.
        for (int i = -numberLineLimit; i <= numberLineLimit; i += step)
        {
            GameObject number = Instantiate(textmeshProPrefab, canvas.transform);
            number.GetComponent<RectTransform>().position = new Vector3(i, number.GetComponent<RectTransform>().position.y, number.GetComponent<RectTransform>().position.z);
            TMP_Text text = number.GetComponent<TMP_Text>();
            if (text != null)
            {
                text.text = i + "";
            }
        }
    }

}
