/// <summary>
/// Short cost text: plain below 1000, then K, M, B, T and aa, ab ... with one decimal when it is
/// not zero, e.g. 1500 gives 1.5K and 2000000 gives 2M.
/// </summary>
public static class Utils
{
    public static string GetFormattedCost(BigInteger cost)
    {
        string s = cost.ToString();
        int groups = (s.Length - 1) / 3;
        if (groups == 0)
        {
            return s;
        }

        int lead = s.Length - groups * 3;
        string unit = groups < 5 ? "KMBT"[groups - 1].ToString() : "" + (char)('a' + (groups - 5) / 26) + (char)('a' + (groups - 5) % 26);
        return s.Substring(0, lead) + (s[lead] != '0' ? "." + s[lead] : "") + unit;
    }
}
