/*
 * Fills a FlashcardManager's deck with five fixed stomach-acid cards, but only when the
 * component's context-menu command is run. LoadStomachDeck checks the manager reference, replaces
 * the deck wholesale with a freshly built list and logs the resulting count. Nothing here runs on
 * its own during play.
 */
using System.Collections.Generic;
using UnityEngine;
using _SSC.Script.UI;

namespace _SSC.Script.Chemistry.StomachModule
{
    public class StomachFlashcardSeeder : MonoBehaviour
    {
        /// <summary>
        /// Must be set in the Inspector. If it is null, the load only logs a warning and leaves
        /// everything untouched.
        /// </summary>
        [Tooltip("এই স্টমাক মডিউলের FlashcardManager কম্পোনেন্ট — যেখানে ডেক বসবে (Mango মডিউলেরটার থেকে আলাদা instance)")]
        public FlashcardManager flashcardManager;

        /// <summary>
        /// Reachable from the component's menu in the Inspector. Because it replaces the deck
        /// rather than appending, running it twice still leaves five cards.
        /// </summary>
        [ContextMenu("Load Stomach Acid Deck (৫ কার্ড)")]
        private void LoadStomachDeck()
        {
            if (flashcardManager == null)
            {
                Debug.LogWarning("[StomachFlashcardSeeder] Flashcard Manager অ্যাসাইন করা নেই — ইনস্পেক্টরে সেট করো।", this);
                return;
            }

            // Overwrites any existing deck, including cards edited by hand, with a new list.
            flashcardManager.deck = BuildStomachDeck();
            // The count is read back from the assigned deck, so it logs 5.
            Debug.Log($"[StomachFlashcardSeeder] Loaded {flashcardManager.deck.Count} stomach deck cards.", this);
        }

        /// <summary>
        /// Returns a new list on every call, so a reload never hands the manager a list it already
        /// holds.
        /// </summary>
        private static List<FlashcardManager.FlashcardData> BuildStomachDeck()
        {
            return new List<FlashcardManager.FlashcardData>
            {
                new FlashcardManager.FlashcardData
                {
                    // Each card sets only a title, an answer and an opaque theme colour; any other
                    // card fields keep their default values.
                    titleText  = "পেটের রসায়ন",
                    answerText = "আমাদের পেট প্রতিদিন প্রায় ১.৫-২.৫ লিটার অ্যাসিড তৈরি করে! চলো দেখি এই অ্যাসিড আসলে কী, আর কীভাবে কাজ করে।",
                    cardThemeColor = new Color(0.92f, 0.45f, 0.45f)
                },
                new FlashcardManager.FlashcardData
                {
                    titleText  = "পেটের অ্যাসিডের রাসায়নিক নাম: হাইড্রোক্লোরিক অ্যাসিড (HCl)",
                    answerText = "আমাদের পেটে হাইড্রোক্লোরিক অ্যাসিড (HCl) থাকে। এটি খাবারকে ভেঙে হজম করতে সাহায্য করে এবং ক্ষতিকর জীবাণু মেরে ফেলে।",
                    cardThemeColor = new Color(0.95f, 0.75f, 0.25f)
                },
                new FlashcardManager.FlashcardData
                {
                    titleText  = "HCl ক্ষতিকর জীবাণু ধ্বংস করে",
                    answerText = "HCl খাবারের সাথে মিশে ক্ষতিকর জীবাণু মেরে ফেলে, তাই খাবারের সাথে আসা রোগজীবাণু থেকে আমাদের পেট সুরক্ষিত থাকে।",
                    cardThemeColor = new Color(0.45f, 0.70f, 0.25f)
                },
                new FlashcardManager.FlashcardData
                {
                    titleText  = "অ্যাসিড খাবার ভেঙে হজমে সাহায্য করে",
                    answerText = "অ্যাসিড প্রোটিনকে ভেঙে ছোট ছোট অংশে পরিণত করে এবং এনজাইমগুলোর কাজের উপযুক্ত পরিবেশ তৈরি করে। এর ফলে খাবার সহজে হজম হয়ে অন্ত্রে এগিয়ে যায়।",
                    cardThemeColor = new Color(0.95f, 0.65f, 0.15f)
                },
                new FlashcardManager.FlashcardData
                {
                    titleText  = "অ্যাসিড যখন উপরে উঠে আসে — বুক জ্বালাপোড়া",
                    answerText = "পেটের প্রাচীর একটি পুরু মিউকাস স্তর দিয়ে সুরক্ষিত থাকে বলে অ্যাসিড নিজের পেটের কোনো ক্ষতি করে না। কিন্তু কখনো কখনো এই অ্যাসিড উপরে খাদ্যনালীতে উঠে আসে, যাকে বলে অ্যাসিড রিফ্লাক্স — এতে বুকে জ্বালাপোড়া অনুভূত হয়।",
                    cardThemeColor = new Color(0.95f, 0.35f, 0.55f)
                }
            };
        }
    }
}
