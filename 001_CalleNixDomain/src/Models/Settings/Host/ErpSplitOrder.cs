namespace CalleNix.Domain.Models.Settings.Host;

public enum ErpSplitOrder
{
    /// <summary>
    /// Default TORRELIO 
    /// </summary>
    TitleAndUser,
    /// <summary>
    /// Order in which ERP fields are split.
    /// </summary>
    UserAndTitle
}
