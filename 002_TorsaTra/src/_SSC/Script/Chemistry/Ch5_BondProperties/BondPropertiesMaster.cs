/*
 * Runs a three-tab lab view. Each tab button calls OpenStation, which shows one of three station
 * objects, highlights its button and writes that station's default title and body into the shared
 * notebook. The station scripts keep a reference to this component and overwrite the notebook
 * through SetNotebookCustomText as their experiments run. The notebook therefore shows whatever
 * was written last, until a tab is opened again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch5_BondProperties
{
    public class BondPropertiesMaster : MonoBehaviour
    {
        [Header("--- Navigation Tabs ---")]
        public Button btnStation1;
        public Button btnStation2;
        public Button btnStation3;

        [Header("--- Stations ---")]
        public GameObject station1Melting;
        public GameObject station2Solubility;
        public GameObject station3Conductivity;

        [Header("--- Dynamic Lab Notebook ---")]
        public TextMeshProUGUI txtNotebookTitle;
        public TextMeshProUGUI txtNotebookBody;

        private void Start()
        {
            // গ্লোবাল নেভিগেশন বাটনের কানেকশন
            btnStation1.onClick.AddListener(() => OpenStation(1));
            btnStation2.onClick.AddListener(() => OpenStation(2));
            btnStation3.onClick.AddListener(() => OpenStation(3));

            // Opening station 1 here sets the starting station, button tints and notebook text.
            OpenStation(1);
        }

        public void OpenStation(int stationIndex)
        {
            // Each flag compares against its own index, so at most one station is active at a
            // time. An index outside 1 to 3 hides all three.
            station1Melting.SetActive(stationIndex == 1);
            station2Solubility.SetActive(stationIndex == 2);
            station3Conductivity.SetActive(stationIndex == 3);

            TintButton(btnStation1, stationIndex == 1);
            TintButton(btnStation2, stationIndex == 2);
            TintButton(btnStation3, stationIndex == 3);

            UpdateNotebookForStation(stationIndex);
        }

        private void TintButton(Button btn, bool active)
        {
            // Unity's object bool check skips a button that is unassigned or destroyed, instead of
            // failing on GetComponent.
            if (!btn) return;
            btn.GetComponent<Image>().color = active ? new Color(0.2f, 0.6f, 0.9f) : new Color(0.1f, 0.15f, 0.25f);
        }

        public void UpdateNotebookForStation(int index)
        {
            // There is no default case, so an unknown index leaves the notebook text as it was.
            switch (index)
            {
                case 1:
                    txtNotebookTitle.text = Utilities.TextRenderSystem.MultiLangText.Process("পরীক্ষা ১: গলনাঙ্ক ও স্ফুটনাঙ্ক");
                    txtNotebookBody.text = Utilities.TextRenderSystem.MultiLangText.Process("স্লাইডার টেনে তাপ বাড়াও। দেখো কার বন্ধন আগে ভাঙে—লবণের নাকি মোমের?");
                    break;
                case 2:
                    txtNotebookTitle.text = Utilities.TextRenderSystem.MultiLangText.Process("পরীক্ষা ২: দ্রাব্যতা (Solubility)");
                    txtNotebookBody.text = Utilities.TextRenderSystem.MultiLangText.Process("পানিতে বিভিন্ন পদার্থ যোগ করো। পোলার পানি কাদের আকর্ষণ করে টেনে আলাদা করতে পারে?");
                    break;
                case 3:
                    txtNotebookTitle.text = Utilities.TextRenderSystem.MultiLangText.Process("পরীক্ষা ৩: বিদ্যুৎ পরিবাহিতা");
                    txtNotebookBody.text = Utilities.TextRenderSystem.MultiLangText.Process("সার্কিটের তার দুটি দ্রবণে ডুবাও। দ্রবণে মুক্ত আয়ন (Free Ions) থাকলে তবেই বাল্ব জ্বলবে!");
                    break;
            }
        }

        public void SetNotebookCustomText(string title, string body)
        {
            // Custom text goes through the same Process call as the built-in station texts, so the
            // experiment scripts can pass raw strings.
            txtNotebookTitle.text = Utilities.TextRenderSystem.MultiLangText.Process(title);
            txtNotebookBody.text = Utilities.TextRenderSystem.MultiLangText.Process(body);
        }
    }
}
