/*
 * Turns a string into a bool: true only on an exact, case-sensitive match in a fixed list;
 * everything else, null included, is false.
 */
using System.Collections.Generic;
namespace DrabeTo {
public static class Parse
{
    #region constants

    private static readonly HashSet<string> BoolTrue =
        new HashSet<string> { "true", "True", "TRUE", "yes", "Yes", "YES", "1", "-1"
        };


    #endregion
    public static bool    Bool(string strValue)
    {
        return string.IsNullOrWhiteSpace(strValue) ? false : BoolTrue.Contains(strValue);
    }
}
} // DrabeTo
