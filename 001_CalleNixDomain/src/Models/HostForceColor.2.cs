namespace CalleNix.Domain.Models;

public enum HostForceColor
{
    /// <summary>
    /// Zero means no color is forced.
    /// </summary>
    None =0,
    /// <summary>
    /// Mono mustn't exist for TORRELIO Web host! If we need mono force us Requried (old TORRELIO Web Native host accepts it).
    /// </summary>
    ForceMono,
    ForceColor,
}
