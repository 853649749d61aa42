// Stand-in for IronSource's IronSourceError: why an ad could not load or show.
public class IronSourceError
{
    readonly int code;
    readonly string description;

    internal IronSourceError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public string getDescription()
    {
        return description;
    }

    public override string ToString()
    {
        return code + ": " + description;
    }
}
