using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[AddComponentMenu("GUI/Loadscreen Manager")]
public class LoadscreenManager : MonoBehaviour
{
	/// <summary>
	/// Persists between calls, so a new fade carries on from the alpha the last one left.
	/// </summary>
	private float	m_alpha = 0.0f;
	
	public Color m_fadeColour;
	public Material m_loadingScreen = null;
	public Material m_solidColour = null;
	public MeshRenderer	m_backgroundRenderer;
	public MeshRenderer m_foregroundRenderer;

	public MeshRenderer[] m_otherRenderers;

	public GameObject m_inputDisabler;
	public BusyIcon m_busyIcon;


	
	// Use this for initialization
	//
	public void Start()
	{
		// The overlay starts inactive until a show call turns it on.
		gameObject.SetActiveRecursively( false );
	}

	#region Control
	//---------------------------------------------------------------------

	/// <summary>
	/// Show (or hide) the loading screen overlay
	/// </summary>
	/// <param name="_show">If set to <c>true</c> then show the loading screen..</param>
	/// <param name="_fadeTime">Seconds over which the fade should occur</param>
	/// <param name="_fadeToColour">If <c>true</c> fade to black, if <c>false</c> then fade to texture.</param>
	/// <param name="_delay">Delay before window is acted upon</param>
	public IEnumerator ShowLoadingScreen( bool _show, float _fadeTime, bool _fadeToColour, float _delay )
	{
		// Disable user input on front end and race
		m_inputDisabler.active = true;
		// Input stays disabled for the whole coroutine, including the delay.
		BackButton.Disabled = true;

		// Set the colour of the fade in image...
		m_backgroundRenderer.material.color = m_fadeColour;
		// The current alpha is applied before the delay, so the screen reappears at the value it
		// was left at.
		SetAlpha( m_alpha );

		// Wait for the delay...  We show the screen immediately, so messages run
		// behind the screen.
		yield return new WaitForSeconds( _delay );

		gameObject.SetActiveRecursively( true );
		// The background is used for a colour fade and the foreground for a textured fade.
		m_backgroundRenderer.gameObject.active =  _fadeToColour;
		m_foregroundRenderer.gameObject.active = !_fadeToColour;

		if ( _show )
		{
			// While we're fading in, the resources are available - no need to load them
			yield return null;
		}
		else
		{
			// Otherwise, we've just finished a race and want to get rid of them
			// as soon as they are no longer required.
			yield return Resources.UnloadUnusedAssets();
			// Unused assets are unloaded first, then one more frame passes before garbage
			// collection runs.
			yield return null;
			
			// Then run a garbage collect to sort of take the garbage out...
			System.GC.Collect();
		}
		
		// Audio handling, which we want to do in addition to fading the image out
		float endVolume = _show ? 0.0f : Settings.SoundVolume;
		
		// A fade time of zero or less jumps alpha straight to 1 or 0 with no animation.
		if( _fadeTime > 0 )
		{
			// Get our volume levels for when we're fading
			float	startVolume = AudioListener.volume;
			// For example, a 0.5 second fade at 60 fps changes alpha by about 0.033 per frame,
			// taking roughly 30 frames.
			float	fadeTimeRecip = 1f / _fadeTime;
			float	audioFade = 0f;
			
			if( _show )
			{
				while( m_alpha < 1f )
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					m_alpha = m_alpha + fadeAmount;
					
					SetAlpha( m_alpha );

					// Ramp down the volume over the course of the fade
					audioFade = Mathf.Clamp01( audioFade + fadeAmount );
					// The audio fraction always starts at 0, even when alpha starts partway. If
					// alpha was already at 0.5, the loop ends with audio halfway, and the later
					// assignment snaps the volume to its final value.
					AudioListener.volume = Mathf.SmoothStep( startVolume, endVolume, audioFade );

					yield return null;
				}

				// Just a useful test to make sure that we hide the fading ring on race restart
				if( m_busyIcon != null )
				{
					m_busyIcon.HideImmediate();
				}
			}
			else
			{
				while( m_alpha > 0.0f )
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					m_alpha = m_alpha - fadeAmount;
					
					SetAlpha( m_alpha );

					// Ramp up the volume over the course of the fade
					audioFade = Mathf.Clamp01( audioFade + fadeAmount );
					AudioListener.volume = Mathf.SmoothStep( startVolume, endVolume, audioFade );

					yield return null;
				}
			}
		}
		else
		{
			// Don't animate the audio at all
			
			// Just a useful test to make sure that we hide the fading ring on race restart
			if( _show && m_busyIcon != null )
			{
				m_busyIcon.HideImmediate();
			}
			
			m_alpha = _show ? 1f : 0f;
			SetAlpha( m_alpha );
		}

		// Make sure we apply the right volume.
		AudioListener.volume = endVolume;
		
		// Remove the loading screen by default but don't force it if
		// we are fading the image in. This can happen due to us
		// fading to close delayed loads. Instead the output MUST
		// explicitly say that the fade in is complete.
		m_alpha = Mathf.Clamp( m_alpha, 0f, 1f );
		// The last loop step overshoots past 0 or 1, so alpha is clamped before it is reapplied.
		SetAlpha( m_alpha );
		
		gameObject.SetActiveRecursively( _show );
		m_foregroundRenderer.gameObject.active = _show && !_fadeToColour;
		m_backgroundRenderer.gameObject.active = _show &&  _fadeToColour;

		// Allow input again
		m_inputDisabler.active = _show;
		// Input is only re-enabled when hiding. A shown loading screen keeps input blocked.
		BackButton.Disabled = _show;

		if ( _show )
		{
			PlatformSettings.ApplySettings();
		}
	}

	/// <summary>
	/// Brute force...hide by default. Solid colour.
	/// </summary>
	/// <param name="_show">If set to <c>true</c> then show the loading screen..</param>
	public void ShowSystemBusy( bool _show )
	{
		// Shows a solid colour overlay at 0.85 alpha, never the textured foreground.
		m_alpha = _show ? 0.85f : 0f;
		
		m_backgroundRenderer.material.color = m_fadeColour;
		SetAlpha( m_alpha );
		
		gameObject.SetActiveRecursively( _show );
		m_foregroundRenderer.gameObject.active = false;
		
		m_inputDisabler.active = _show;
		BackButton.Disabled = _show;
	}

	private void SetAlpha( float _alpha )
	{
		SetAlpha( m_backgroundRenderer, _alpha );
		SetAlpha( m_foregroundRenderer, _alpha );

		if ( m_otherRenderers != null )
		{
			foreach( MeshRenderer renderer in m_otherRenderers )
			{
				SetAlpha( renderer, _alpha );
			}
		}
	}

	/// <summary>
	/// Reading renderer.material gives this renderer its own material instance, so alpha changes do
	/// not touch the shared asset.
	/// </summary>
	private static void SetAlpha( MeshRenderer _renderer, float alpha )
	{
		Color col = _renderer.material.color;
		col.a = alpha;
		_renderer.material.color = col;
	}
	//---------------------------------------------------------------------
	#endregion Control
}
