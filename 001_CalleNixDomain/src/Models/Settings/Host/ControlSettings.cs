using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models.Settings.Host;

/// <summary>
/// Update settings model from server
/// </summary>
[ExcludeFromCodeCoverage]
public class ControlSettings : ICloneable
{
    /// <summary>
    /// Name of the object
    /// </summary>
    [JsonPropertyName("objectName")]
    public string? ObjectName { get; set; }
        
    /// <summary>
    /// App version
    /// </summary>
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    /// <summary>
    /// Offline behavior of the agent
    /// </summary>
    [JsonPropertyName("offlineBehavior")]
    public string? OffLineBehavior { get; set; }
        
    /// <summary>
    /// Enable SNMPv3 feature
    /// </summary>
    [JsonPropertyName("printersDataSNMPv3Enabled")]
    public bool PrintersDataSNMPv3Enabled { get; set; }
    
    /// <summary>
    /// Last account ID synchronized
    /// </summary>
    [JsonPropertyName("lastAccountSyncId")]
    public int LastAccountSyncId { get; set; } = 0;

    /// <summary>
    /// Job accounting configuration
    /// </summary>
    [JsonPropertyName("JobAccounting")]
    public virtual JobAccounting JobAccounting { get; set; }  = new ();
    
    /// <summary>
    /// Local inventory configuration
    /// </summary>
    [JsonPropertyName("LocalInventory")]
    public LocalInventory? LocalInventory { get; set; }

    /// <summary>
    /// Force authentication configuration
    /// </summary>
    [JsonPropertyName("ForceAuthentication")]
    public ForceAuthentication? ForceAuthentication { get; set; }
        
    /// <summary>
    /// Audit job content configuration
    /// </summary>
    [JsonPropertyName("AuditJobContent")]
    public AuditJobContent? AuditJobContent { get; set; }
        
    /// <summary>
    /// Stamp logon configuration
    /// </summary>
    [JsonPropertyName("StampLogon")]
    public StampLogon? StampLogon { get; set; }

    /// <summary>
    /// Session memory configuration
    /// </summary>
    [JsonPropertyName("SessionMemory")]
    public SessionMemory? SessionMemory { get; set; }

    /// <summary>
    /// Configuration of list of specific printer port names to processed by the agent
    /// </summary>
    [JsonPropertyName("IgnoredPorts")]
    public IgnoredPorts? IgnoredPorts { get; set; }
        
    /// <summary>
    /// Tool optional parameters
    /// </summary>
    [JsonPropertyName("ToolParameters")]
    public List<Parameter>? ToolParameters { get; set; } = new();

    /// <summary>
    /// Selectable accounts to use with secure print
    /// </summary>
    [JsonPropertyName("SelectableAccountsEnabled")]
    public bool SelectableAccountsEnabled { get; set; } = true;

    /// <summary>
    /// Method to controlling the enabled quota type
    /// </summary>
    [JsonPropertyName("quotaType")]
    public QuotaType QuotaType { get; set; }
    
    /// <inheritdoc />
    public object Clone()
    {
        // Deep copy by a JSON round trip: only public properties that System.Text.Json can read
        // and write survive, so any member added without a public getter and setter is lost in the
        // clone.
        var serializedString = JsonSerializer.Serialize(this);

        // Deserialization of a "null" payload returns null; that case is turned into a
        // JsonException so Clone never hands back null.
        return JsonSerializer.Deserialize<ControlSettings>(serializedString) ?? throw new JsonException("Error while cloning control settings");
    }

    /// <summary>
    /// Checks whether the object received is a control settings object
    /// </summary>
    public bool IsSuccess()
    {
        // Only the exact, case-sensitive object name "Control_Settings" counts as a valid control
        // settings payload. The IsNullOrEmpty test adds nothing beyond the equality check but
        // keeps null and empty explicit.
        return (!string.IsNullOrEmpty(ObjectName) && ObjectName == "Control_Settings");
    }
}


