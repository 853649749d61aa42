// One caller's wish for a frame rate while it animates, given to UIManager's FrameRateManager under a key of its own.
public class FrameRateRequest
{
    private static int lastId;

    private string key;
    private int frameRate;

    public FrameRateRequest(int _frameRate)
    {
        frameRate = _frameRate;
        key = "FrameRateRequest" + (++lastId);
    }

    public FrameRateRequest Activate()
    {
        UIManager.Instance.FrameRateManager.RequestFrameRate(key, frameRate);
        return this;
    }

    public void Deactivate()
    {
        UIManager.Instance.FrameRateManager.RemoveFrameRateRequest(key);
    }
}
