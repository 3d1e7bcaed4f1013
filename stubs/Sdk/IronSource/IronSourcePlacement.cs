// Stand-in for the ironSource SDK's IronSourcePlacement (the SDK hands it to onRewardedVideoAdRewardedEvent); the same type as the copy in src/IronSourcePlacement.cs, which leaves the build.
using UnityEngine;

/// <summary>
/// Reward placement whose fields are set only in the constructor.
/// </summary>
public class IronSourcePlacement
{

	// member variables
	private string 			rewardName;
	private int 			rewardAmount;
	private string 			placementName;

	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) {
		this.placementName = placementName;
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}

	public string getRewardName() {
		return rewardName;
	}
	
	public int getRewardAmount() {
		return rewardAmount;
	}
	
	public string getPlacementName() {
		return placementName;
	}

	/// <summary>
	/// For example, ("daily", "coins", 10) gives "daily : coins : 10".
	/// </summary>
	public override string ToString() {
		return placementName + " : " + rewardName + " : " + rewardAmount;
	}

}
