/*
 * Calls foo up to count times until it returns true; exceptions count as false, and the method
 * sleeps for interval after every failed try, including the last.
 */
namespace CalleNix.Domain.Commons;

public static class RetryHelper
{
    public static bool Retry(int count, TimeSpan interval, Func<bool> foo)
    {
        for (var i = 0; i < count; i++)
        {
            try
            {
                if (foo())
                    return true;
            }
            catch
            {
                // ignored
            }

            Thread.Sleep(interval);
        }

        return false;
    }
}
