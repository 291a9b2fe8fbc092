namespace CalleNix.Tests.Service;

/// <summary>
/// Waits for what the running service does in the background (its hosted services, CUPS jobs).
/// </summary>
internal static class Waiting
{
    public static Task<bool> Eventually(Func<bool> condition, int seconds = 60) =>
        Eventually(() => Task.FromResult(condition()), seconds);

    public static async Task<bool> Eventually(Func<Task<bool>> condition, int seconds = 60)
    {
        for (var i = 0; i < seconds * 2 && !await condition(); i++)
            await Task.Delay(500);
        return await condition();
    }
}
