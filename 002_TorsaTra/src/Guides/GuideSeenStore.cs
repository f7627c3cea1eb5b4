using UnityEngine;

namespace Guides
{
    /// <summary>
    /// Remembers which guides a player has already read. Scoped to the player's account and the
    /// content version, so a revised guide counts as unread again.
    /// </summary>
    public static class GuideSeenStore
    {
        private const string KeyPrefix = "guide.seen.";
        private const string AutoOffPrefix = "guide.autooff.";
        private const string SkipPrefix = "guide.skips.";

        /// <summary>
        /// The hashed account the seen flags are kept under, or false when there is no account
        /// to key them to.
        /// </summary>
        public static bool TryGetAccountId(out string accountId)
        {
            // The logged-in name wins; the saved name is used only when the logged-in one is
            // missing or empty.
            string username = PlayerPrefs.GetString("LoggedInUsername", "") is { Length: > 0 } logged
                ? logged
                : PlayerPrefs.GetString("SavedUsername", "");

            // With no name there is no id, and every read, write and skip count below becomes a
            // no-op or its default.
            accountId = string.IsNullOrEmpty(username) ? null : Hash(username);
            return accountId != null;
        }

        /// <summary>True when the deck at this version was already read by this account.</summary>
        public static bool IsSeen(GuideCatalogSO.Rule rule)
            => TryGetKey(rule, out string key) && PlayerPrefs.GetInt(key, 0) == 1;

        /// <summary>Records the deck at this version as read, so it will not auto-show again.</summary>
        public static void MarkSeen(GuideCatalogSO.Rule rule)
        {
            if (!TryGetKey(rule, out string key)) return;
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
        }

        /// <summary>Forgets the flag, so the deck shows itself the next time its screen opens.</summary>
        public static void Reset(GuideCatalogSO.Rule rule)
        {
            if (!TryGetKey(rule, out string key)) return;
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Whether decks may appear on their own for this account. Defaults to true.
        /// </summary>
        public static bool AutoEnabled
        {
            // With no account this is true, so a player who is not signed in still gets auto-shown
            // decks.
            get => !TryGetAccountId(out string accountId)
                || PlayerPrefs.GetInt(AutoOffPrefix + accountId, 0) == 0;
        }

        /// <summary>Turns auto-show on or off for this account, clearing the skip count either way.</summary>
        public static void SetAutoEnabled(bool enabled)
        {
            if (!TryGetAccountId(out string accountId)) return;
            if (enabled) PlayerPrefs.DeleteKey(AutoOffPrefix + accountId);
            else         PlayerPrefs.SetInt(AutoOffPrefix + accountId, 1);
            // The skip count is cleared both when turning auto on and when turning it off, so a
            // later run of skips always starts from zero.
            PlayerPrefs.DeleteKey(SkipPrefix + accountId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Records that a deck was closed before its cards were read. Returns how many times in a
        /// row that has happened, so the caller can turn auto-show off once the player has clearly
        /// said they would rather find the guides later.
        /// </summary>
        public static int RegisterSkip()
        {
            if (!TryGetAccountId(out string accountId)) return 0;
            // Counts skips in a row only as long as the caller clears them after a completed read;
            // for example, two earlier skips make this call return 3.
            int n = PlayerPrefs.GetInt(SkipPrefix + accountId, 0) + 1;
            PlayerPrefs.SetInt(SkipPrefix + accountId, n);
            PlayerPrefs.Save();
            return n;
        }

        /// <summary>Forgets the skip count, for when the player reads a deck through or turns auto back on.</summary>
        public static void ClearSkips()
        {
            if (!TryGetAccountId(out string accountId)) return;
            PlayerPrefs.DeleteKey(SkipPrefix + accountId);
            PlayerPrefs.Save();
        }

        private static bool TryGetKey(GuideCatalogSO.Rule rule, out string key)
        {
            key = null;
            if (rule == null || string.IsNullOrEmpty(rule.deckId)) return false;
            if (!TryGetAccountId(out string accountId)) return false;
            // The version is in the key, so a revised deck starts out unread.
            key = $"{KeyPrefix}{accountId}.{rule.deckId}.v{rule.version}";
            return true;
        }

        // The key carries a fixed-length FNV-1a hash of the account name rather than the name itself.
        private static string Hash(string value)
        {
            unchecked
            {
                // FNV-1a 32-bit offset basis and prime; multiplication wraps under unchecked, and
                // x8 always gives 8 hex digits.
                uint h = 2166136261u;
                foreach (byte b in System.Text.Encoding.UTF8.GetBytes(value))
                {
                    h = (h ^ b) * 16777619u;
                }

                return h.ToString("x8");
            }
        }
    }
}
