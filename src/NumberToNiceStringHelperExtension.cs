public static class NumberToNiceStringHelperExtension {
    public static string ToSymbolString (this int number) {
        // Only formatting above some threshold number
        int length = number.ToString ().Length;
        float numb = (float) number;
        string abr = string.Empty;

        // Integer division happens before the float conversion, so the fraction is dropped:
        // 1,234,567 becomes 1 and then "1 M".
        if (length > 9) {
            numb = number / 1000000000;
            abr = " B";
        } else if (length > 6) {
            numb = number / 1000000;
            abr = " M";
        } else if (length > 3) {
            numb = number / 1000;
            abr = " K";
        }

        string str = numb.ToString ();
        // A value string longer than five characters is cut to four and loses its suffix; shorter
        // ones get the suffix appended.
        return str.Length > 5 ? str.Remove (4, str.Length - 4) : str + abr;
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
