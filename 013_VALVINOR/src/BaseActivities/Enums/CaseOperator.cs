namespace VALVINOR.BaseActivities.Enums;

/// <summary>
/// How a Case compares the Switch expression with its value.
/// </summary>
public enum CaseOperator
{
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    Contains,
    NotContains,
    ContainsIn,
    NotContainsIn
}
