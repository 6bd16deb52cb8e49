/*
 * A string-replacement delegate and the And/Or filter combination modes.
 */
namespace ZensaLor.Options
{
    public delegate string ReplaceFilterStringDelegate(string str_to_replace);

    public enum FilterType
    {
        And,
        Or
    }
}
