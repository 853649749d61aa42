/// <summary>
/// Error kinds for dictionary operations; it declares no named values.
/// </summary>
public enum DictionaryError
{
}
