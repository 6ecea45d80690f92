/*
 * Shows the glow renderers under this object only while its main grapple point, or any of its
 * extra points, reports at least one grappling object. Start collects the grapple point components
 * and the renderers carrying a "GR_Arrows_Glow" material. Update then checks each frame and
 * toggles those renderers only when the combined state changes.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Grapple Mast Arrow")]
public class GrappleMastArrow : MonoBehaviour
{
	private GrapplePoint	m_grapplePointComp;
	private GrapplePoint[]	m_extraGrapplePointComps;
	private Renderer[]		m_renderers;

	public GameObject		m_grapplePoint;
	public GameObject[]		m_extraGrapplePoints;

	private bool m_enabled = true;

	// Use this for initialization
	void Start()
	{
		m_grapplePointComp = m_grapplePoint.GetComponent<GrapplePoint>();

		// Extra points are optional; when the array is null only the main point is checked.
		if( m_extraGrapplePoints != null )
		{
			m_extraGrapplePointComps = new GrapplePoint[ m_extraGrapplePoints.Length ];
			for( int i=0; i<m_extraGrapplePoints.Length; ++i )
			{
				m_extraGrapplePointComps[ i ] = m_extraGrapplePoints[ i ].GetComponent<GrapplePoint>();
			}
		}

		// Includes inactive children. Two passes run: the first counts the renderers with a glow
		// material, the second fills an array of exactly that size.
		Renderer[] renderers = GetComponentsInChildren<Renderer>( true );
		int numGlows = 0;
		for( int i=0; i<renderers.Length; ++i )
		{
			Material[] mats = renderers[ i ].materials;
			for( int j=0; j<mats.Length; ++j )
			{
				if( mats[j].name.IndexOf( "GR_Arrows_Glow" ) != -1)
				{
					numGlows++;
					// A renderer counts once even if several of its materials match.
					break;
				}
			}
		}

		if( numGlows > 0 )
		{
			m_renderers = new Renderer[ numGlows ];
			int j = 0;
			for( int i=0; i<renderers.Length; ++i )
			{
				Material[] mats = renderers[ i ].materials;
				for( int k=0; k<mats.Length; ++k )
				{
					if( mats[k].name.IndexOf( "GR_Arrows_Glow" ) != -1)
					{
						m_renderers[ j++ ] = renderers[ i ];
						break;
					}
				}
			}
		}

		// m_enabled starts true, so the glows are visible until the first Update finds nothing
		// grappling.
		Apply();
	}
	
	// Update is called once per frame
	void Update()
	{
		bool enabled = ( m_grapplePointComp.NumGrapplingObjects > 0 );

		if( m_extraGrapplePointComps != null )
		{
			for( int i=0; i<m_extraGrapplePointComps.Length; ++i )
			{
				enabled |= ( m_extraGrapplePointComps[ i ].NumGrapplingObjects > 0 );
			}
		}

		// Renderers are touched only when the state flips, not every frame.
		if( enabled != m_enabled )
		{
			m_enabled = enabled;
			Apply();
		}
	}

	void Apply()
	{
		if( m_renderers != null )
		{
			for( int i=0; i<m_renderers.Length; ++i )
			{
				m_renderers[ i ].enabled = m_enabled;
			}
		}
	}
}
