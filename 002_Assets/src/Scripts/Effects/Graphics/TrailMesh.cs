/*
 * Keeps a ribbon trail as pairs of vertices, where pair 0-1 is the head and later pairs hold older
 * points. Each update adds points once the head has moved a set distance or a set time has passed.
 * Adding a point shifts older pairs back and drops the oldest. The live head pair is then moved to
 * the exact current point, and the UVs slide by the leftover fraction of a segment. The NoWidth
 * variants add zero-width points; once a full trail of them has been added, the object is hidden
 * and only the head is tracked until a widened point restarts the trail.
 */
using System;
using UnityEngine;

[AddComponentMenu("Graphics/Trail Mesh")]
public class TrailMesh : LineMeshBase
{
	public static TrailMesh Create(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _pointCount)
	{
		return TrailMesh.Create(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _pointCount);
	}

	public static TrailMesh Create(Vector3 _initialHead, Vector3 _initialTail, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _pointCount)
	{
		GameObject gameObject = new GameObject("TrailMesh");
		TrailMesh trailMesh = gameObject.AddComponent<TrailMesh>();
		trailMesh.m_position = _initialHead;
		trailMesh.m_pointCount = _pointCount;
		trailMesh.Initialise(_initialHead, _initialTail, _halfWidth, _uvRect, _initialColour, _pointCount, null);
		// The head fields hold the pair last committed by AddParticle. BubbleVertices pushes that
		// pair back when the next point arrives, while TweakHead changes only vertices 0 and 1.
		trailMesh.m_headPoint0 = trailMesh.m_vertices[0];
		trailMesh.m_headPoint1 = trailMesh.m_vertices[1];
		trailMesh.m_headColour = trailMesh.m_colours[0];
		return trailMesh;
	}

	public void UpdateHeadSpatial(DynamicCamera _camera, Vector3 _point, Vector3 _halfWidth, Color32 _colour, float _segmentSize)
	{
		Vector3 position = this.m_position;
		Vector3 delta = _point - position;
		float magnitude = delta.magnitude;
		float sliding;
		// One point is added per whole segment crossed since m_position, at exact multiples of
		// _segmentSize. For a segment of 1 and a distance of 3.5, points go at 1, 2 and 3 and the
		// slide is 0.5. Points older than a full trail would be pushed out anyway, so the loop
		// starts at wholeSegments - m_pointCount.
		if (magnitude > _segmentSize)
		{
			float invMagnitude = 1f / magnitude;
			float segments = magnitude / _segmentSize;
			int wholeSegments = Mathf.FloorToInt(segments);
			int first = Math.Max(1, wholeSegments - this.m_pointCount);
			for (int i = first; i <= wholeSegments; i++)
			{
				float fraction = (float)i * _segmentSize * invMagnitude;
				this.AddParticle(position + delta * fraction, _halfWidth, _colour);
			}
			// AddParticle moves m_position to the last added point, so the leftover distance is
			// measured again on the next call.
			sliding = segments - (float)wholeSegments;
		}
		else
		{
			sliding = magnitude / _segmentSize;
		}
		// Out-of-view trails deactivate their GameObject and skip the head update.
		bool visible = this.IsVisible(ref _point, _camera);
		this.m_gameObject.active = visible;
		if (visible)
		{
			base.SetUVSlide(sliding);
			this.TweakHead(ref _point, ref _halfWidth, _colour);
		}
	}

	public void UpdateHeadSpatialNoWidth(DynamicCamera _camera, Vector3 _point, Color32 _colour, float _segmentSize)
	{
		// Once more than m_pointCount zero-width points have been added, the trail is fully
		// collapsed. From then on only the head state and position are kept, and the object stays
		// hidden.
		if (this.m_noWidthThreshold <= this.m_pointCount)
		{
			Vector3 position = this.m_position;
			Vector3 delta = _point - position;
			float magnitude = delta.magnitude;
			float sliding;
			if (magnitude > _segmentSize)
			{
				float invMagnitude = 1f / magnitude;
				float segments = magnitude / _segmentSize;
				int wholeSegments = Mathf.FloorToInt(segments);
				int first = Math.Max(1, wholeSegments - this.m_pointCount);
				for (int i = first; i <= wholeSegments; i++)
				{
					float fraction = (float)i * _segmentSize * invMagnitude;
					this.AddParticleNoWidth(position + delta * fraction, _colour);
				}
				sliding = segments - (float)wholeSegments;
			}
			else
			{
				sliding = magnitude / _segmentSize;
			}
			bool visible = this.IsVisible(ref _point, _camera);
			this.m_gameObject.active = visible;
			if (visible)
			{
				base.SetUVSlide(sliding);
				this.TweakHeadNoWidth(ref _point, _colour);
			}
		}
		else
		{
			this.m_headPoint0 = _point;
			this.m_headPoint1 = _point;
			this.m_headColour = _colour;
			this.m_position = _point;
			this.m_gameObject.active = false;
		}
	}

