// Stand-in for the AudioController SDK, plain: there is no audio device, so playing and
// stopping a sound item do nothing.
public static class AudioController
{
    public static void Play(string audioID)
    {
    }

    public static void Stop(string audioID)
    {
    }
}
