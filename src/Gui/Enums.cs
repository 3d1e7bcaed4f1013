/*
 * Converts the GUI's platform, resolution and social network enums to and from the strings used in
 * description files. Parsing lowercases its input and maps anything unrecognised to each enum's
 * "any" value (Platform.Any, RES_ANY, SocialNetworksNumber), while formatting maps unlisted values
 * to "Any", which parses back to that default.
 */
using System;
using System.Collections.Generic;
using String = System.String;

using Gui;
using static SocialNetworkApi;

namespace Gui
{
    public static class Enums
    {
        /// <summary>
        /// Values other than Pc, Ios and Android, including Any, format as "Any".
        /// </summary>
        public static String ToString(Platform thePlatform)
        {
            switch(thePlatform)
            {
                case Platform.Pc:
                    return "Pc";
                case Platform.Ios:
                    return "Ios";
                case Platform.Android:
                    return "Android";
                default:
                    return "Any";

            }
        }

        private static Dictionary<string, int> ama;

        /// <summary>
        /// Matching is case-insensitive: "PC" becomes Platform.Pc and "mac" becomes Platform.Any.
        /// </summary>
        public static Platform ToPlatform(String theStr)
        {
            switch(theStr.ToLower())
            {
                case "pc":
                    return Platform.Pc;
                case "android":
                    return Platform.Android;
                case "ios":
                    return Platform.Ios;
                default:
                    return Platform.Any;
            }
        }

        private static Dictionary<string, int> amb;

        /// <summary>
        /// Formatted names lowercase to the parse cases, so "1280x800" round-trips to RES_1280x800.
        /// </summary>
        public static String ToString(Resolution theResolution)
        {
            switch (theResolution)
            {
                case Resolution.RES_1280x800:
                    return "1280x800";
                case Resolution.RES_1024x600:
                    return "1024x600";
                case Resolution.RES_800x480:
                    return "800x480";
                default:
                    return "Any";
            }
        }

        /// <summary>
        /// Unknown or empty text gives RES_ANY, DescriptionItem's default resolution.
        /// </summary>
        public static Resolution ToResolution(String theStr)
        {
            switch (theStr.ToLower())
            {
                case "1280x800":
                    return Gui.Resolution.RES_1280x800;
                case "1024x600":
                    return Gui.Resolution.RES_1024x600;
                case "800x480":
                    return Gui.Resolution.RES_800x480;
                default:
                    return Gui.Resolution.RES_ANY;
            }
        }

        private static  Dictionary<String, int> amc;

        /// <summary>
        /// Only the four named networks get names; any other value, including SocialNetworksNumber,
        /// formats as "Any" and parses back as SocialNetworksNumber.
        /// </summary>
        public static String ToString(SocialNetworkApi.SocialNetworkId theSocialNetwork)
        {
            switch (theSocialNetwork)
            {
                case SocialNetworkId.SocialNetworkFacebook:
                    return "Facebook";
                case SocialNetworkId.SocialNetworkVKontakte:
                    return "Vkontakte";
                case SocialNetworkId.SocialNetworkOdnoklassniki:
                    return "Odnoklassniki";
                case SocialNetworkId.SocialNetworkKongregate:
                    return "Kongregate";
                default:
                    return "Any";
            }
        }

        /// <summary>
        /// SocialNetworksNumber is returned for unknown text and serves as the "any network"
        /// wildcard in DescriptionItem and Description.GetFileName.
        /// </summary>
        public static SocialNetworkApi.SocialNetworkId ToSocialNetwork(String theStr)
        {
            switch (theStr.ToLower())
            {
                case "facebook":
                    return SocialNetworkId.SocialNetworkFacebook;
                case "vkontakte":
                    return SocialNetworkId.SocialNetworkVKontakte;
                case "odnoklassniki":
                    return SocialNetworkId.SocialNetworkOdnoklassniki;
                case "kongregate":
                    return SocialNetworkId.SocialNetworkKongregate;
                default:
                    return SocialNetworkId.SocialNetworksNumber;
            }
        }
    }
}
