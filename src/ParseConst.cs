/// <summary>
/// Groups three static read-only identifier strings that callers read by field name.
/// </summary>
public class ParseConst
{
	public static readonly string applicationId = "YOUR_PARSE_APPLICATION_ID";
	public static readonly string clientKey = "YOUR_PARSE_CLIENT_KEY";
	public static readonly string dotNetKey = "YOUR_PARSE_DOTNET_KEY";
}
