/*
 * A serializable record holding text fields, a question with three answer choices, the index of
 * the right choice and a float value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterEight
{
    [Serializable]
    public class EnergyCase
    {
        public string name;
        public string equation;
        public string idea;
        public string task;
        public string why;
        public string question;
        public string[] answers;
        public int correct;
        public float value;

        public EnergyCase(string n, string e, string i, string t, string w, string q, string a, string b, string c, int k = 0, float v = 0f)
        {
            name = n; equation = e; idea = i; task = t; why = w; question = q;
            // The choices keep their argument order, so correct indexes them, and its default of 0
            // means the first.
            answers = new[] { a, b, c }; correct = k; value = v;
        }
    }
}
