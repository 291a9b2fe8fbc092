/*
 * Groups JWT string constants: one issuer, one audience, three role names and two sets of claim
 * names. The nested structs only hold constants under a shared name.
 */
namespace CalleNix.Domain.Defaults;

public static class JwtDefaults
{
    public const string Issuer = "torrelio-print-agent";

    public struct Audiences
    {
        public const string AgentApi = "agent-api";
    }

    public struct Roles
    {
        public const string UserStation = "UserStation";
        public const string Admin = "Admin";
        public const string VirtualQueue = "VirtualQueue";
    }

    public struct UserStationClaims
    {
        public const string VirtualQueueId = "VirtualQueueId";
        public const string UserStationId = "UserStationId";
        public const string Name = "Name";
    }

    public struct VirtualQueueClaims
    {
        /// <summary>
        /// Holds the same string as UserStationClaims.VirtualQueueId, so both constants name one
        /// identical claim key.
        /// </summary>
        public const string VirtualQueueId = "VirtualQueueId";
        public const string TokenId = "TokenId";
        public const string PublicAddress = "PublicAddress";
    }
}