/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class JobAccounting
{
    /// <summary>
    /// JB_ACC ID
    /// </summary>
    [JsonPropertyName("Id")]
    public int Id { get; set; }

    /// <summary>
    /// Capture jobs from LPD port
    /// </summary>
    [JsonPropertyName("AcLPDPort")]
    public bool AcLPDPort { get; set; }
        
    /// <summary>
    /// Capture jobs from printers with filter port
    /// </summary>
    [JsonPropertyName("AcRemotePort")]
    public bool AcRemotePort { get; set; }
        
    /// <summary>
    /// Raw ERP domain string from the server payload; the JSON key must match "ERPDomain" exactly
    /// because the name is pinned by JsonPropertyName.
    /// </summary>
    [JsonPropertyName("ERPDomain")]
    public string? ERPDomain { get; set; }
        
    /// <summary>
    /// Flag read from "ERPNameHability"; the key spelling is part of the wire format and cannot be
    /// changed without breaking deserialization of existing payloads.
    /// </summary>
    [JsonPropertyName("ERPNameHability")]
    public bool ERPNameHability { get; set; }
        
    /// <summary>
    /// No string enum converter is attached here, so ErpSplitOrder is expected as its numeric value
    /// in JSON, unlike Border in StampLogon.
    /// </summary>
    [JsonPropertyName("ERPSplitOrder")]
    public ErpSplitOrder ERPSplitOrder { get; set; }
        
    /// <summary>
    /// Tag text read from "ERPTagUser"; it is nullable and stays null when the key is absent.
    /// </summary>
    [JsonPropertyName("ERPTagUser")]
    public string? ERPTagUser { get; set; }

    /// <summary>
    /// Specify a domain to authenticate the user, useful when using LDAP, but if local is empty it will to try 
    /// </summary>
    [JsonPropertyName("ForceDomain")]
    public virtual string? ForceDomain { get; set; }

    /// <summary>
    /// Timeout for job processing on the spool file, valid for all operations except save spool (high delay)
    /// </summary>
    [JsonPropertyName("MaxJobsTimeOuts")]
    public int MaxJobsTimeOuts { get; set; }
        
    /// <summary>
    /// Maximum number of spool files analyzed simultaneously.
    /// </summary>
    [JsonPropertyName("MaxJobsWarning")]
    public int MaxJobsWarning { get; set; }
        
    /// <summary>
    /// Minimum size in bytes for the job to be accounted for
    /// </summary>
    [JsonPropertyName("MinimumJobSize")]
    public int MinimumJobSize { get; set; }

    /// <summary>
    /// Try to analyze user identifier through pjl command if no one found on parser result.
    /// Caution, normal drivers don't send this pjl command, some using ppd driver need a specific command
    /// to convert in pcl normal pjl command, looks for command used in the job to check
    /// </summary>
    [JsonPropertyName("PJLUserAnalyze")]
    public string? PJLUserAnalyze { get; set; }

    /// <summary>
    /// Use to trigger SNMP queries on MFP Konica Minolta, to use the new HMAC SNMPv3 it is necessary to edit the snmpd.conf file as well as a local user
    /// </summary>
    [JsonPropertyName("SNMPCommunity")]
    public string? SNMPCommunity { get; set; }

    /// <summary>
    /// How long to it will choose an indefinite queue based on printer IP, when it doesn't find unique rule to query printer, used to avoid overload quots database
    /// </summary>
    [JsonPropertyName("Timeout")]
    public int TimeOut { get; set; }

    /// <summary>
    /// Add domain according to their user settings to make the user authentication, very useful when using LDAP
    /// </summary>
    [JsonPropertyName("UseNovell")]
    public bool UseNovell { get; set; }
        
    /// <summary>
    /// User delimiter to use with ForceDomain to authenticate user, use letter "U" to indicate user inside the string
    /// </summary>
    [JsonPropertyName("UserDelimiter")]
    public string? UserDelimiter { get; set; }
        
    /// <summary>
    /// Maximum number of jobs normalized to the sheet of paper
    /// </summary>
    [JsonPropertyName("Warning")]
    public int Warning { get; set; } 
        
    /// <summary>
    /// Default to being used as a domain to authenticate users
    /// </summary>
    [JsonPropertyName("DefaultDomain")]
    public string? DefaultDomain { get; set; }
        
    /// <summary>
    /// Time to save printer real time information to database (number of queries will increase)
    /// </summary>
    [JsonPropertyName("TimeUpdate")]
    public int TimeUpdate { get; set; } = 30;
}

