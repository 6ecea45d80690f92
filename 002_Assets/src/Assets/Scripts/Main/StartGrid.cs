/*
 * Places each racer on a staggered starting grid at the track point nearest this object. Start
 * caches the closest TrackSpline, its parameter there, and the point, unit tangent, normal, width
 * and height at that spot, so GetLaunchTransform can only be called after Start has run.
 * GetLaunchTransform turns a player index into a column and row, shifts the slot sideways by
 * stagger and back by row spacing plus a bias, and returns a launch pose and a winch start pose
 * ahead of it. OnReverseTrack toggles which of the two advantage flags is used.
 */
using UnityEngine;

public class StartGrid : MonoBehaviour
{
	public bool                     m_leftAdvantageous = true;
	public bool                     m_reverseLeftAdvantageous = true;
	public float					m_rowSeparation = 4.0f;
	public float                    m_winchDistance = 2.0f;
	public bool                     m_columnFlip;
	public float					m_widthScale = 1.0f;
	public float                    m_staggerAmount;
	public float 					m_bias;
	public float                    m_offset;
	public float                    m_randomAngle;

	private TrackSpline				m_trackSpline;
	private float					m_splineT;
	private Vector3				m_trackPoint;
	private Vector3				m_trackTangent;
	private Vector3				m_trackNormal;
	private float 					m_trackWidth;
	private float                   m_trackHeight;
	private bool                    m_reverseTrack;

	private void Start()
	{
		m_trackSpline = TrackSpline.FindClosestToPoint(transform.position);
		m_splineT = m_trackSpline.ClosestTTo(transform.position);

		Vector3 tangent, normal;
		float width;
		m_trackSpline.InfoAtT(m_splineT, out m_trackPoint, out tangent, out normal, out width);
		m_trackHeight = m_trackSpline.HeightAt(m_splineT, 0.0f);
		m_trackTangent = tangent.normalized;
		m_trackNormal = normal;
		m_trackWidth = width;
	}

	//-----------------------------------------------------------------------
	public void OnReverseTrack()
	{
		m_reverseTrack = !m_reverseTrack;
	}
	
	//-----------------------------------------------------------------------
	public void GetLaunchTransform(int _playerIndex, int _numPlayers, out Vector3 o_launchPosition, out Quaternion o_launchRotation, out float o_spawnHeightOffset)
	{
		Vector3      dummy;
		Quaternion      dummy2;
		GetLaunchTransform(_playerIndex, _numPlayers, out o_launchPosition, out o_launchRotation, out dummy, out dummy2, out o_spawnHeightOffset);
	}

