/// <summary>
/// Stands in for the device bridge that tells which video chip and which device family an Android
/// build runs on (it picks bundle folders, splash screens and the device sub-type sent at login).
/// This build runs on no such device: the chip is UNDEFINED and every family flag is false.
/// </summary>
public static class VideoChip
{
	public static VideoChipTypes getType
	{
		get { return VideoChipTypes.UNDEFINED; }
	}

	public static bool isTegra
	{
		get { return getType == VideoChipTypes.NVIDIA_TEGRA_2 || getType == VideoChipTypes.NVIDIA_TEGRA_3; }
	}

	public static bool isTegra3
	{
		get { return getType == VideoChipTypes.NVIDIA_TEGRA_3; }
	}

	public static bool isPowerVR
	{
		get { return false; }
	}

	public static bool isAmazon
	{
		get { return false; }
	}
}
