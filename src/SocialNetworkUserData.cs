/// <summary>
/// Holds one social network user's profile, presence flags, level, rating and last device, keyed by
/// the network user id passed to the constructor; every other field keeps its default until set
/// directly.
/// </summary>
public class SocialNetworkUserData
{
    public string sn_uid;
    public string first_name;
    public string last_name;
    public string nickname;
    public string clanchevron;
    public int sex;

    public bool   online;
    public bool   inBattle;
    public bool   inPatrolMode;

    public string photo;        // sn user's photo url
    public bool   app_user;     // is it our player

	public int    client_id;
	public uint   level;
	public double eloRating;
    public SharedTypes.DEVICE_TYPE lastDeviceType;
    public int                     lastDeviceSubType;


    public SocialNetworkUserData(string snUid)
    {
        sn_uid = snUid;
    }
}
