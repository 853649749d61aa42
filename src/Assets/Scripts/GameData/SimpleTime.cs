/// <summary>
/// Time constants: a week is 7 × 24 × 60 × 60 × 1000 = 604,800,000 milliseconds.
/// </summary>
public static class SimpleTime
{
    public const long MillisecondsPerWeek = 7L * 24 * 60 * 60 * 1000;
}