/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class LocalInventory
{
    /// <summary>
    /// LOCAL_INVENTORY ID
    /// </summary>
    [JsonPropertyName("Id")]
    public int Id { get; set; }

    /// <summary>
    /// Enabled/disabled local inventory feature 
    /// </summary>
    [JsonPropertyName("Enable")]
    public bool Enable { get; set; }
        
    /// <summary>
    /// Time in seconds to identify inventory items are added/removed
    /// </summary>
    [JsonPropertyName("InventoryTimeUpdate")]
    public int InventoryTimeUpdate { get; set; }
}

/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class ForceAuthentication
{
    /// <summary>
    /// FOR_AUT ID inside the configuration file
    /// </summary>
    [JsonPropertyName("Id")]
    public int Id { get; set; }
        
    /// <summary>
    /// If the force authentication is enabled in TORRELIOSetting
    /// </summary>
    [JsonPropertyName("Enable")]
    public bool Enable { get; set; }

    /// <summary>
    /// Return the disabled domains
    /// </summary>
    [JsonPropertyName("DisabledDomains")]
    public string? DisabledDomains { get; set; }

}

/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class AuditJobContent
{
    /// <summary>
    /// DMSD_AUD ID 
    /// </summary>
    [JsonPropertyName("Id")]
    public int Id { get; set; }
        
    /// <summary>
    /// Enable the audit of jobs
    /// </summary>
    [JsonPropertyName("Enable")]
    public bool Enable { get; set; }
        
    /// <summary>
    /// Audit server to send all jobs processed
    /// </summary>
    [JsonPropertyName("AuditJobServer")]
    public string? AuditJobServer { get; set; }
        
    /// <summary>
    /// Time in minutes to audit jobs
    /// </summary>
    [JsonPropertyName("AuditIntervalToSend")]
    public int AuditIntervalToSend { get; set; }
}

/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class StampLogon
{
    /// <summary>
    ///  font size for the text
    /// </summary>
    [JsonPropertyName("FontSize")]
    public int FontSize { get; set; }

    /// <summary>
    ///  stamp reference to old Postscript
    /// </summary>
    [JsonPropertyName("StampLogonType")]
    public int StampLogonType { get; set; }

    /// <summary>
    /// secure print 
    /// </summary>
    [JsonPropertyName("StampLogonText")]
    public string? StampLogonText { get; set; }
        
    /// <summary>
    /// STAMP_LOGON ID
    /// </summary>
    [JsonPropertyName("Id")]
    public int Id { get; set; }
        
    /// <summary>
    /// Enabled/disabled stamp
    /// </summary>
    [JsonPropertyName("Enable")]
    public bool Enable { get; set; }
        
    /// <summary>
    /// Secure stamp location
    /// </summary>
    [JsonPropertyName("Border")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SecPosition Border { get; set; }
        
    /// <summary>
    /// Forcing the stamp to suppress printed content
    /// </summary>
    [JsonPropertyName("EditInPlace")]
    public bool EditInPlace { get; set; }
}

/// <summary>
/// Structure created from exported control_settings from Admin.exe
/// </summary>
[ExcludeFromCodeCoverage]
public class SessionMemory
{
    /// <summary>
    ///  enable or disable session memory
    /// </summary>
    [JsonPropertyName("Enable")]
    public bool Enable { get; set; }
        
    /// <summary>
    /// ssecond of timer to memory for the session, valid only to released jobs
    /// </summary>
    [JsonPropertyName("TimerApp")]
    public int TimerApp { get; set; }
        
    /// <summary>
    /// List of applications disabled to memory session
    /// </summary>
    [JsonPropertyName("FilterAppList")]
    public string? FilterAppList { get; set; }
        
    /// <summary>
    /// Type of rule to disable memory session
    /// </summary>
    [JsonPropertyName("FilterAppRule")]
    public string? FilterAppRule { get; set; }
}

/// <summary>
/// List of specific printer port names to processed by the agent
/// </summary>
[ExcludeFromCodeCoverage]
public class IgnoredPorts
{
    /// <summary>
    /// List of ports with sub attributes (name, value)
    /// </summary>
    [JsonPropertyName("data")]
    public List<List<string>> Data { get; set; } = new();
}

/// <summary>
/// Parameter model
/// </summary>
[ExcludeFromCodeCoverage]
public class Parameter
{
    /// <summary>
    /// Name of the parameter
    /// </summary>
    [JsonPropertyName("Name")]
    public string? Name { get; set; }

    /// <summary>
    /// Value of the parameter
    /// </summary>
    [JsonPropertyName("Value")]
    public string? Value { get; set; }
}
