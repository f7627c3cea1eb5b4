/*
 * Shows one entry of models at a time and copies its title, year and description into the text
 * fields. The slider and the previous and next buttons all go through Show, which clamps the
 * index, deactivates every other model and moves the slider to match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pelsatix
{
    public class AtomModelSwitcher : MonoBehaviour
    {
        public AtomModelBase[] models;

        [Header("UI")]
        public Slider slider;
        public Button prevButton;
        public Button nextButton;
        public TMP_Text titleText;
        public TMP_Text yearText;
        public TMP_Text descText;

        int index = 0;

        void Start()
        {
            if (models == null || models.Length == 0) return;

            if (slider)
            {
                slider.minValue = 0;
                slider.maxValue = models.Length - 1;
                slider.wholeNumbers = true;
                // wholeNumbers is set, so the cast to int loses nothing.
                slider.onValueChanged.AddListener(v => Show((int)v));
            }

            if (prevButton) prevButton.onClick.AddListener(() => Show(index - 1));
            if (nextButton) nextButton.onClick.AddListener(() => Show(index + 1));

            Show(0);
        }

        void Show(int i)
        {
            if (models == null || models.Length == 0) return;

            // Clamping keeps the buttons from wrapping; with 5 models, next at index 4 stays at 4.
            index = Mathf.Clamp(i, 0, models.Length - 1);
            // When a button changes the value, the slider fires onValueChanged and calls Show
            // again with the same index. That call finds the value unchanged and raises no further
            // event.
            if (slider) slider.value = index;

            for (int k = 0; k < models.Length; k++)
                if (models[k]) models[k].gameObject.SetActive(k == index);

            var m = models[index];
            if (titleText) titleText.text = m.title;
            if (yearText) yearText.text = m.year;
            if (descText) descText.text = m.description;
        }
    }
}
