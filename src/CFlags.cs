using System;

/// <summary>
/// A set of up to 32 bit flags; masks are built with sSetBit.
/// </summary>
public class CFlags
{
	private UInt32 _flags = 0;

	public CFlags()
	{
	}

	public UInt32 Flags
	{
		get { return _flags; }
		set { _flags = value; }
	}

	/// <summary>
	/// The mask of one bit, e.g. sSetBit(3) gives 8.
	/// </summary>
	public static UInt32 sSetBit(int bit)
	{
		return 1u << bit;
	}

	/// <summary>
	/// Sets every bit of mask; other bits are kept.
	/// </summary>
	public void Set(UInt32 mask)
	{
		_flags |= mask;
	}

	/// <summary>
	/// Sets (enable) or clears the bits of mask; other bits are kept.
	/// </summary>
	public void Init(UInt32 mask, bool enable)
	{
		if (enable)
			_flags |= mask;
		else
			_flags &= ~mask;
	}

	/// <summary>
	/// True when every bit of mask is set.
	/// </summary>
	public bool Is(UInt32 mask)
	{
		return (_flags & mask) == mask;
	}

	public void Clear()
	{
		_flags = 0;
	}
}
