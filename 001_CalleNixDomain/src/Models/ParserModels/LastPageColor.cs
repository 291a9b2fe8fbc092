namespace CalleNix.Domain.Models.ParserModels;

/// <summary>
/// Last page color of a printing job.
/// </summary>
public enum LastPageColor
{
    /// <summary>
    /// There is no zero member, so default(LastPageColor) matches no name.
    /// </summary>
    Mono = 1,
    Color = 2,
    Blank = 3
}
