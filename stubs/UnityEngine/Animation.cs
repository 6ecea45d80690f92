// Stand-in for the Unity engine (UnityEngine, Unity 4 API): legacy Animation, AnimationState, AnimationClip; the play state is kept, nothing is sampled and time does not advance by itself.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimationPlayMode
	{
		Stop = 0,
		Queue = 1,
		Mix = 2,
	}

	public sealed class AnimationClip : Object
	{
		float m_length;

		public AnimationClip()
		{
			name = "";
		}

		public float length { get { return m_length; } }

		// The clip lasts as long as its longest curve, as in Unity.
		public void SetCurve(string _relativePath, Type _type, string _propertyName, AnimationCurve _curve)
		{
			if (_curve == null)
				return;
			foreach (Keyframe key in _curve.keys)
				m_length = Math.Max(m_length, key.time);
		}
	}

	public sealed class AnimationState
	{
		string m_name;
		AnimationClip m_clip;
		bool m_enabled;
		float m_time;
		float m_speed = 1.0f;
		float m_weight;
		int m_layer;
		internal Animation m_owner;

		internal AnimationState(AnimationClip _clip, string _name, Animation _owner)
		{
			m_clip = _clip;
			m_name = _name;
			m_owner = _owner;
		}

		internal AnimationState CopyFor(Animation _owner)
		{
			AnimationState copy = (AnimationState)MemberwiseClone();
			copy.m_owner = _owner;
			return copy;
		}

		public string name { get { return m_name; } set { m_name = value; } }
		public AnimationClip clip { get { return m_clip; } }
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public float time { get { return m_time; } set { m_time = value; } }
		public float speed { get { return m_speed; } set { m_speed = value; } }
		public float weight { get { return m_weight; } set { m_weight = value; } }
		public int layer { get { return m_layer; } set { m_layer = value; } }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		AnimationClip m_clip;
		AnimationState[] m_states = new AnimationState[0];

		public AnimationClip clip { get { return m_clip; } set { m_clip = value; } }

		public AnimationState this[string _name] { get { return Find(_name); } }

		// A copied component (Instantiate) gets its own states.
		AnimationState[] States
		{
			get
			{
				if (m_states.Length > 0 && !ReferenceEquals(m_states[0].m_owner, this))
				{
					AnimationState[] states = new AnimationState[m_states.Length];
					for (int i = 0; i < states.Length; ++i)
						states[i] = m_states[i].CopyFor(this);
					m_states = states;
				}
				return m_states;
			}
		}

		AnimationState Find(string _name)
		{
			foreach (AnimationState state in States)
				if (state.name == _name)
					return state;
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return ((AnimationState[])States.Clone()).GetEnumerator();
		}

		public void AddClip(AnimationClip _clip, string _newName)
		{
			RemoveClip(_newName);
			AnimationState[] current = States;
			AnimationState[] states = new AnimationState[current.Length + 1];
			current.CopyTo(states, 0);
			states[current.Length] = new AnimationState(_clip, _newName, this);
			m_states = states;
		}

		public void RemoveClip(string _clipName)
		{
			List<AnimationState> states = new List<AnimationState>(States);
			states.RemoveAll(s => s.name == _clipName);
			m_states = states.ToArray();
		}

		public AnimationClip GetClip(string _name)
		{
			AnimationState state = Find(_name);
			return state != null ? state.clip : null;
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in States)
					if (state.enabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string _name)
		{
			AnimationState state = Find(_name);
			return state != null && state.enabled;
		}

		AnimationState DefaultState()
		{
			if (m_clip == null)
				return null;
			foreach (AnimationState state in States)
				if (state.clip == m_clip)
					return state;
			AddClip(m_clip, m_clip.name);
			return Find(m_clip.name);
		}

		bool Start(AnimationState _state, bool _stopOthers)
		{
			if (_state == null)
				return false;
			if (_stopOthers)
				foreach (AnimationState state in States)
					if (state != _state && state.layer == _state.layer)
						Stop(state);
			_state.enabled = true;
			_state.weight = 1.0f;
			return true;
		}

		public bool Play() { return Start(DefaultState(), true); }
		public bool Play(string _animation) { return Start(Find(_animation), true); }
		public bool Play(string _animation, AnimationPlayMode _mode) { return Start(Find(_animation), _mode != AnimationPlayMode.Mix); }

		static void Stop(AnimationState _state)
		{
			_state.enabled = false;
			_state.time = 0.0f;
			_state.weight = 0.0f;
		}

		public void Stop()
		{
			foreach (AnimationState state in States)
				Stop(state);
		}
	}
}
