/*
 * Plain form fields for editing a profile, including a password change, and the possible
 * validation outcomes. ProfileProblem.None is 0, so default(ProfileProblem) reads as no problem.
 */
namespace Profiles
{
    public struct ProfileForm
    {
        public string NickName;
        public string MobileNo;
        public string Email;
        public string Address;
        public string InstituteName;
        public int ThanaId;
        public string CurrentPassword;
        public string NewPassword;
    }

    public enum ProfileProblem
    {
        None,
        NameRequired,
        NameTooLong,
        MobileInvalid,
        EmailInvalid,
        InstituteTooLong,
        AddressTooLong,
        ThanaRequired,
        CurrentPasswordRequired,
        NewPasswordTooShort,
        NewPasswordSameAsCurrent,
    }
}
