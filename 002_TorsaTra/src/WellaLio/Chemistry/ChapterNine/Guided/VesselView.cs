/*
 * Holds serializable references to one vessel's UI pieces: a root transform, three images and two
 * text labels.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WellaLio.Chemistry.ChapterNine;

namespace WellaLio.Chemistry.ChapterNine.Guided
{
    [Serializable]
    public class VesselView
    {
        public RectTransform root;
        public Image liquid;
        public Image strip;
        public Image foam;
        public TMP_Text name, reading;
    }
}
