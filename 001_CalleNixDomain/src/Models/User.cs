/*
 * Represents a user whose domain type defaults to Local. UserEqualityComparer matches users on
 * Name and Domain alone, with case-sensitive string equality, so Id and DomainType are ignored.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class User
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public DomainType DomainType { get; set; } = DomainType.Local;
}

internal class UserEqualityComparer : IEqualityComparer<User>
{
    public bool Equals(User? x, User? y)
    {
        return x?.Name == y?.Name && x?.Domain == y?.Domain;
    }

    public int GetHashCode(User obj)
    {
        return HashCode.Combine(obj.Name, obj.Domain);
    }
}