	//-----------------------------------------------------------------------
	public void GetLaunchTransform(int _playerIndex, int _numPlayers, out Vector3 o_launchPosition, out Quaternion o_launchRotation, out Vector3 o_startPosition, out Quaternion o_startRotation, out float o_spawnHeightOffset)
	{	
		bool leftAdvantageous = m_reverseTrack ? m_reverseLeftAdvantageous : m_leftAdvantageous;
		
		// One column for a lone player, four above four players, otherwise two; for example 3
		// players give 2 columns and 6 give 4.
		int numColumns = 2;
		if(_numPlayers <= 1)
		{
			numColumns = 1;
		}
		else if(_numPlayers > 4)
		{
			numColumns = 4;
		}
		
		// Rounds players per column up: 5 players in 4 columns give (4 - 0) / 4 + 1 = 2 rows.
		int numRows = (_numPlayers - 1 - (_numPlayers - 1) % numColumns) / numColumns + 1;
		
		// Players fill a row before starting the next: index 5 with 4 columns is column 1, row 1.
		int playerColumn = _playerIndex % numColumns;
		int playerRow = (_playerIndex - playerColumn) / numColumns;

		// Columns are mirrored when exactly one of "left not advantageous" and m_columnFlip holds.
		bool flip = !leftAdvantageous;
		if(m_columnFlip)
		{
			flip = !flip;
		}
		if(flip)
		{
			playerColumn = numColumns - 1 - playerColumn;
		}
		
		float rumbleWidth = m_trackSpline.rumbleAvoidProp * m_widthScale;
		float effectiveWidth = rumbleWidth * 2.0f;
		float xLeft = -rumbleWidth;
		
		// Columns sit at equal fractions with one empty gap on each side: two columns land at 1/3
		// and 2/3.
		float columnSeparation = 1.0f / (numColumns + 1);
		float columnPos = (playerColumn + 1) * columnSeparation;//there is a space either side
		float colLeft = 1 * columnSeparation;
		float colRight = numColumns * columnSeparation;
		
		float pos = 0.5f;//because there is one pole grid
		if(numRows > 1)
		{
			// Determine the square's position in the grid (as distance from the edge of the grid between the columns).
			bool nTHrow = (playerRow & 0x01) == 0;
			if(!leftAdvantageous)
			{
				nTHrow = !nTHrow;
			}
			// Alternate rows shift by a quarter column gap, scaled by m_staggerAmount, in opposite
			// directions; the edges move with the slot, so the normalised pos below is not changed
			// by stagger.
			float stagger = (nTHrow?columnSeparation : -columnSeparation) * 0.25f;
			stagger *= m_staggerAmount;
			columnPos += stagger;
			colLeft += stagger;
			colRight += stagger;
		}
		// Normalise the position in relation to the column grid (0 -> left edge, 1 -> right edge). 
		if(numColumns > 1)
		{
			// pos runs from 0 for the leftmost column to 1 for the rightmost; for example column 1
			// of 2 gives (2/3 - 1/3) / (2/3 - 1/3) = 1.
			pos = (columnPos - colLeft) / (colRight - colLeft);
		}
		
		
		float bias = m_bias;
		if(numColumns <= 1)
		{
			bias = 0.0f;
		}
		if(!leftAdvantageous)
		{
			bias = -bias;
		}
		// A positive bias pushes right-hand slots back, up to the full bias; a negative one pushes
		// left-hand slots back by its magnitude, falling to zero at the right.
		if(bias < 0.0f)
		{
			bias =  Mathf.Lerp(-bias, 0.0f, pos);
		}
		else
		{
			bias = Mathf.Lerp(0.0f, bias, pos);
		}

		bias += m_offset;

		// Maps the 0..1 column fraction onto -rumbleWidth..+rumbleWidth; with two columns, column
		// 0 lands at -rumbleWidth/3, then scaled by track width along the normal.
		columnPos = columnPos * effectiveWidth + xLeft;
		
		Vector3 start = m_trackPoint + columnPos * m_trackWidth * m_trackNormal;
		// Each later row, and any bias or offset, moves the slot backwards against the direction
		// of travel.
		start -= m_trackTangent * (playerRow * m_rowSeparation + bias);

		Quaternion rotation = Quaternion.LookRotation(m_trackTangent);


		o_spawnHeightOffset = 1.0f;

		// Winch
		o_startPosition = start + m_trackTangent * m_winchDistance;
		o_startPosition.y += o_spawnHeightOffset;

		// The winch start pose gets a random yaw within plus or minus half of m_randomAngle
		// degrees; the launch pose keeps the plain track heading.
		Quaternion o = rotation;
		Vector3 eulers = o.eulerAngles;
		eulers.y += UnityEngine.Random.Range(-0.5f, 0.5f) * m_randomAngle;
		o.eulerAngles = eulers;
		o_startRotation = o;

		// Launch
		o_launchPosition = start;
		o_launchPosition.y += o_spawnHeightOffset;
		o_launchRotation = rotation;
		
		// Apply pole grid height
		o_startPosition.y += m_trackHeight;
		// Both poses are lifted by the fixed one-unit spawn offset and then by the track height
		// sampled in Start.
		o_launchPosition.y += m_trackHeight;
	}
}
