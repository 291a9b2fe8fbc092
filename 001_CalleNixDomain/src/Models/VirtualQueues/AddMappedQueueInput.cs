/*
 * Carries a virtual queue token, a queue name and a UseExistentQueue flag that defaults to false.
 */
namespace CalleNix.Domain.Models.VirtualQueues;

public class AddMappedQueueInput
{
    public bool UseExistentQueue { get; set; } = false;
    public string VirtualQueueToken { get; set; } = string.Empty;
    public string QueueName { get; set; } = string.Empty;
}
