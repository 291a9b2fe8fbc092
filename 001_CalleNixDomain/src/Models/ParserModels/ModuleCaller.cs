namespace CalleNix.Domain.Models.ParserModels;

/// <summary>
/// ParserLib caller type..
/// </summary>
public enum ModuleCaller
{
    /// <summary>
    /// There is no zero member, so default(ModuleCaller) matches no name.
    /// </summary>
    Agent = 1,
    NTester = 2,
    ParserCaller = 3,
    Releaser = 4
}