	public void UpdateHeadTemporal(DynamicCamera _camera, Vector3 _point, Vector3 _halfWidth, Color32 _colour, float _segmentTime, float _deltaTime)
	{
		Vector3 position = this.m_position;
		this.m_time += _deltaTime;
		float sliding;
		// Elapsed time decides when points are added, and each point sits at its share of the
		// elapsed time along the straight path from m_position. With a segment time of 0.1 and
		// 0.25 s accumulated, points go at 0.4 and 0.8 of the way, and 0.05 s carries over.
		if (this.m_time > _segmentTime)
		{
			Vector3 delta = _point - position;
			float invTime = 1f / this.m_time;
			float segments = this.m_time / _segmentTime;
			int wholeSegments = Mathf.FloorToInt(segments);
			int first = Math.Max(1, wholeSegments - this.m_pointCount);
			for (int i = first; i <= wholeSegments; i++)
			{
				float fraction = (float)i * _segmentTime * invTime;
				this.AddParticle(position + delta * fraction, _halfWidth, _colour);
			}
			this.m_time -= (float)wholeSegments * _segmentTime;
			sliding = segments - (float)wholeSegments;
		}
		else
		{
			sliding = this.m_time / _segmentTime;
		}
		bool visible = this.IsVisible(ref _point, _camera);
		this.m_gameObject.active = visible;
		if (visible)
		{
			base.SetUVSlide(sliding);
			this.TweakHead(ref _point, ref _halfWidth, _colour);
		}
	}

	public void UpdateHeadTemporalNoWidth(DynamicCamera _camera, Vector3 _point, Color32 _colour, float _segmentTime, float _deltaTime)
	{
		if (this.m_noWidthThreshold <= this.m_pointCount)
		{
			Vector3 position = this.m_position;
			this.m_time += _deltaTime;
			float sliding;
			if (this.m_time > _segmentTime)
			{
				Vector3 delta = _point - position;
				float invTime = 1f / this.m_time;
				float segments = this.m_time / _segmentTime;
				int wholeSegments = Mathf.FloorToInt(segments);
				int first = Math.Max(1, wholeSegments - this.m_pointCount);
				for (int i = first; i <= wholeSegments; i++)
				{
					float fraction = (float)i * _segmentTime * invTime;
					this.AddParticleNoWidth(position + delta * fraction, _colour);
				}
				this.m_time -= (float)wholeSegments * _segmentTime;
				sliding = segments - (float)wholeSegments;
			}
			else
			{
				sliding = this.m_time / _segmentTime;
			}
			bool visible = this.IsVisible(ref _point, _camera);
			this.m_gameObject.active = visible;
			if (visible)
			{
				base.SetUVSlide(sliding);
				this.TweakHeadNoWidth(ref _point, _colour);
			}
		}
		else
		{
			this.m_headPoint0 = _point;
			this.m_headPoint1 = _point;
			this.m_headColour = _colour;
			this.m_position = _point;
			this.m_gameObject.active = false;
		}
	}

	private void AddParticle(Vector3 _point, Vector3 _halfWidth, Color32 _colour)
	{
		// After a collapsed run, every older pair is reset to this point so the trail regrows from
		// here rather than from stale positions; otherwise pairs shift back as usual. The
		// zero-width count then restarts.
		if (this.m_noWidthThreshold <= this.m_pointCount)
		{
			this.BubbleVertices();
		}
		else
		{
			int vertexCount = this.m_pointCount * 2;
			for (int i = 2; i != vertexCount; i++)
			{
				this.m_vertices[i] = _point;
				this.m_colours[i] = _colour;
			}
		}
		this.m_noWidthThreshold = 0;
		this.m_headPoint0 = _point - _halfWidth;
		this.m_headPoint1 = _point + _halfWidth;
		this.m_headColour = _colour;
		this.m_vertices[0] = this.m_headPoint0;
		this.m_vertices[1] = this.m_headPoint1;
		this.m_colours[0] = this.m_headColour;
		this.m_colours[1] = this.m_headColour;
		base.MarkDirty(LineMeshBase.DirtyFlags.Colours | LineMeshBase.DirtyFlags.Points | LineMeshBase.DirtyFlags.StaticUVs);
		this.m_position = _point;
	}

