/*
 * Supplies the current time through an injectable interface.
 */
namespace CalleNix.Domain.Commons;

public interface IClock
{
    DateTime Now { get; }
}
