/// <summary>
/// Holds the name of an action to publish, set once by the constructor.
/// </summary>
public class PublishAction
{
    public string name;

    public PublishAction(string name)
    {
        this.name = name;
    }
}