	private void AddParticleNoWidth(Vector3 _point, Color32 _colour)
	{
		// Counts consecutive zero-width points. Beyond m_pointCount the vertices are left alone
		// and only the position advances.
		if (++this.m_noWidthThreshold <= this.m_pointCount)
		{
			this.BubbleVertices();
			this.m_headPoint0 = _point;
			this.m_headPoint1 = _point;
			this.m_headColour = _colour;
			this.m_vertices[0] = this.m_headPoint0;
			this.m_vertices[1] = this.m_headPoint1;
			this.m_colours[0] = this.m_headColour;
			this.m_colours[1] = this.m_headColour;
			base.MarkDirty(LineMeshBase.DirtyFlags.Colours | LineMeshBase.DirtyFlags.Points);
		}
		this.m_position = _point;
	}

	private void BubbleVertices()
	{
		int vertexCount = this.m_pointCount * 2;
		int index = vertexCount;
		// Shifts every pair back by one starting from the tail, overwriting the oldest, then
		// stores the previously committed head in pair 2-3.
		while (--index >= 4)
		{
			this.m_vertices[index] = this.m_vertices[index - 2];
			this.m_colours[index] = this.m_colours[index - 2];
		}
		this.m_vertices[2] = this.m_headPoint0;
		this.m_vertices[3] = this.m_headPoint1;
		this.m_colours[2] = this.m_headColour;
		this.m_colours[3] = this.m_headColour;
	}

	private void TweakHead(ref Vector3 _point, ref Vector3 _halfWidth, Color32 _colour)
	{
		this.m_vertices[0] = _point - _halfWidth;
		this.m_vertices[1] = _point + _halfWidth;
		this.m_colours[0] = _colour;
		this.m_colours[1] = _colour;
		base.MarkDirty(LineMeshBase.DirtyFlags.Colours | LineMeshBase.DirtyFlags.Points);
	}

	private void TweakHeadNoWidth(ref Vector3 _point, Color32 _colour)
	{
		this.m_vertices[0] = _point;
		this.m_vertices[1] = _point;
		this.m_colours[0] = _colour;
		this.m_colours[1] = _colour;
		base.MarkDirty(LineMeshBase.DirtyFlags.Colours | LineMeshBase.DirtyFlags.Points);
	}

	public void SetAlpha(float _alpha)
	{
		int vertexCount = this.m_pointCount * 2;
		// Alpha is truncated to a byte, so 0.5 becomes 127.
		byte alpha = (byte)(_alpha * 255f);
		for (int i = 0; i < vertexCount; i++)
		{
			this.m_colours[i].a = alpha;
		}
		base.MarkDirty(LineMeshBase.DirtyFlags.Colours);
	}

	public void Set(Vector3 _head, Vector3 _tail, float _halfWidth, Color32 _colour)
	{
		Vector3 direction = _head - _tail;
		// The ribbon is widened horizontally, perpendicular to the head-to-tail line, and points
		// are spread evenly from the head (i = 0) to the tail.
		Vector3 offset = Vector3.Cross(Vector3.up, direction).normalized * _halfWidth;
		int index = 0;
		for (int i = 0; i < this.m_pointCount; i++)
		{
			float t = (float)i / (float)(this.m_pointCount - 1);
			Vector3 point = Vector3.Lerp(_head, _tail, t);
			this.m_vertices[index] = point - offset;
			this.m_colours[index] = _colour;
			index++;
			this.m_vertices[index] = point + offset;
			this.m_colours[index] = _colour;
			index++;
		}
		this.m_headPoint0 = this.m_vertices[0];
		this.m_headPoint1 = this.m_vertices[1];
		this.m_headColour = this.m_colours[0];
		this.m_position = _head;
		base.MarkDirty(LineMeshBase.DirtyFlags.Colours | LineMeshBase.DirtyFlags.Points | LineMeshBase.DirtyFlags.StaticUVs);
	}

	private bool IsVisible(ref Vector3 _head, DynamicCamera _camera)
	{
		if (_camera != null)
		{
			// The sphere is centred between head and tail, with a radius equal to their full
			// distance, which is twice what enclosing both needs. With no camera the trail counts
			// as visible.
			Vector3 tail = (this.m_vertices[this.m_pointCount * 2 - 2] + this.m_vertices[this.m_pointCount * 2 - 1]) * 0.5f;
			Vector3 centre = (_head + tail) * 0.5f;
			float magnitude = (_head - tail).magnitude;
			return _camera.IsSphereInClipFrustum(centre, magnitude);
		}
		return true;
	}

	public Vector3 Position
	{
		get
		{
			return this.m_position;
		}
	}

	public int PointCount
	{
		get
		{
			return this.m_pointCount;
		}
	}

	private Vector3 m_position;

	private Vector3 m_headPoint0;

	private Vector3 m_headPoint1;

	private Color32 m_headColour;

	private float m_time;

	private int m_pointCount;

	/// <summary>
	/// Number of zero-width points added since the last widened point.
	/// </summary>
	private int m_noWidthThreshold;
}
