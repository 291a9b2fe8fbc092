/*
 * Exercises two job-blocking features directly on PrintJob objects. DuplicateJobsFeature denies an
 * identical job repeated inside the job's BlockDuplicateJobs window, and BlockCopiesFeature denies
 * more copies than BlockCopies. A blocked job makes ExecuteFeature throw JobBlockedException and
 * is marked as denied in its Policies.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using Xunit;

namespace CalleNix.Tests.Domain;

public class PostAuthRulesTests
{
    /// <summary>
    /// Each call builds an equal job with the same title, page count and user, so two calls count
    /// as duplicates; only the copy count can vary.
    /// </summary>
    private static PrintJob Job(int copies = 1) => new()
    {
        JobTitle = "report.pdf",
        MonoPages = 3,
        Copies = copies,
        UserInfo = { Name = "ana", Domain = "LOCAL" }
    };

    [Fact]
    public void SecondIdenticalJobInsideTheWindowIsBlocked()
    {
        // Each test builds its own DuplicateJobsManager, so jobs seen in one test are not held by
        // the manager of another.
        var feature = new DuplicateJobsFeature(new DuplicateJobsManager());
        var first = Job();
        first.Settings.BlockDuplicateJobs = TimeSpan.FromMinutes(1);
        var second = Job();
        second.Settings.BlockDuplicateJobs = TimeSpan.FromMinutes(1);

        feature.ExecuteFeature(first);
        Assert.Throws<JobBlockedException>(() => feature.ExecuteFeature(second));
        Assert.Equal(PolicyAllowance.Denied, second.Policies.PolicyAllowance);
        Assert.Equal(BlockType.BlockedByPolicy, second.Policies.BlockReason);
    }

    /// <summary>
    /// No window is set here, and the second identical job must not be denied.
    /// </summary>
    [Fact]
    public void DuplicateWindowOfZeroLetsEveryJobThrough()
    {
        var feature = new DuplicateJobsFeature(new DuplicateJobsManager());
        feature.ExecuteFeature(Job());
        var again = Job();
        feature.ExecuteFeature(again);
        Assert.NotEqual(PolicyAllowance.Denied, again.Policies.PolicyAllowance);
    }

    [Fact]
    public void CopiesAboveTheLimitAreBlockedAndTheLimitItselfPasses()
    {
        var feature = new BlockCopiesFeature();
        // The limit is inclusive: 5 copies against a limit of 5 pass, and 6 throw.
        var atLimit = Job(copies: 5);
        atLimit.Settings.BlockCopies = 5;
        feature.ExecuteFeature(atLimit);

        var above = Job(copies: 6);
        above.Settings.BlockCopies = 5;
        Assert.Throws<JobBlockedException>(() => feature.ExecuteFeature(above));
        Assert.Equal(PolicyAllowance.Denied, above.Policies.PolicyAllowance);
    }
}
