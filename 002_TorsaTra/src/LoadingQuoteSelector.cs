using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Cycles quotes at random with no repeat until every quote has been shown once, then starts a
/// fresh round.
/// </summary>
public class LoadingQuoteSelector : MonoBehaviour
{
    [Header("UI Components")]
    [SerializeField] private TMP_Text quoteText;

    [Header("Quotes Pool")]
    [TextArea(2, 5)]
    [SerializeField] private string[] quotes;// List of all available quotes

    [Header("Settings")]
    [Tooltip("Time in seconds before changing to a new quote.")]
    [SerializeField] private float changeInterval = 5f;

    private float timer;
    private List<int> availableIndices = new List<int>(); // Tracks unused quote indices

    void OnEnable()
    {
        // Initialize list of available quotes (all of them will be unused at the start)
        if (quoteText == null)
        {
            quoteText = GetComponent<TMP_Text>();
        }

        // The round restarts on each enable, so a previous showing's history is dropped.
        ResetAvailableIndices();

        DisplayRandomQuote();
        timer = 0f;
    }

    void Update()
    {
        // With zero or one quote there is nothing to rotate to, so the timer never runs.
        if (quotes.Length <= 1 || quoteText == null) return;

        // Check if it's time to change the quote
        timer += Time.deltaTime;
        if (timer >= changeInterval)
        {
            DisplayRandomQuote();
            timer = 0f;
        }
    }

    public void DisplayRandomQuote()
    {
        // An empty pool leaves the text unchanged; Random.Range on an empty list would otherwise
        // index out of range.
        if (quoteText == null || quotes.Length == 0)
        {
            return;
        }
        // If no unused indices remain, reset the available indices list
        if (availableIndices.Count == 0)
        {
            ResetAvailableIndices();
        }

        // Pick a random unused index from the available list
        int randomIndex = Random.Range(0, availableIndices.Count);
        int quoteIndex = availableIndices[randomIndex];

        // Display the corresponding quote
        quoteText.text = quotes[quoteIndex];

        // Remove the displayed quote index from available indices
        availableIndices.RemoveAt(randomIndex);

    }

    private void ResetAvailableIndices()
    {
        availableIndices.Clear();
        for (int i = 0; i < quotes.Length; i++)
        {
            availableIndices.Add(i);
        }
    }
}
