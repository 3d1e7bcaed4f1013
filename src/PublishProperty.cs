/// <summary>
/// Holds one named text property for publishing, set by the constructor.
/// </summary>
public class PublishProperty
{
    public string name;
    public string text;

    public PublishProperty(string name, string text)
    {
        this.name = name;
        this.text = text;
    }
}
