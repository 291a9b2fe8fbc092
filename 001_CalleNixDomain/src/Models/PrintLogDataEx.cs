/*
 * One name/value pair; both parts default to empty strings.
 */
namespace CalleNix.Domain.Models;

public class PrintLogDataEx
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
