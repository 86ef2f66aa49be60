/*
 * Converts between bytes and hex text in BitConverter's "0A-FF" form.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PMSExtensions.Crypto.HexString;

public static class HexStringConverter
{
    public static byte[] HexStringToBytes(string sourceString, int bytesLength = 2048)
    {
        // Hyphens are dropped and each pair of digits is parsed, so "0A-FF" gives {0x0A, 0xFF}. An
        // odd digit count throws at the last pair.
        var pureHexString = Regex.Replace(sourceString, "-", "");
        return Enumerable.Range(0, pureHexString.Length)
            .Where(index => index % 2 == 0)
            .Select(index => Convert.ToByte(pureHexString.Substring(index, 2), 16))
            .ToArray();
    }

    public static string BytesToHexString(byte[] bytes)
    {
        return BitConverter.ToString(bytes);
    }
}
