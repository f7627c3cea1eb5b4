/// <summary>
/// Holds Bengali label texts as compile-time constants, each ending in a colon; as const values
/// they are copied into the code that uses them, so changing one means rebuilding that code.
/// </summary>
public static class BNStrings
{
    public const string PredictedAccel = "পূর্বানুমানিত ত্বরণ:";
    public const string MeasuredAccel = "পর্যবেক্ষিত ত্বরণ:";
    public const string NetForce = "নিট বল:";
    public const string Force = "বল:";
    public const string Mass = "ভর:";
    public const string Friction = "ঘর্ষণ বল:";
    public const string Normal = "লম্ব প্রতিক্রিয়া (N):";
    public const string Weight = "ওজন (mg):";
    public const string Time = "সময়:";
    public const string Velocity = "বেগ:";
    public const string Acceleration = "ত্বরণ:";
}
