using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
///     Setting used by the print agent
/// </summary>
public class ToolSettings
{
    /// <summary>
    ///     Levels of trace files allowed to save logs
    /// </summary>
    public enum TraceLevels
    {
        /// <summary>
        ///     Show all information logs
        /// </summary>
        VERBOSE = 0,

        /// <summary>
        ///     Show only debug environment only
        /// </summary>
        DEBUG,

        /// <summary>
        ///     Show just important log about what is happening inside the agent
        /// </summary>
        INFORMATION,

        /// <summary>
        ///     Show only potential critical information and messages
        /// </summary>
        WARNING,

        /// <summary>
        ///     Show messages and causes about where is or why has something wrong
        /// </summary>
        FATAL,

        /// <summary>
        ///     Basic mode only exceptions and error are showed
        /// </summary>
        ERROR,

        /// <summary>
        ///     Service logs only, no job logs
        /// </summary>
        SERVICE,

        /// <summary>
        ///     Disable tracing
        /// </summary>
        OFF
    }

    /// <summary>
    ///     Trace log level
    /// </summary>
    public TraceLevels TraceLevel { get; set; } = DefaultSettings.TraceLevel;

    /// <summary>
    ///     Replace the default logs folder path
    /// </summary>
    public string TracePath { get; set; } = DefaultSettings.TracePath;

    /// <summary>
    ///     Allows you to use the local secure print, guest mode is not supported.
    /// </summary>
    public bool EnableSecurePrint { get; set; } = DefaultSettings.EnableSecurePrint;

    /// <summary>
    ///     Print when retain alert is detected.
    /// </summary>
    public bool EnableRetainOrPrint { get; set; } = DefaultSettings.EnableRetainOrPrint;

    /// <summary>
    ///     Release server ip address to local secure print support service
    /// </summary>
    public string ReleaserAddress { get; set; } = DefaultSettings.ReleaserAddress;

    /// <summary>
    ///     Allow using remote release server to use cloud-based services
    /// </summary>
    public bool EnableCloudBasedRelease { get; set; } = DefaultSettings.EnableCloudBasedRelease;

    /// <summary>
    ///     Value in seconds to expire a token
    /// </summary>
    public int TokenExpirationTime { get; set; } = DefaultSettings.TokenExpirationTime;
}
