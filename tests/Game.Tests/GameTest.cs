using System;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test that drives the game: a fresh engine (scene, time, input, persistentDataPath) before and after.
public abstract class GameTest : IDisposable
{
	protected GameTest()
	{
		Engine.Reset();
	}

	public virtual void Dispose()
	{
		Engine.ThrowExceptions = false;
		Engine.Reset();
	}
}
