namespace Support.sup
{
    /// <summary>
    /// StaticLib (Utility) classes
    /// </summary>
    public static class Transformations
    {
        /// <summary>
        /// Translates string instance into ready to script string value
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        public static string String2HTMLString1(string S)
        {
            // Null and empty input both give an empty string, so callers can embed the result
            // without a null check.
            if (string.IsNullOrEmpty(S))
            {
                return "";
            }
            // Backslashes are escaped first, so the escapes added for the quotes stay intact. The
            // double-quote pass adds no single quotes, so the order of the quote passes does not
            // matter for the output.
            string S1 = S.Replace("\\", "\\\\");
            S1 = S1.Replace("'", "\\'");
            S1 = S1.Replace("\"", "\\\"");
            return S1;
        }

        /// <summary>
        /// Validates instance of Double value
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        public static double String2DoubleEx(string S)
        {
            // NaN is only a starting value here. This variant never returns it, because the last
            // parse throws when all three attempts fail.
            double R = double.NaN;
            try
            {
                // The first attempt uses the current culture, so "1,5" parses directly where the
                // comma is the decimal separator. No attempt takes a group separator, so a mark the
                // culture does not use as decimal fails over to the next attempt.
                R = double.Parse(S, System.Globalization.NumberStyles.Float);
            }
            catch
            {
                // Swapping commas to dots lets "1,5" parse as 1.5 under a dot-decimal culture.
                S = S.Replace(',', '.');
                try
                {
                    R = double.Parse(S, System.Globalization.NumberStyles.Float);
                }
                catch
                {
                    // This undoes the swap, so every dot becomes a comma. It covers cultures where
                    // only the comma is a decimal separator. A failure here goes to the caller,
                    // including for null input.
                    S = S.Replace('.', ',');
                    R = double.Parse(S, System.Globalization.NumberStyles.Float);
                }
            }
            return R;

        }

        /// <summary>
        /// Validates instance og Double value in a safe mode
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        public static double String2Double(string S)
        {
            // NaN is returned when all three attempts fail, so callers must test with double.IsNaN
            // rather than compare with ==.
            double R = double.NaN;

            try
            {
                R = double.Parse(S, System.Globalization.NumberStyles.Float);
            }
            catch
            {
                // The fallbacks run in the same order as in String2DoubleEx: current culture, then
                // dots, then commas. Null stays null and fails the parses below.
                S = S?.Replace(',', '.');
                try
                {
                    R = double.Parse(S, System.Globalization.NumberStyles.Float);
                }
                catch
                {
                    // This last attempt swallows its exception, so null, empty or non-numeric text
                    // gives NaN instead of throwing.
                    try
                    {
                        S = S.Replace('.', ',');
                        R = double.Parse(S, System.Globalization.NumberStyles.Float);
                    }
                    catch
                    {
                    }
                }

            }
            return R;
        }

        /// <summary>
        /// Validate instance of Integer value in a safe mode
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        public static int String2Int(string S)
        {
            // int.MinValue + 1 is the failure value. A genuine input of "-2147483647" gives the
            // same result, so it cannot be told apart from a failure.
            int R = int.MinValue + 1;
            try
            {
                R = int.Parse(S);
            }
            catch
            {
            }
            return R;
        }

        /// <summary>
        /// Parses instance string into STrue Integer value
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        public static int String2IntExp(string S)
        {
            // Unlike String2Int, this throws on null, non-numeric or out-of-range text.
            return int.Parse(S);
        }

    }
}
