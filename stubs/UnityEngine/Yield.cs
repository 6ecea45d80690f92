// Stand-in for the Unity engine (UnityEngine, Unity 4 API): the coroutine yield instructions (YieldInstruction, Coroutine, WaitFor*).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal Coroutines.Wait m_wait;
		internal double m_until;
		internal int m_yieldFrame;
		internal object m_waitOn;
		internal List<Coroutine> m_waiters;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;

		public WaitForSeconds(float _seconds) { m_seconds = _seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
