/*
 * Supported database types; PostgreSQL is the only member.
 */
namespace CalleNix.Domain.Models.Settings;
public enum DatabaseType
{
    PostgreSQL
}
