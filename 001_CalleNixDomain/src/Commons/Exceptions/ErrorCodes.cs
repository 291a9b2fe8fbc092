namespace CalleNix.Domain.Commons.Exceptions;

/// <summary>
/// These numbers are sent to callers, so the existing values must not change.
/// </summary>
public enum ErrorCodes
{
    //InternalServer has returned not useful information       
    Unknown = 0,

    //Request was a success
    Success = 1,

    //Virtual queue name was not found
    VirtualQueueNotFound = 2,

    //Print queue name was not found in the server the virtual queue was supposed to be mapped
    RealPrintQueueNotFound = 3,

    // Printer driver is missing
    DriverIsMissing = 4,

    // Token has insufficient role permissions
    VirtualQueueAccessDenied = 5,

    //Virtual queue token has expired
    VirtualQueueExpiredToken = 6,

    //Token is null or invalid
    InvalidToken = 7,

    // Request has invalid data
    InvalidRequestBody = 8,

    // Remoting returned UnableToCreatePrintQueue code
    UnableToCreatePrintQueue = 9,

    // Printer driver is wrong
    WrongDriver = 10,

    // Virtual queue name is already mapped
    VirtualQueueAlreadyMapped = 11,

    // Print queue name is already in use
    PrintQueueNameAlreadyInUse = 12,

    // Print queue name was not found
    PrintQueueNotFound = 13,

    //Print queue name is being used by another virtual queue mapping
    PrintQueueAlreadyInUseByOtherMappedQueue = 14,

    // Database error
    DatabaseError = 15,

    // Virtual queue is not mapped in local server
    VirtualQueueIsNotMappedLocally = 16,

    // Failure to unmap virtual queue from print queue
    FailedToUnmapQueue = 17,

    // Failure to unregister user station on print server
    FailedToUnregisterUserStationOnPrintServer = 18,

    // Failed to print virtual queue job
    FailedToPrintVirtualQueueJob = 19,

    // Print queue name is invalid
    InvalidPrintQueueName = 20,

    // Virtual queue name is already in use
    VirtualQueueAlreadyExists = 21,

    //Exceeded max file size limit
    FileSizeExceededLimits = 22,

    //Feature is not enabled
    FeatureIsNotEnabled = 23,

    //Station has been banned by server
    StationIsBanned = 24,

    //Station has been deleted from the server
    StationIsDeleted = 25,

    //Station not found
    StationNotFound = 26,

    //Hit ratelimits
    TooManyRequests = 27,

    //Virtual queue server is offline
    VirtualQueueServerIsOffline = 28,

    //Database connection test failed
    DatabaseConnectionTestFailed = 29,

    //Invalid setting value
    InvalidSettingValue = 30,

    //Invalid Setting Key
    InvalidSettingKey = 31,

    //Failed to Apply Setting
    FailedToApplySetting = 32,

    //Invalid ssl certificate
    InvalidSslCertificate,

    //Invalid ssl extension
    InvalidSslExtension,

    //Incorrect password
    InvalidSslInvalidPassword,

    //Invalid server certificate
    InvalidServerSslCertificate,
    //Virtual queue is already associated with this print queue
    VirtualQueueAlreadyAssociatedWithThisPrintQueue,
    //Failed to delete a local print queue
    DeleteLocalQueueFail,

}
