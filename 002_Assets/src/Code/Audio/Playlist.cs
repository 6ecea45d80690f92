/*
 * A playlist's tracks plus the silence inserted between them.
 */
using UnityEngine;

public class Playlist : ScriptableObject
{
	public MusicTrack[] m_tracks;
	public float m_silenceBetweenTracks = 5.0f;
}
