/*
 * Defines the string keys for user-facing messages. These cover conversion results, print marks
 * and security tags, blocking, secure print, offline states, login and authorization failures,
 * contingency titles and pop-up errors.
 */
namespace CalleNix.Domain.Defaults;

/// <summary>
/// Const values are compiled into the assemblies that reference them, so changing one requires
/// rebuilding those callers too.
/// </summary>
public static class GlobalizationConstants
{
    /// <summary>
    /// Each value is the constant's own name with "@@" prepended, except
    /// ContingencyTitleReleaserError.
    /// </summary>
    public const string JobConvertedToMono = "@@JobConvertedToMono";
    public const string JobConvertedToDuplex = "@@JobConvertedToDuplex";
    public const string MonoConversionFailed = "@@MonoConversionFailed";
    public const string DuplexConversionFailed = "@@DuplexConversionFailed";
    public const string PrintMarkEmbedded = "@@PrintMarkEmbedded";
    public const string SecurityTagFailed = "@@SecurityTagFailed";
    public const string PrintBlocked = "@@PrintBlocked";
    public const string SecurePrintChoiceMessage = "@@SecurePrintChoiceMessage";
    public const string DuplicateJobLimit = "@@DuplicateJobLimit";
    public const string LocalSecurePrintNotAllowed = "@@LocalSecurePrintNotAllowed";
    public const string OfflinePrintJobCanceled = "@@OfflinePrintJobCanceled";
    public const string PrintJobOffline = "@@PrintJobOffline";
    public const string CopyLimitExceeded = "@@CopyLimitExceeded";
    public const string PrintPolicyDefaultNotifyMessage = "@@PrintPolicyDefaultNotifyMessage";
    public const string PrintPolicyDefaultAlertMessage = "@@PrintPolicyDefaultAlertMessage";
    public const string UserUnauthorized = "@@UserUnauthorized";
    public const string InvalidLogin = "@@InvalidLogin";
    public const string GPVCommunicationError = "@@GPVCommunicationError";
    public const string SecurePrintOffline = "@@SecurePrintOffline";
    public const string InvalidUri = "@@InvalidUri";
    public const string PrintCanceled = "@@PrintCanceled";
    public const string CostReleaserPrint = "@@CostReleaserPrint";
    public const string OfflineModeAuth = "@@OfflineModeAuth";
    public const string ContingencyTitleReleaserError = "@@ContingencyTitle";
    public const string ContingencyTitlePrinterError = "@@ContingencyTitlePrinterError";
    public const string ConnectionTestCancellationReason = "@@ConnectionTestCancellationReason";
    public const string VirtualQueueServerIsOffline = "@@VirtualQueueServerIsOffline";
    /// <summary>
    /// The PopUpError keys cover virtual queue and station failures, a wrong driver, too many
    /// requests, file size limits and a generic virtual queue failure.
    /// </summary>
    public const string PopUpErrorVirtualQueueNotFound = "@@PopUpErrorVirtualQueueNotFound";
    public const string PopUpErrorStationIsDeleted = "@@PopUpErrorStationIsDeleted";
    public const string PopUpErrorStationIsBanned = "@@PopUpErrorStationIsBanned";
    public const string PopUpErrorStationNotFound = "@@PopUpErrorStationNotFound";
    public const string PopUpErrorWrongDriver = "@@PopUpErrorWrongDriver";
    public const string PopUpErrorTooManyRequests = "@@PopUpErrorTooManyRequests";
    public const string PopUpErrorFileSizeExceededLimits = "@@PopUpErrorFileSizeExceededLimits";
    public const string PopUpErrorGenericVirtualQueuesFailure = "@@PopUpErrorGenericVirtualQueuesFailure";
    public const string JobTitleEmpty = "@@JobTitleEmpty";
}
