/*
 * Builds, once at Start, a flat vertex-coloured strip mesh for one light shaft: a 9 by 7 vertex
 * grid whose colour fades to zero along both edges and both ends. The shaft points along the
 * configured pitch and the yaw of the object tagged "MainLight", and its colour can be taken from
 * that light. After building its own mesh, each shaft checks every LightShaft in the scene. The
 * shaft that finds all of them initialised combines them into one static batch.
 */
using UnityEngine;


public class LightShaft : MonoBehaviour
{
	public float m_length = 30.0f;
	public float m_width = 7.0f;
	public Color m_colour = Color.white;
	public bool m_colourFromLight = true;
	public float m_intensity = 1.0f;
	
	public float m_verticalAngle;
	
	bool m_init = false;
	
	void Start()
	{
		// Returning here leaves no mesh and leaves m_init false, so no shaft in the scene can pass
		// the batching check below.
		if( !PlatformSettings.EnableLightShafts )
		{
			return;
		}
			
		Color colour = m_colour;
		float verticalAngle = m_verticalAngle;
		float horizontalAngle = 0.0f;
		float zAngle = 0.0f;
		
		GameObject lightObj = GameObject.FindGameObjectWithTag("MainLight");
		if( lightObj != null )
		{
			// Only the light's yaw is used; the pitch always comes from m_verticalAngle.
			horizontalAngle = lightObj.transform.rotation.eulerAngles.y;
			
			if( m_colourFromLight )
			{
				Light l = lightObj.GetComponent<Light>();
				if( l != null )
				{
					colour = l.color;
					// The RGB channels are scaled by the light intensity, and alpha is left as it
					// is.
					colour.r *= l.intensity;
					colour.g *= l.intensity;
					colour.b *= l.intensity;
				}
			}	
		}
		
		// v is the direction along the shaft's length; k is the horizontal axis perpendicular to
		// it, and it spreads the shaft's width.
		Vector3 v = Quaternion.Euler(verticalAngle, horizontalAngle, zAngle) * Vector3.forward;		
		Vector3 k = -Vector3.Cross(Vector3.up, v).normalized;
		
		colour.r *= m_intensity;
		colour.g *= m_intensity;
		colour.b *= m_intensity;
		
		Mesh mesh = new Mesh();
		
		int sections = 8;
		int slices = 6;
		// With 8 sections and 6 slices there are 9 x 7 = 63 vertices and 8 x 6 quads x 6 = 288
		// triangle indices.
		int v2Count = (sections+1) * (slices+1);
		int tCount = sections * slices * 6;
		int halfWayIndex = 2;
		
		Vector3[] v2Array = new Vector3[v2Count];
		Color[] cArray = new Color[v2Count];
		
		const float kRelativeWidth = 0.17322835f;
		float halfWayPercent = (float)halfWayIndex / (float)slices;
		float periodicInsertion = 3.5f;
		float vertexDecay = 4.0f;
		float sectionDecay = 3.0f;
		
		int index = 0;
		for( int slice = 0; slice < slices+1; slice++ )
		{
			float fSlice = (float)slice / (float)slices;			
			if( fSlice < halfWayPercent )
			{
				// Piecewise remap: slices 0 to 2 cover [0, kRelativeWidth] and slices 2 to 6 cover
				// the rest. For example, slice 1 gives 0.5 * kRelativeWidth and slice 2 gives
				// exactly kRelativeWidth.
				fSlice = (fSlice / halfWayPercent) * kRelativeWidth;
			}
			else
			{
				fSlice = ((fSlice - halfWayPercent) / (1.0f - halfWayPercent)) * (1.0f - kRelativeWidth) + kRelativeWidth;
			}
			
			// The length falloff peaks at 1 where fSlice equals kRelativeWidth and decays as
			// 2.718^(-k x^2) on either side. For example, the far end gives 2.718^-3, about 0.05,
			// before it is forced to zero.
			float a;
			if( fSlice > kRelativeWidth )
			{
				a = ( fSlice - kRelativeWidth ) / ( 1.0f - kRelativeWidth );
				a = Mathf.Pow(2.718f, -sectionDecay * ( a * a ) );
			}
			else
			{
				a = fSlice / kRelativeWidth;			
				a = Mathf.Pow(2.718f, -vertexDecay * ( (1.0f-a) * (1.0f-a) ) );
			}
			
			if ( slice == 0 || slice == slices )
			{
				a = 0;
			}

			for( int section = 0; section < sections+1; section++ )
			{						
				float fSection = (float)section / (float)sections;
				// The width falloff b is 1 at the centre column and about 0.03 at the edges
				// (2.718^-3.5); the edge columns are then set to zero outright.
				float b = Mathf.Abs(fSection - 0.5f) * 2.0f;
				b = Mathf.Pow(2.718f, -periodicInsertion * ( b * b ) );
				
				if ( section == 0 || section == sections )
				{
					b = 0;
				}
				
				v2Array[index] = k * (m_width * (fSection - 0.5f)) + (v * (m_length * fSlice));
				// The vertex colour is the product of both falloffs, so every vertex on the border
				// of the grid is fully transparent.
				cArray[index] = colour * (b*a);
								
				index++;
			}
		}
		
		mesh.vertices = v2Array;
		mesh.colors = cArray;
		
		int[] trianglesArray = new int[tCount];
		
		int triOffsetIndex = 0;
		int triIndex = 0;
		for( int slice = 0; slice < slices; slice++ )
		{			
			for( int section = 0; section < sections ; section++ )
			{
				bool trianglesAltered = false;
				// Each quad's split diagonal is mirrored across the middle column and across row
				// halfWayIndex, so the triangulation is symmetric about that vertex.
				if ( section - sections/2 >= 0 )
				{
					trianglesAltered = true;
				}
				
				if ( slice >= halfWayIndex )
				{
					trianglesAltered = !trianglesAltered;
				}
				
				if ( trianglesAltered )
				{
					// 3   2 	1   3
					//   \ /	  \ 
					//    0		   2
					
					trianglesArray[triIndex++] = triOffsetIndex+1;
					trianglesArray[triIndex++] = triOffsetIndex+1+(sections+1);
					trianglesArray[triIndex++] = triOffsetIndex;	
					
					trianglesArray[triIndex++] = triOffsetIndex;
					trianglesArray[triIndex++] = triOffsetIndex+1+(sections+1);
					trianglesArray[triIndex++] = triOffsetIndex+(sections+1);
				}
				else
				{
					//    2		   1
					//   / \	  /
					// 0   1    0   3					

					trianglesArray[triIndex++] = triOffsetIndex;
					trianglesArray[triIndex++] = triOffsetIndex+1;
					trianglesArray[triIndex++] = triOffsetIndex+(sections+1);	
					
					trianglesArray[triIndex++] = triOffsetIndex+(sections+1);
					trianglesArray[triIndex++] = triOffsetIndex+1;
					trianglesArray[triIndex++] = triOffsetIndex+1+(sections+1);
				}
				
				triOffsetIndex++;
			}
			// Each row has one more vertex than it has quads, so this extra step skips the row's
			// last vertex and starts the next row at its first.
			triOffsetIndex++;
		}
		
		mesh.triangles = trianglesArray;
		
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshFilter.mesh = mesh;
		mesh.RecalculateBounds();
		
		m_init = true;
		
		// Light shafts are designed to be static objects in the scene, therefore can use
		// static batching to draw the number of meshes needed.
		// Only do this once - when *all* light shafts in the scene are initialised.
		
		bool readyForBatching = true;
		// Every shaft runs this after setting its own m_init. Only the last one to finish Start
		// sees all of them initialised, so Combine runs once. FindObjectsOfType returns active
		// objects only.
		LightShaft[] shafts = FindObjectsOfType(typeof(LightShaft)) as LightShaft[];
		foreach( LightShaft shaft in shafts )
		{
			if( ! shaft.m_init )
			{
				readyForBatching = false;
				break;
			}
		}
		
		if( readyForBatching )
		{
			GameObject[] objsToBatch = new GameObject[shafts.Length];
			for( int i = 0; i < shafts.Length; i++ )
			{
				objsToBatch[i] = shafts[i].gameObject;	
			}
			
			GameObject batchObj = new GameObject("LightShaft Batch Object");
			StaticBatchingUtility.Combine(objsToBatch, batchObj);
		}
	}
}
