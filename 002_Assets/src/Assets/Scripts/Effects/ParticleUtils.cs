/*
 * Fires a one-off burst through a legacy ParticleEmitter, using the emitter's speed, size and
 * energy ranges with a caller-given origin, spread radius and colour. The shorter overloads pick
 * the count at random between minEmission and maxEmission and forward to the full version. That
 * version builds each particle in world space and converts it to the emitter's local space when
 * the emitter is not in world space. The last overload takes a ready velocity and emits at a
 * single point.
 */
using UnityEngine;
using System;

public static class ParticleUtils
{
	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius)
	{
		// A float between the two rates, rounded to the nearest count; e.g. 2 and 5 might give
		// 3.6, hence 4.
		int		numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _transform, _radius, Color.white, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius)
	{
		int		numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _position, _rotation, _radius, Color.white, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour)
	{
		int		numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _transform, _radius, _colour, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius, Color _colour)
	{
		int		numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		Emit(_emitter, _position, _rotation, _radius, _colour, numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Transform _transform, float _radius, Color _colour, int _numParticles)
	{
		// Only the transform's position and rotation at call time are used.
		Emit(_emitter, _transform.position, _transform.rotation, _radius, _colour, _numParticles);
	}

	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Quaternion _rotation, float _radius, Color _colour, int _numParticles)
	{
		for( int i = 0; i < _numParticles; ++i )
		{
			// Compute random position offset
			Vector3		position	= _position;
			position += UnityEngine.Random.insideUnitSphere * _radius;

			// Compute velocity
			Vector3		velocity = _emitter.worldVelocity;
			// Local velocity is rotated by the given rotation, not by the emitter's own transform.
			velocity += _rotation * _emitter.localVelocity;
			velocity += Vector3.Scale(UnityEngine.Random.insideUnitSphere, _emitter.rndVelocity);

			// Compute misc parameters
			float			size		= UnityEngine.Random.Range(_emitter.minSize, _emitter.maxSize);
			float			energy		= UnityEngine.Random.Range(_emitter.minEnergy, _emitter.maxEnergy);

			// The emitter takes coordinates in its own space, so world values are converted when
			// it simulates locally.
			if( _emitter.useWorldSpace==false )
			{
				position = _emitter.transform.InverseTransformPoint(position);
				velocity = _emitter.transform.InverseTransformDirection(velocity);
			}

			// Emit one particle
			_emitter.Emit(position, velocity, size, energy, _colour);
		}
	}
	
	/// <summary>
	/// Position and velocity reach the emitter without any space conversion, so they are world
	/// values only for world-space emitters.
	/// </summary>
	public static void Emit(ParticleEmitter _emitter, Vector3 _position, Vector3 _velocity)
	{
		int		numParticles = Mathf.RoundToInt(UnityEngine.Random.Range(_emitter.minEmission, _emitter.maxEmission));
		for( int i = 0; i < numParticles; ++i )
		{
			// Compute position
			Vector3		position = _position;

			// Compute velocity
			Vector3		velocity = _velocity;
			velocity += Vector3.Scale(UnityEngine.Random.insideUnitSphere, _emitter.rndVelocity);

			// Compute misc parameters
			float			size		= UnityEngine.Random.Range(_emitter.minSize, _emitter.maxSize);
			float			energy		= UnityEngine.Random.Range(_emitter.minEnergy, _emitter.maxEnergy);

			// Emit one particle
			_emitter.Emit(position, velocity, size, energy, Color.white);
		}
	}
}
