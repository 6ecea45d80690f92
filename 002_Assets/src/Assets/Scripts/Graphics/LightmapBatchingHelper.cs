/*
 * Replaces the shared materials of every lightmapped MeshRenderer under this object with copies,
 * one copy per pair of source material and lightmap index. Renderers that share both the material
 * and the lightmap end up sharing one copy, while the same material on a different lightmap gets
 * its own copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Graphics/Lightmap Batching Helper")]
public class LightmapBatchingHelper : MonoBehaviour
{
	struct Key
	{
		public Material	m_srcMaterial;
		public int		m_lightmapIndex;
	};

	/// <summary>
	/// Two keys are equal only when both the lightmap index and the material match; the hash XORs
	/// the two fields' hashes.
	/// </summary>
	private class KeyComparer : IEqualityComparer<Key>
	{
		public bool Equals( Key _lhs, Key _rhs )
		{
			return ( _lhs.m_lightmapIndex == _rhs.m_lightmapIndex && _lhs.m_srcMaterial == _rhs.m_srcMaterial );
		}

		public int GetHashCode( Key _key )
		{
			return ( _key.m_lightmapIndex.GetHashCode() ^ _key.m_srcMaterial.GetHashCode() );
		}
	}

	void Start()
	{
		var duplicateMats = new Dictionary<Key, Material>( new KeyComparer() );

		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		for( int i=0; i<meshRenderers.Length; ++i )
		{
			// A negative index means the renderer has no lightmap, so its materials are left
			// alone.
			if( meshRenderers[ i ].lightmapIndex < 0 )
			{
				continue;
			}

			Material[] mats = meshRenderers[ i ].sharedMaterials;
			for( int j=0; j<mats.Length; ++j )
			{
				Material srcMaterial = mats[ j ];

				Key key;
				key.m_srcMaterial = srcMaterial;
				key.m_lightmapIndex = meshRenderers[ i ].lightmapIndex;

				// The first renderer using this pair creates the copy; later ones reuse it.
				if( !duplicateMats.ContainsKey( key ) )
				{
					duplicateMats[ key ] = new Material( srcMaterial );
				}
				mats[ j ] = duplicateMats[ key ];
			}
			// Assigning the edited array back is what applies the replacements to the renderer.
			meshRenderers[ i ].sharedMaterials = mats;
		}

	}
}
