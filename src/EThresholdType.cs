/// <summary>
/// Two threshold directions: GreaterThan (0) and SmallerThan (1).
/// </summary>
public enum EThresholdType
{
    GreaterThan,
    SmallerThan
}
