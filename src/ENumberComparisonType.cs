/// <summary>
/// Six ways to compare two numbers, Equal (0) through EqualOrSmallerThan (5).
/// </summary>
public enum ENumberComparisonType
{
    Equal,
    NotEqual,
    GreaterThan,
    SmallerThan,
    EqualOrGreaterThan,
    EqualOrSmallerThan
}
