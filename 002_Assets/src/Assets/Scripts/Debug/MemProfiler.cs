/*
 * Memory-sampling hooks whose Begin, Update and EndSample bodies are all empty; calls to them,
 * including evaluation of their arguments, are removed from compiled callers unless
 * ENABLE_MEM_PROFILE is defined.
 */
using System;
using UnityEngine;


public static class MemProfiler
{
	[System.Diagnostics.Conditional("ENABLE_MEM_PROFILE")]
	static public void BeginSample(string _name)
	{
	}

	[System.Diagnostics.Conditional("ENABLE_MEM_PROFILE")]
	static public void BeginSample(string _name, UnityEngine.Object _object)
	{
	}

	[System.Diagnostics.Conditional("ENABLE_MEM_PROFILE")]
	static public void UpdateSample(string _name)
	{
	}

	[System.Diagnostics.Conditional("ENABLE_MEM_PROFILE")]
	static public void UpdateSample(string _name, UnityEngine.Object _object)
	{
	}

	[System.Diagnostics.Conditional("ENABLE_MEM_PROFILE")]
	static public void EndSample()
	{
	}

	static public bool ProduceErrors { get; set; }
	/// <summary>
	/// Hard-coded to false; ProduceErrors is a plain stored flag that nothing here reads.
	/// </summary>
	static public bool IsSupported { get { return false; } }
}
