/*
 * Deletes a job identified by its string id.
 */
namespace CalleNix.Domain.Commons
{
    public interface IJobDeleter
    {
        void DeleteJob(string jobId);
    }
}
