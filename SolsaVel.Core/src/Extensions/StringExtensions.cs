using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace SolsaVel.Core.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace(this string s)
    {
        return string.IsNullOrWhiteSpace(s);
    }

    /// <summary>
    /// The longer prefixes must be tested first because "Bravodex2" also matches them.
    /// </summary>
    public static string ToBravodexDisplayName(this string s)
    {
        if (s?.StartsWith("Bravodex2P", StringComparison.OrdinalIgnoreCase) == true)
            return s.Replace("Bravodex2P", "Bravodex 2 PRO");
        else if (s?.StartsWith("Bravodex2L", StringComparison.OrdinalIgnoreCase) == true)
            return s.Replace("Bravodex2L", "Bravodex 2 LDM");
        else if (s?.StartsWith("Bravodex2", StringComparison.OrdinalIgnoreCase) == true)
            return s.Replace("Bravodex2", "Bravodex 2");
        else return s;
    }

    /// <summary>
    /// Replaced before decomposition, because FormD would otherwise reduce these letters to a bare
    /// vowel. Example: "Größe" becomes "Groesse".
    /// </summary>
    public static IReadOnlyDictionary<char, string> SPECIAL_DIACRITICS = new Dictionary<char, string>
    {
        { 'ä', "ae" },
        { 'ö', "oe" },
        { 'ü', "ue" },
        { 'Ä', "Ae" },
        { 'Ö', "Oe" },
        { 'Ü', "Ue" },
        { 'ß', "ss" }
    };

    public static string RemoveDiacritics(this string s)
    {
        s = s.Aggregate(new StringBuilder(), (sb, c) => SPECIAL_DIACRITICS.TryGetValue(c, out string? r) ? sb.Append(r) : sb.Append(c))
             .ToString();

        //Normalize the string replacing chars with accents
        s = s.Normalize(NormalizationForm.FormD);

        StringBuilder sb2 = new StringBuilder();

        //Loop to evaluate each char and execluding those with character type = NonSpacing
        for (int i = 0; i < s.Length; i++)
        {
            string c = s[i].ToString();
            if (!(System.Globalization.CharUnicodeInfo.GetUnicodeCategory(System.Convert.ToChar(c)) == System.Globalization.UnicodeCategory.NonSpacingMark))
            {
                sb2.Append(c);
            }
        }
        return sb2.ToString();
    }

    /// <summary>
    /// Greedy word wrap. Each word is measured with a trailing space, so every line ends in a
    /// space. A word wider than maxWidth is not broken; it gets a line of its own. Text with no
    /// words returns an empty list.
    /// </summary>
    public static List<string> SplitIntoLines(this string text, SKPaint paint, float maxWidth)
    {

        List<string> lines = new List<string>();
        float currentLineWidth = 0f;
        string currentLine = "";

        // 1) split on spaces
        // 2) drop empty entries
        // 3) trim() each word
        foreach (var rawWord in text.Split(new[] { " " }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var word = rawWord?.Trim();
            if (string.IsNullOrEmpty(word))
            {
                continue;               // skip empty
            }

            // Always re‑append a trailing space, so we still
            // get the exact same spacing in the output lines.
            var wordWithSpace = word + " ";
            float wordWidth = paint.MeasureText(wordWithSpace);

            // Example: with maxWidth 100, words measuring 60 and 50 go on separate lines.
            if (currentLineWidth + wordWidth > maxWidth)
            {
                // finish this line
                if (!string.IsNullOrEmpty(currentLine)) lines.Add(currentLine);

                // start new line with this word
                currentLine = wordWithSpace ?? "";
                currentLineWidth = wordWidth;
            }
            else
            {
                // add to current line
                currentLine += wordWithSpace;
                currentLineWidth += wordWidth;
            }
        }

        // add final line
        if (!string.IsNullOrEmpty(currentLine))
            lines.Add(currentLine);

        return lines;
    }
}
