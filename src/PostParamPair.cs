/// <summary>
/// Holds one key and value pair of text for a post request.
/// </summary>
public class PostParamPair
{
    public string key;
    public string value;

    public PostParamPair(string key, string value)
    {
        this.key   = key;
        this.value = value;
    }
}
