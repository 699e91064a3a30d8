/*
 * String constants for platforms and applications, plus checks that compare the text before the
 * first '/' exactly and case-sensitively. So "TOOLBOX/iOS" counts as Toolbox but "toolbox/iOS"
 * does not.
 */
using System;

namespace GarlaVia
{
	public static class PlatformNames {
		public static string PlatformIOS = "iOS";
		public static string PlatformAndroid = "Android";
	}

	public static class ApplicationNames {
		public static string Toolbox = "TOOLBOX";
		public static string Yesly = "YESLY";

		public static bool IsToolbox(string platformAndApplicationName)
		{
			return platformAndApplicationName.Split('/')[0] == Toolbox;
		}

		public static bool IsYesly(string platformAndApplicationName)
		{
			return platformAndApplicationName.Split('/')[0] == Yesly;
		}
	}
}
