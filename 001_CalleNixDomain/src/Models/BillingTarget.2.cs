/*
 * Billing targets, with None first so that it is the zero default.
 */
namespace CalleNix.Domain.Models;

public enum BillingTarget
{
    None,
    Private,
    Corporate,
    Account,
    Counter,
    Insert,
}
