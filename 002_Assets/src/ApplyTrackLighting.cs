using UnityEngine;

// Attach this script to objects that should be lit by the bespoke track lighting.
[AddComponentMenu( "Graphics/Apply Track Lighting" )]
public class ApplyTrackLighting : MonoBehaviour
{
  public float m_yRange = 2.0f;

	// Use this for initialization
	void Start () 
  {
    // Sample the colour.
    Color colour = TrackUtils.SampleTrackLighting( transform.position, m_yRange );

    // Find all particles children and set the colour.
    ParticleSystem[] particles = GameObjectUtils.GetComponentsInChildren<ParticleSystem>( gameObject );
    for( int i = 0; i < particles.Length; ++i )
    {
      particles[i].startColor *= colour;
    }

    // Find all particle animators children and set the colour.
    ParticleAnimator[] animators = GameObjectUtils.GetComponentsInChildren<ParticleAnimator>( gameObject );
    for( int i = 0; i < animators.Length; ++i )
    {
      Color[] cols = animators[i].colorAnimation;

      for( int j = 0; j < cols.Length; ++j )
      {
        cols[j] *= colour;
      }

      animators[i].colorAnimation = cols;
    }

    // Find all Shared emitter children and set the colour.
    SharedParticleEmitter[] particleEmitters = GameObjectUtils.GetComponentsInChildren<SharedParticleEmitter>( gameObject );
    for( int i = 0; i < particleEmitters.Length; ++i )
    {
      particleEmitters[i].m_colour *= colour;
    }

    // Find all meshes and set the colour.
    MeshFilter[] meshes = GameObjectUtils.GetComponentsInChildren<MeshFilter>( gameObject );
    for( int i = 0; i < meshes.Length; ++i )
    {
      Mesh m = meshes[i].mesh;
      Color[] colors = new Color[m.vertexCount];

      for( int j = 0; j < colors.Length;j++ )
      {
        colors[j] = colour;
      }
      m.colors = colors;
    }    
	}
}
