using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PMSExtensions.Validation;

/// <summary>Checks of mainland resident identity card numbers (GB 11643: 18 digits with check character; old 15-digit form).</summary>
public static class IdCardValidations
{
    private static readonly int[] Weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
    private const string CheckCharacters = "10X98765432";
    private static readonly HashSet<string> Provinces = new HashSet<string>
    {
        "11", "12", "13", "14", "15", "21", "22", "23", "31", "32", "33", "34", "35", "36", "37",
        "41", "42", "43", "44", "45", "46", "50", "51", "52", "53", "54", "61", "62", "63", "64", "65",
        "71", "81", "82", "83", "91"
    };
    private static readonly Regex Candidates = new Regex("[0-9]+[Xx]?", RegexOptions.Compiled);

    public static bool IsIdCardNumberValid(string number)
    {
        number = (number ?? "").Trim().ToUpperInvariant();
        if (number.Length == 18) return IsValid18(number);
        if (number.Length == 15) return IsValid15(number);
        return false;
    }

    /// <summary>
    /// Finds every identity-card-like number in free text and checks each. A run of digits (with an optional
    /// final X) counts as a number when its length is within <paramref name="lengthTolerance"/> of 15 or 18,
    /// so a number with a digit too many or too few is reported as invalid rather than passed over.
    /// </summary>
    public static IEnumerable<Tuple<string, bool>> IsIdCardNumbersValidFuzzyAll(string text, int lengthTolerance)
    {
        if (string.IsNullOrEmpty(text)) yield break;
        if (lengthTolerance < 0) lengthTolerance = 0;
        foreach (Match match in Candidates.Matches(text))
        {
            int length = match.Value.Length;
            if (System.Math.Abs(length - 18) <= lengthTolerance || System.Math.Abs(length - 15) <= lengthTolerance)
            {
                yield return Tuple.Create(match.Value, IsIdCardNumberValid(match.Value));
            }
        }
    }

    private static bool IsValid18(string number)
    {
        int sum = 0;
        for (int i = 0; i < 17; i++)
        {
            if (number[i] < '0' || number[i] > '9') return false;
            sum += (number[i] - '0') * Weights[i];
        }
        return CheckCharacters[sum % 11] == number[17]
            && Provinces.Contains(number.Substring(0, 2))
            && IsBirthDate(number.Substring(6, 8));
    }

    private static bool IsValid15(string number)
    {
        foreach (char c in number)
        {
            if (c < '0' || c > '9') return false;
        }
        return Provinces.Contains(number.Substring(0, 2)) && IsBirthDate("19" + number.Substring(6, 6));
    }

    private static bool IsBirthDate(string yyyyMMdd)
    {
        DateTime date;
        return DateTime.TryParseExact(yyyyMMdd, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            && date.Year >= 1900 && date <= DateTime.Today;
    }
}
