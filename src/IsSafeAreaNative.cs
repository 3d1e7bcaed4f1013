/// <summary>
/// Reports no safe area: IsSafeArea returns false on every call.
/// </summary>
public class IsSafeAreaNative
{
	public static bool IsSafeArea()
	{
		return false;
	}
}
