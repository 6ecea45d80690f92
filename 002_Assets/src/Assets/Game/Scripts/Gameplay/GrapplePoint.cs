/*
 * Marks a grapple point on a track and holds its tuning values, plus a start and an end position
 * along the parent track measured in node-index units. Adding or deleting track nodes shifts those
 * positions so they stay on the same stretch of track. Reversing the track swaps them with stored
 * reversed counterparts.
 */
using System;
using UnityEngine;

public class GrapplePoint : IndexedMonoBehaviour<GrapplePoint>
{
	private void Awake()
	{
		base.Awake();
		this.m_transform = base.transform;
		this.m_aiGrapplePoint = base.GetComponent<AIGrapplePoint>();
	}

	public void TrackNodeAdded(int nodeIndex)
	{
		// A position counts as lying after the new node when it exceeds nodeIndex - 0.5. Adding
		// node 3 moves 3.2 to 4.2 but leaves 2.4 unchanged.
		float threshold = (float)nodeIndex - 0.5f;
		if (this.startProp > threshold)
		{
			this.startProp += 1f;
		}
		if (this.endProp > threshold)
		{
			this.endProp += 1f;
		}
	}

	public void TrackNodeDeleted(int nodeIndex)
	{
		// The same threshold applies in reverse: deleting node 3 moves 4.2 back to 3.2.
		float threshold = (float)nodeIndex - 0.5f;
		if (this.startProp > threshold)
		{
			this.startProp -= 1f;
		}
		if (this.endProp > threshold)
		{
			this.endProp -= 1f;
		}
	}

	public void OnReverseTrack()
	{
		// Swapping is its own inverse, so two reversals restore the original values.
		float swapProp = this.startProp;
		this.startProp = this.startPropReversed;
		this.startPropReversed = swapProp;
		swapProp = this.endProp;
		this.endProp = this.endPropReversed;
		this.endPropReversed = swapProp;
		bool swapNoEnd = this.m_noEnd;
		this.m_noEnd = this.m_noEndReversed;
		this.m_noEndReversed = swapNoEnd;
	}

	public TrackSpline TargetTrackSpline
	{
		get
		{
			// The transform is fetched here as well, in case this getter runs before Awake.
			if (this.m_transform == null)
			{
				this.m_transform = base.transform;
			}
			Transform parent = this.m_transform.parent;
			// The spline lookup is cached and repeated only when the parent transform changes.
			if (parent != this.m_parent)
			{
				this.m_parent = parent;
				this.m_cachedTrackSpline = ((!parent) ? null : parent.GetComponent<TrackSpline>());
			}
			return this.m_cachedTrackSpline;
		}
	}

	public AIGrapplePoint AIGrapplePoint
	{
		get
		{
			return this.m_aiGrapplePoint;
		}
	}

	public int NumGrapplingObjects
	{
		get
		{
			return this.m_numGrapplingObjects;
		}
		set
		{
			this.m_numGrapplingObjects = value;
		}
	}

	public Transform Transform
	{
		get
		{
			return this.m_transform;
		}
	}

	public Vector3 Position
	{
		get
		{
			return this.m_transform.position;
		}
	}

	public int GlobalIndex
	{
		get
		{
			return base.Index;
		}
	}

	public float minGrappleLength;

	private Transform m_parent;

	private Transform m_transform;

	private TrackSpline m_cachedTrackSpline;

	private AIGrapplePoint m_aiGrapplePoint;

	private int m_numGrapplingObjects;

	public float radius = 0.9f;

	public float grappleForceRadius;

	public float grappleForceRamp = 1f;

	public float grappleThrustScale = 1f;

	public float windRate;

	public float startProp;

	public float endProp;

	public float startPropReversed;

	public float endPropReversed;

	public bool m_noEnd;

	public bool m_noEndReversed;

	public static bool c_drawGizmosReversed = false;
}
