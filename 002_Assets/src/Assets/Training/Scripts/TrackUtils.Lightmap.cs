using UnityEngine;

public partial class TrackUtils
{
	// The geometry a spline's lightmap is baked from (see AppendSplineLightmapGeometry and SplineLightmapGeometryRequirements):
	// tangentialDivisions.Length + 2 rows of c_numDivisionsW vertices from vertex 0, in the spline's own space.
	// Rows 1..n are the rows of the track's mesh (as FillVertexData makes them, unreversed), raised along the
	// track's up by the lighting tweak; rows 0 and n+1 repeat the first and last rows pushed c_defaultLightmapPadding
	// back and forward along the track, so that the lightmap's padding at each end (as in TrackHub's lightmap geometry)
	// is baked from geometry too. uv2 is laid out as FillVertexData lays out the track mesh's uv2: x across the track,
	// y the running length with the padding at both ends, both scaled by the longer of that length and twice the widest
	// width, so that the baked lightmap lines up with the track mesh; the padding rows take y = 0 and the far end.
	// o_uvBounds is how far the layout reaches on each axis: the part of the unit square it fills.
	static void FillLightmapVertexData(TrackNode[] nodes, float[] tangentialDivisions, TrackLightingTweak _lightingTweak, Vector3[] o_vertices, Vector2[] o_uv2, out Vector2 o_uvBounds)
	{
		int numDivisions = tangentialDivisions.Length;
		int numRows = numDivisions + 2;
		int numVertices = numRows * c_numDivisionsW;

		float lightmapX = c_defaultLightmapPadding;
		float maxSectionHeight = 0f;
		Vector3 lastPosition = nodes[0].position;

		int currentIndex = 0;
		for (int row = 0; row < numRows; ++row)
		{
			bool startPadding = (row == 0);
			bool endPadding = (row == numRows - 1);
			float t = tangentialDivisions[Mathf.Clamp(row - 1, 0, numDivisions - 1)];

			Vector3 position, tangent, normal;
			float width;
			InfoAtT(nodes, t, out position, out tangent, out normal, out width);
			Vector3 up = UpAtT(nodes, t);
			maxSectionHeight = Mathf.Max(maxSectionHeight, width);

			float rowX;
			if (startPadding)
			{
				position -= tangent.normalized * c_defaultLightmapPadding;
				rowX = 0f;
			}
			else if (endPadding)
			{
				position += tangent.normalized * c_defaultLightmapPadding;
				lightmapX += c_defaultLightmapPadding;
				rowX = lightmapX;
			}
			else
			{
				lightmapX += (position - lastPosition).magnitude;
				lastPosition = position;
				rowX = lightmapX;
			}

			float tweakHeight = (_lightingTweak != null) ? _lightingTweak.HeightAt(t) : 0f;

			float[] xSectDist = CrossSectionDistributionAtT(nodes, t);
			for (int wDivIdx = 0; wDivIdx < c_numDivisionsW; ++wDivIdx)
			{
				float w = xSectDist[wDivIdx];
				float lightT = w * 0.5f + 0.5f;
				float unitHeight = HeightAtT(nodes, t, w, false);

				if (o_vertices != null)
					o_vertices[currentIndex] = position + w * width * normal + up * (unitHeight + tweakHeight);
				if (o_uv2 != null)
					o_uv2[currentIndex] = new Vector2(lightT, rowX);
				++currentIndex;
			}
		}

		float maxUdeformation = maxSectionHeight * 2f;
		float lightmapXRange = Mathf.Max(maxUdeformation, lightmapX);
		float texelScale = maxUdeformation / lightmapXRange;
		float vScale = 1f / lightmapXRange;

		if (o_uv2 != null)
		{
			for (int n = 0; n < numVertices; ++n)
			{
				o_uv2[n].x = Mathf.Clamp01(o_uv2[n].x * texelScale);
				o_uv2[n].y = Mathf.Clamp01(o_uv2[n].y * vScale);
			}
		}

		o_uvBounds = new Vector2(texelScale, lightmapX * vScale);
	}
}
