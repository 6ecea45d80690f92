/*
 * Builds a sideways racing line over the TrackSpline for each difficulty, stored as nodes sorted
 * by t, each node giving a fraction of the track width to offset. GenerateBasicNodes first seeds
 * nodes evenly. It then inserts midpoints wherever a Hermite curve through the nodes strays too
 * far from a target line based on curvature, and finally removes nodes the curve does not need.
 * EnsureSpline turns the nodes into cached points and tangents, which PointAt interpolates. That
 * cache is runtime-only: it is rebuilt after loading and cleared whenever the nodes change, and
 * track node edits discard all per-difficulty data.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TrackSpline))]
[AddComponentMenu ("AI/AI Race Line")]
public class AIRaceLine : MonoBehaviour
{
	[System.Serializable]
	public class Node
	{
		public float  m_prop;
		public float  m_widthProp;

		//------------------------------------------------------------------------//

		public Node Clone()
		{
			return new Node
			{
				m_prop = m_prop,
				m_widthProp = m_widthProp,
			};
		}

		//------------------------------------------------------------------------//

		public static int Compare(Node _lhs, Node _rhs)
		{
			if (_lhs.m_prop < _rhs.m_prop)
				return -1;

			if (_lhs.m_prop > _rhs.m_prop)
				return 1;

			return 0;
		}
	}

	[System.Serializable]
	class PerDifficultyData
	{
		/// <summary>
		/// Kept sorted by m_prop, since the search in PointAt relies on that order.
		/// </summary>
		public Node[]    m_nodes;

		/// <summary>
		/// Parallel to m_nodes, holding one world point and one tangent per node, filled by
		/// EnsureSpline. These are not serialized, so m_splineGenerated is false again after a
		/// load.
		/// </summary>
		[System.NonSerialized] public Vector3[] m_points;
		[System.NonSerialized] public Vector3[] m_tangents;
		[System.NonSerialized] public bool      m_splineGenerated;
	}

	[SerializeField]
	private PerDifficultyData[] m_perDifficultyData = null;

	private TrackSpline m_cachedTrackSpline = null;
	public TrackSpline TargetTrackSpline
	{
		get
		{
			if (m_cachedTrackSpline == null)
			{
				m_cachedTrackSpline = GetComponent<TrackSpline>();
			}
			return m_cachedTrackSpline;
		}
	}

	//------------------------------------------------------------------------//

	private const float  c_debugRenderInterval = 0.05f;
	private const float  c_minTimeDelta = 0.1f;

	/// <summary>
	/// Replaces the array with four empty entries whenever it is null or the wrong length, which
	/// also discards any existing nodes.
	/// </summary>
	public void EnsurePerDifficultyData()
	{
		if (m_perDifficultyData == null || m_perDifficultyData.Length != 4)
		{
			m_perDifficultyData = new PerDifficultyData[4];
			for (int i = 0; i < 4; ++i)
			{
				if (m_perDifficultyData[i] == null)
				{
					m_perDifficultyData[i] = new PerDifficultyData();
				}
			}
		}
	}

	void Awake()
	{
		EnsurePerDifficultyData();
	}

	void Start()
	{
		Debug.LogWarning("AIRaceLine is obselete", this);
		// Builds the cache for every difficulty at start, generating basic nodes for any
		// difficulty that has none.
		for (int i = 0; i < 4; ++i)
		{
			EnsureSpline((AIDifficulty)i);
		}
	}


	// Spline data
	public Vector3 PointAt(float _prop, AIDifficulty _difficulty)
	{
		// Returns zero when there are no nodes. Otherwise it finds the first node whose m_prop is
		// at or past _prop. Before or at the first node it returns the first point; between two
		// nodes it runs a cubic Hermite at the normalised position between them.
		PerDifficultyData data =  m_perDifficultyData[(int)_difficulty];
		if (data.m_nodes == null || data.m_nodes.Length == 0)
			return Vector3.zero;

		if (!data.m_splineGenerated)
		{
			EnsureSpline(_difficulty);
		}

		int foll = 0;
		for (; foll < data.m_nodes.Length; ++foll)
		{
			if (data.m_nodes[foll].m_prop >= _prop)
				break;
		}

		if (foll <= 0)
			return data.m_points[0];

		// Past the last node the line continues straight along the last tangent. For example, 0.3
		// past the last node gives last point + 0.3 × last tangent.
		if (foll >= data.m_nodes.Length)
		{
			int lastIndex = data.m_nodes.Length - 1;
			float time = Mathf.Max(0.0f, _prop - data.m_nodes[lastIndex].m_prop);
			return data.m_points[lastIndex] + data.m_tangents[lastIndex] * time;
		}

		int prev = foll - 1;
		int next = foll;

		Node prevNode = data.m_nodes[prev];
		Node nextNode = data.m_nodes[next];

		float prop = Mathf.Clamp01(Mathf.InverseLerp(prevNode.m_prop, nextNode.m_prop, _prop));
		return SplineUtils.CubicHermite(data.m_points[prev], data.m_tangents[prev], data.m_points[next], data.m_tangents[next], prop);
	}

	/// <summary>
	/// Sets the sign and size of the sideways offset. Easy (and the default) and Medium are
	/// negative while Hard and Optimal are positive, so for the same curvature they sit on opposite
	/// sides of the centre line.
	/// </summary>
	private float BasicWidthPropScale(AIDifficulty _difficulty)
	{
		switch (_difficulty)
		{
		case AIDifficulty.Easy:
		default:
			return -0.5f;
		case AIDifficulty.Medium:
			return -1.0f / 6.0f;
		case AIDifficulty.Hard:
			return 1.0f / 6.0f;
		case AIDifficulty.Optimal:
			return 3.0f / 6.0f;
		}
	}

	private const float c_basicCurvatureScale = 1.0f;
	private const float c_basicCurvaturePower = 1.0f;

	/// <summary>
	/// With scale and power both 1, the curvature passes through unchanged before it is clamped to
	/// ±1 and scaled. For example, curvature 0.4 gives about 0.067 for Hard and −0.2 for Easy.
	/// </summary>
	private float BasicWidthPropAtT(float _t, AIDifficulty _difficulty)
	{
		float curvature = TargetTrackSpline.CurveAtT(_t) * c_basicCurvatureScale;
		float sign = Mathf.Sign(curvature);
		curvature = sign * Mathf.Pow(Mathf.Abs(curvature), c_basicCurvaturePower);
		return Mathf.Clamp(curvature, -1.0f, 1.0f) * BasicWidthPropScale(_difficulty);
	}

	private const float c_allowedBasicError = 0.5f;
	public void GenerateBasicNodes(AIDifficulty _difficulty)
	{
		List<Node> newNodes = new List<Node>();

		// Default nodes
		int numSplineNodes = TargetTrackSpline.nodes.Length;
		for (int i = 0; i < numSplineNodes; ++i)
		{
			// Creates one seed per track spline node, spaced evenly in t from 0 to MaxT. For
			// example, 5 spline nodes and MaxT 8 give t values 0, 2, 4, 6, 8.
			float prop = (float)i/(float)(numSplineNodes - 1) * TargetTrackSpline.MaxT;
			Node node = new Node();
			node.m_prop = prop;
			node.m_widthProp = BasicWidthPropAtT(prop, _difficulty);
			newNodes.Add(node);
		}

		// Try adding some
		bool nodeAdded;
		// Each pass checks every adjacent pair at least c_minTimeDelta apart. It compares the
		// Hermite midpoint of the pair with the target point at the middle t and adds a node there
		// when they differ by more than half the track width. New nodes are appended past
		// numNodes, so the pass still reads the original pairs, and the list is sorted afterwards.
		// Gaps halve with each split and stop splitting below 0.1, so the loop ends.
		do
		{
			nodeAdded = false;
			int numNodes = newNodes.Count;
			for (int node = 1; node < numNodes; ++node)
			{
				Node prevprevNode = node > 1 ? newNodes[node - 2] : null;
				Node prevNode = newNodes[node - 1];
				Node nextNode = newNodes[node];
				Node nextnextNode = node < numNodes - 1 ? newNodes[node + 1] : null;

				if (nextNode.m_prop - prevNode.m_prop < c_minTimeDelta)
					continue;

				Vector3 prevPoint  = NodePoint(prevNode);
				// Tangents come from the neighbouring nodes, or from the track spline at either
				// end, the same way EnsureSpline builds them.
				Vector3 prevTangent = NodeTangent(prevNode, prevprevNode, nextNode);

				Vector3 nextPoint  = NodePoint(nextNode);
				Vector3 nextTangent = NodeTangent(nextNode, prevNode, nextnextNode);

				Vector3 testPoint = SplineUtils.CubicHermite(prevPoint, prevTangent, nextPoint, nextTangent, 0.5f);

				float spotProp = (prevNode.m_prop + nextNode.m_prop) * 0.5f;
				float spotWidthProp = BasicWidthPropAtT(spotProp, _difficulty);

				Vector3 spotPoint;
				Vector3 spotTangent;
				Vector3 possibleSideVector;
				float spotWidth;
				TargetTrackSpline.InfoAtT(spotProp, out spotPoint, out spotTangent, out possibleSideVector, out spotWidth);

				Vector3 finalSpotPoint = spotPoint + possibleSideVector * (spotWidth * spotWidthProp);

				if ((finalSpotPoint - testPoint).magnitude > spotWidth * c_allowedBasicError)
				{
					// Add a node at the midpoint
					Node newNode = new Node();
					newNode.m_prop = spotProp;
					newNode.m_widthProp = spotWidthProp;
					newNodes.Add(newNode);
					nodeAdded = true;
				}
			}

			newNodes.Sort(Node.Compare);
		} while (nodeAdded);

		// Delete some
		bool nodeDeleted;
		// Tries each interior node in turn. It evaluates the curve from the node's predecessor
		// directly to its successor at 0.5 and compares that point with the node's own point. If
		// they are within half the track width, the node is removed and the scan restarts, because
		// the indices have shifted. The first and last nodes are never removed.
		do
		{
			nodeDeleted = false;
			int numNodes = newNodes.Count;
			for (int node = 1; node < numNodes - 1; ++node)
			{
				Node prevprevNode = node > 1 ? newNodes[node - 2] : null;
				Node prevNode = newNodes[node - 1];
				Node nextNode = newNodes[node];
				Node nextnextNode = newNodes[node + 1];
				Node nextnextnextNode = node < numNodes - 2 ? newNodes[node + 2] : null;

				Vector3 prevPoint  = NodePoint(prevNode);
				Vector3 prevTangent = NodeTangent(prevNode, prevprevNode, nextnextNode);

				Vector3 nextPoint  = NodePoint(nextnextNode);
				Vector3 nextTangent = NodeTangent(nextnextNode, prevNode, nextnextnextNode);

				Vector3 testPoint = SplineUtils.CubicHermite(prevPoint, prevTangent, nextPoint, nextTangent, 0.5f);

				float spotProp = (prevNode.m_prop + nextnextNode.m_prop) * 0.5f;
				float spotWidth = TargetTrackSpline.WidthAtT(spotProp);

				Vector3 finalSpotPoint = NodePoint(nextNode);

				if ((finalSpotPoint - testPoint).magnitude <= spotWidth * c_allowedBasicError)
				{
					// Delete this node
					newNodes.RemoveAt(node);
					nodeDeleted = true;
					break;
				}
			}
		} while (nodeDeleted);


		// Storing new nodes clears the cached points, so EnsureSpline rebuilds them on the next
		// use.
		EnsurePerDifficultyData();
		PerDifficultyData data = m_perDifficultyData[(int)_difficulty];
		data.m_nodes = newNodes.ToArray();
		data.m_points = null;
		data.m_tangents = null;
		data.m_splineGenerated = false;
	}

	// Runtime spline generation
	private Vector3 NodePoint(Node _node)
	{
		Vector3 splinePoint;
		Vector3 splineTangent;
		Vector3 sideVector;
		float width;
		TargetTrackSpline.InfoAtT(_node.m_prop, out splinePoint, out splineTangent, out sideVector, out width);
		return splinePoint + sideVector * (width * _node.m_widthProp);
	}

	private Vector3 NodeTangent(Node _node, Node _nodeBefore, Node _nodeAfter)
	{
		// With both neighbours present the tangent is (after − self)/2 + (self − before)/2, which
		// equals half the chord from the previous point to the next. End nodes use the track
		// spline's tangent at their t.
		if (_nodeBefore != null && _nodeAfter != null)
		{
			Vector3 nodeBeforePoint = NodePoint(_nodeBefore);
			Vector3 selfPoint = NodePoint(_node);
			Vector3 nodeAfterPoint = NodePoint(_nodeAfter);

			return
				(nodeAfterPoint - selfPoint) * 0.5f +
				(selfPoint - nodeBeforePoint) * 0.5f;
		}

		return TargetTrackSpline.TangentAtT(_node.m_prop);
	}

	/// <summary>
	/// Returns at once when the cache is built. Otherwise it generates basic nodes if this
	/// difficulty has none; if there are still no nodes afterwards, the flag stays false and the
	/// arrays stay null.
	/// </summary>
	public void EnsureSpline(AIDifficulty _difficulty)
	{
		EnsurePerDifficultyData();

		PerDifficultyData data = m_perDifficultyData[(int)_difficulty];
		if (data.m_splineGenerated)
			return;

		data.m_points = null;
		data.m_tangents = null;

		if (data.m_nodes == null || data.m_nodes.Length == 0)
		{
			GenerateBasicNodes(_difficulty);
		}

		int numNodes = data.m_nodes.Length;
		if (numNodes > 0)
		{
			data.m_points = new Vector3[numNodes];
			for (int i = 0; i < numNodes; ++i)
			{
				data.m_points[i] = NodePoint(data.m_nodes[i]);
			}

			data.m_tangents = new Vector3[numNodes];
			for (int i = 0; i < numNodes; ++i)
			{
				Node prevNode = i > 0 ? data.m_nodes[i - 1] : null;
				Node nextNode = i < numNodes - 1 ? data.m_nodes[i + 1] : null;

				data.m_tangents[i] = NodeTangent(data.m_nodes[i], prevNode, nextNode);
			}

			data.m_splineGenerated = true;
		}
	}

	public Node[] GetNodes(AIDifficulty _difficulty)
	{
		return m_perDifficultyData[(int)_difficulty].m_nodes;
	}


	/// <summary>
	/// Replaces the node array by reference and clears the cache. The new nodes must already be
	/// sorted by m_prop for PointAt.
	/// </summary>
	public void SetNodes(AIDifficulty _difficulty, Node[] _nodes)
	{
		int diff = (int)_difficulty;
		m_perDifficultyData[diff].m_nodes = _nodes;
		m_perDifficultyData[diff].m_points = null;
		m_perDifficultyData[diff].m_tangents = null;
		m_perDifficultyData[diff].m_splineGenerated = false;
	}

	/// <summary>
	/// Setting the array to null drops the nodes of every difficulty. EnsurePerDifficultyData then
	/// recreates empty entries, and EnsureSpline regenerates basic nodes.
	/// </summary>
	public void TrackNodeAdded(int _nodeIndex)
	{
		m_perDifficultyData = null;
	}

	public void TrackNodeDeleted(int _nodeIndex)
	{
		m_perDifficultyData = null;
	}
}
