using System.Collections;
using UnityEngine;


/// <summary>
/// Plays a series of fullscreen movies during initial app bootup.
/// </summary>
public class MoviePlayer : MonoBehaviour
{
	public string[] m_movies = null;
	
	public GameObject m_raceControlPrefab;
	
	IEnumerator Start()
	{
		// The first logo is an image rather than a movie, so it is skipped here.
		if ( m_movies != null && Platform.IsMoviePlayerAvailable )
		{
			for( int i = 0; i < m_movies.Length; i++ )
			{
				if (i == 0) continue;
				
				string name = m_movies[i];
				//Wait a few frames in case the movie texture (for fading) would be visible
				yield return null;
				yield return null;
				Handheld.PlayFullScreenMovie( name, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit );

				// Breathing space between movies.
				if( i < m_movies.Length - 1 )
				{
					// The pause happens only between movies, never after the last one.
					yield return YieldCache.WaitForOneSecond;
				}
			}
			
			// Clean up.
			System.GC.Collect();
		}
		
		// At least one frame always passes, even when no movies play.
		yield return null;

		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		// An existing RaceControl is reused; otherwise the prefab is spawned, and it must carry a
		// GameManager.
		if( raceControl == null )
		{
			raceControl = Instantiate(m_raceControlPrefab) as GameObject;
		}
		
		GameManager gameManager = raceControl.GetComponent<GameManager>();
		gameManager.BootToTitleScreen();
	}
}
