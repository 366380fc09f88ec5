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
            // Single quotes are escaped first. The double-quote pass adds no single quotes, so the
            // order does not matter for the output. Backslashes already in the input are left as
            // they are.
            string S1 = S.Replace("'", "\\'");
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
                // comma is the decimal separator.
                R = double.Parse(S);
            }
            catch
            {
                // Swapping commas to dots lets "1,5" parse as 1.5 under a dot-decimal culture.
                S = S.Replace(',', '.');
                try
                {
                    R = double.Parse(S);
                }
                catch
                {
                    // This undoes the swap, so every dot becomes a comma. It covers cultures where
                    // only the comma is a decimal separator. A failure here goes to the caller,
                    // including for null input.
                    S = S.Replace('.', ',');
                    R = double.Parse(S);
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
                R = double.Parse(S);
            }
            catch
            {
                // The fallbacks run in the same order as in String2DoubleEx: current culture, then
                // dots, then commas.
                S = S.Replace(',', '.');
                try
                {
                    R = double.Parse(S);
                }
                catch
                {
                    // This last attempt swallows its exception, so null, empty or non-numeric text
                    // gives NaN instead of throwing.
                    try
                    {
                        S = S.Replace('.', ',');
                        R = double.Parse(S);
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
