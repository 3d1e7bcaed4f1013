public enum VideoChipTypes
{
	UNDEFINED = 0,	// default state (not defined)
	
	// families
	NVIDIA_TEGRA_2 	= 1,
	NVIDIA_TEGRA_3 	= 2,
	MALI_400		= 4,
	
	// cover several architectures
	IPAD_2	= 8,
	IPAD_3	= 16
}
