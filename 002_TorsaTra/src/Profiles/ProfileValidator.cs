/*
 * Turns each form value into a ProfileProblem, where None means it passes.
 * ProfilePanel.TryBuildForm runs every check on each save attempt, and its Describe turns the
 * result into text. The checks are independent, except that both password checks read the current
 * and new values. Name, institute and address lengths are counted after trimming, while passwords
 * are checked as typed.
 */
using System.Text.RegularExpressions;

namespace Profiles
{
    /// <summary>
    /// The client-side rules for the profile form.
    /// </summary>
    public static class ProfileValidator
    {
        /// <summary>
        /// Limits in characters, which the panel also formats into its messages.
        /// </summary>
        public const int NameMax = 100;
        public const int InstituteMax = 150;
        public const int AddressMax = 300;

        public const int PasswordMin = 6;

        // Mobile: 01 then an operator digit 3-9 then eight more.
        static readonly Regex MobilePattern = new(
            @"^01[3-9][0-9]{8}$", RegexOptions.Compiled);
        static readonly Regex EmailPattern = new(
            @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static ProfileProblem Name(string name)
        {
            // Null counts as empty. For example, 100 characters pass and 101 give NameTooLong.
            name = name?.Trim() ?? "";
            if (name.Length == 0) return ProfileProblem.NameRequired;
            return name.Length <= NameMax ? ProfileProblem.None : ProfileProblem.NameTooLong;
        }

        public static ProfileProblem Mobile(string mobile)
        {
            // There is no trimming here, so the caller passes the normalized number. "01712345678"
            // matches; "+8801712345678" or a number with a space fails.
            return MobilePattern.IsMatch(mobile ?? "") ? ProfileProblem.None : ProfileProblem.MobileInvalid;
        }

        /// <summary>Optional, but one that is typed must look like one.</summary>
        public static ProfileProblem Email(string email)
        {
            email = email?.Trim() ?? "";
            if (email.Length == 0) return ProfileProblem.None;
            return EmailPattern.IsMatch(email) ? ProfileProblem.None : ProfileProblem.EmailInvalid;
        }

        public static ProfileProblem Institute(string institute)
        {
            // Null counts as length 0, so an empty institute passes. For example, 150 characters
            // pass and 151 fail.
            return (institute?.Trim().Length ?? 0) <= InstituteMax
                ? ProfileProblem.None : ProfileProblem.InstituteTooLong;
        }

        public static ProfileProblem Address(string address)
        {
            // Same rule as the institute, with 300 as the limit.
            return (address?.Trim().Length ?? 0) <= AddressMax
                ? ProfileProblem.None : ProfileProblem.AddressTooLong;
        }

        /// <summary>A picked division or district needs a thana as well.</summary>
        public static ProfileProblem Location(int divisionId, int districtId, int thanaId)
        {
            // Location is optional as a whole, so all zeros pass. Division 3 with thana 0 gives
            // ThanaRequired.
            bool anyPicked = divisionId > 0 || districtId > 0;
            return anyPicked && thanaId <= 0 ? ProfileProblem.ThanaRequired : ProfileProblem.None;
        }

        /// <summary>A new password needs the current one.</summary>
        public static ProfileProblem CurrentPassword(string current, string next)
        {
            // Only a non-empty new password makes the current one required.
            bool wantsChange = !string.IsNullOrEmpty(next);
            if (wantsChange && string.IsNullOrEmpty(current))
                return ProfileProblem.CurrentPasswordRequired;
            return ProfileProblem.None;
        }

        public static ProfileProblem NewPassword(string current, string next)
        {
            // Checks run in order, so a new "abc" equal to the current one reports
            // NewPasswordTooShort, not NewPasswordSameAsCurrent.
            if (string.IsNullOrEmpty(next)) return ProfileProblem.None;
            if (next.Length < PasswordMin) return ProfileProblem.NewPasswordTooShort;
            if (next == current) return ProfileProblem.NewPasswordSameAsCurrent;
            return ProfileProblem.None;
        }
    }
}
