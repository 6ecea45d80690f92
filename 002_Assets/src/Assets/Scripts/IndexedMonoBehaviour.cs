using UnityEngine;
using System;


/// <summary>
/// A template class that automatically stores a global index to each object of a scene.
/// </summary>
/// <typeparam name="T"></typeparam>
public class IndexedMonoBehaviour<T> : MonoBehaviour 
	where T : IndexedMonoBehaviour<T> 
{


	// an global index that is specific to each object of each derived type, and which is stable at runtime.
	
	public int Index { get { return m_index; }	}
	/// <summary>
	/// Stays 0 until BuildAll runs, after which it equals the object's position in All.
	/// </summary>
	int	m_index = 0;



	//template array, specific to each derived type:
	private static T[]	s_all = null;
	
	
	/// <summary>
	/// A flat, sorted array of references to all instances of 
	/// every object of type derived from IndexedMonoBehaviour.
	/// </summary>
	public static T[] All { get{ 
			// Rebuilt lazily: a null cache, cleared whenever any instance wakes or is destroyed,
			// forces a rescan of the scene.
			if(s_all == null) BuildAll();
			return s_all; 
		} }





	// Use this for initialization
	protected virtual void Awake () 
	{
		// One instance appearing invalidates the indices of every instance of this type.
		s_all = null;
	}
	protected virtual void OnDestroy()
	{
		s_all = null;
	}
	protected virtual void Start () 
	{
		if(s_all == null) BuildAll();
	}




	
	// This function populates all metadata fields, in particular each object's index and the array of all objects.
	// It's static, determined at run-time, and doesn't rely on the order of scene traversal.
	private static void BuildAll () 
	{
		Type thisType = typeof(T);
		UnityEngine.Object[] found = FindObjectsOfType(thisType);
		
		// Obstacles are ordered by position and other types by name, so an index does not depend
		// on FindObjectsOfType order.
		bool isObstacle = (thisType == typeof(TrackObstacle));
		if ( isObstacle )
		{
			Array.Sort<UnityEngine.Object>(found, 0, found.Length, new GameObjectUtils.CompareByPosition());
		}
		else
		{
			Array.Sort<UnityEngine.Object>(found, 0, found.Length, new GameObjectUtils.CompareByName());
		}
		
		s_all = new T[found.Length];
		
		for( int i = 0; i != found.Length; i++)
		{
			T thisT = found[i] as T;
			thisT.m_index = i;
			s_all[i] = thisT;
		}
	}

}
