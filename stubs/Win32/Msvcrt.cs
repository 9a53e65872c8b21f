// Stand-in for msvcr71/msvcr70 _controlfp: the CRT's abstract floating-point control word, kept per thread.
using System;

public static unsafe partial class Module
{
	const uint _CW_DEFAULT = 0x9001F;	// _RC_NEAR | _PC_53 | every _EM_ exception masked
	const uint _MCW_ALL = 0xB031F;		// _MCW_EM | _MCW_IC | _MCW_RC | _MCW_PC
	const uint _EM_DENORMAL = 0x80000;

	// .NET cannot load the FPU control word, so the word lives here; each thread starts with
	// the CRT's default word, as a new thread's FPU does.
	[ThreadStatic] static uint? controlWord;

	public static uint _controlfp71(uint newValue, uint mask) { return controlfp(newValue, mask); }
	public static uint _controlfp70(uint newValue, uint mask) { return controlfp(newValue, mask); }

	/// <summary>Bits set in mask take their value from newValue; _controlfp leaves the denormal
	/// mask alone and drops bits that are not control bits. Returns the updated word, as the
	/// CRT does (mask 0 reads the word).</summary>
	static uint controlfp(uint newValue, uint mask)
	{
		mask &= ~_EM_DENORMAL;
		uint word = ((newValue & mask) | ((controlWord ?? _CW_DEFAULT) & ~mask)) & _MCW_ALL;
		controlWord = word;
		return word;
	}
}
