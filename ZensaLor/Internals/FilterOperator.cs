/*
 * Eight filter comparison kinds; Equal is the default, value 0.
 */
namespace ZensaLor.Internals
{
    public enum FilterOperator
    {
        Equal,
        NotEqual,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
        In,
        Like
    }
}
