/*
 * Rebuilds a set of periodicData objects, one for each atomic number in values. Gen destroys this
 * object's children and instantiates the prefab for each value with its ElementProperties number
 * set. After half a second it fills m_SectionList with the numbers as text, marks entry 0 as
 * current and raises OnSectionSet with index 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Chemistry
{
    public class SliderGen : MonoBehaviour
    {
        //Atomic Number (e.g, 2)
        public int[] values;

        [ReadOnly, SerializeField]
        private List<periodicData> PeriodicDatas = new List<periodicData>();
        [SerializeField]
        private periodicData periodicDataPrefab;

        [SerializeField]
        private List<string> m_SectionList = new List<string>();

        [SerializeField] 
        private float m_TransitionDelay = 2f;

        public static event Action<int> OnSectionSet;

        private periodicData currentPeriodicData;

        private void Awake()
        {

        }

        private void Start()
        {
        }

        private void SetFirstSection()
        {
            // Entry 0 is indexed directly, so values must hold at least one number when Gen runs.
            PeriodicDatas[0].gameObject.SetActive(true);
            currentPeriodicData = PeriodicDatas[0];
            // The event is static, so subscribers hear it from every SliderGen instance.
            OnSectionSet?.Invoke(0);
        }

        private void InitSectionButtons()
        {
            PeriodicDatas.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                periodicData periodicData = Instantiate(periodicDataPrefab, transform);
                periodicData.GetComponent<ElementProperties>().AtomicNumber = values[i];
                periodicData.gameObject.SetActive(true);
                PeriodicDatas.Add(periodicData);
            }
        }

        public void Gen()
        {
            foreach (Transform child in transform)
            {
                // Destroy is deferred to the end of the frame, so the old children still exist
                // while the new ones are instantiated beside them; they are gone before the
                // delayed step runs.
                Destroy(child.gameObject);
            }

            InitSectionButtons();
            StartCoroutine(myInitGen());
        }

        IEnumerator myInitGen()
        {
            yield return new WaitForSeconds(0.5f);

            m_SectionList.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                m_SectionList.Add(values[i].ToString());

            }
            SetFirstSection();
        }
    }
}
