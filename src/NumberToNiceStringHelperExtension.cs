public static class NumberToNiceStringHelperExtension {
    public static string ToSymbolString (this int number) {
        // Only formatting above some threshold number
        int length = number.ToString ().Length;
        float numb = (float) number;
        string abr = string.Empty;

        // Division is done in float, so the fraction is kept:
        // 1,234,567 becomes 1.234567.
        if (length > 9) {
            numb = number / 1000000000f;
            abr = " B";
        } else if (length > 6) {
            numb = number / 1000000f;
            abr = " M";
        } else if (length > 3) {
            numb = number / 1000f;
            abr = " K";
        }

        string str = numb.ToString ();
        // A value string longer than five characters is cut to four, without a dangling point;
        // either way the suffix is appended.
        return (str.Length > 5 ? str.Remove (4, str.Length - 4).TrimEnd ('.') : str) + abr;
    }

    public static string ToUpperLetterSpace (this string textTxt) {
        string text = textTxt.ToLower ();
        // This throws on an empty string, because text[0] does not exist.
        text = char.ToUpper (text[0]) + text.Substring (1);
        string[] textArray = text.Split (new char[] {
            ' '
        });
        for (int index = 0; index < textArray.Length; ++index) {
            // Empty pieces come from consecutive spaces and are skipped, so the original spacing
            // is kept on Join.
            if (textArray[index] != " " && !string.IsNullOrEmpty (textArray[index]))
                textArray[index] = char.ToUpper (textArray[index][0]) + textArray[index].Substring (1);
        }
        text = string.Join (" ", textArray);
        return text;
    }
}
