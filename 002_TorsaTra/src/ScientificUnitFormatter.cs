/*
 * Turns LaTeX-style ^{} and _{} groups into TextMeshPro sup and sub tags and strips backslashes.
 */
using System.Text.RegularExpressions;


public static class ScientificUnitFormatter
{
    public static string ToTMP(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;

        // Exponent: ^{3} → <sup>3</sup>
        input = Regex.Replace(input, @"\^\{([^}]*)\}", "<sup>$1</sup>");

        // Subscript: _{2} → <sub>2</sub>
        input = Regex.Replace(input, @"_\{([^}]*)\}", "<sub>$1</sub>");

        // Remove remaining backslash commands
        input = input.Replace(@"\", "");

        return input;
    }
}
