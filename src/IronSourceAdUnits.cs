/*
 * Exposes ad unit identifier strings as static read-only properties, each returning a fixed
 * lowercase literal.
 */
using UnityEngine;

public static class IronSourceAdUnits
{
	public static string REWARDED_VIDEO 	{ get { return "rewardedvideo"; } }
	public static string INTERSTITIAL 		{ get { return "interstitial"; } }
	public static string OFFERWALL 			{ get { return "offerwall"; } }
	public static string BANNER 			{ get { return "banner"; }}
}
