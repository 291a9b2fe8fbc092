/*
 * Constant strings used as SignalR header names, plus a comma separator constant; every party must
 * use the same literal values.
 */
namespace CalleNix.Domain.Defaults;

public class SignalRDefaults
{
    public struct Headers
    {
        public const string StationAddress = "StationAddress";
        public const string UserName = "UserName";
        public const string DomainName = "DomainName";
        public const string MachineName = "MachineName";
        public const string StationAddressSeparator = ",";
    }
}
