using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Graphics/Lightmap Sampler")]
public class LightmapSampler : MonoBehaviour
{
	private const string p_lightmap = "_Lightmap";

	private const string p_lmMatR1 = "p_lmMatR1";
	private const string p_lmMatR2 = "p_lmMatR2";

	private const string p_lightDirOS = "p_lightDirOS";
	private const string p_halfVecOS = "p_halfVecOS";

	private bool m_constantExtraction;

	private Vector4 m_row1;
	private Vector4 m_row2;

	private Transform m_transform;

	// Multiple materials may exist if the renderer has multiple sub-meshes.
	private Material[] m_materials;

	// Collection of lightmaps used by the scene.
	private Texture2D[] m_lightmapTextures;

	/// <summary>
	/// Starting at -1 ensures that the first valid index always binds a texture.
	/// </summary>
	private int m_currentLightmapIndex = -1;

	private Color m_coarseLighting;

	public Color CoarseLighting { get { return m_coarseLighting; } }

	private void Awake()
	{
		m_transform = transform;
		// The value stays white until a coarse sample is taken.
		m_coarseLighting = new Color(1f, 1f, 1f, 1f);
	}

	/// <summary>
	/// Each distinct shared material maps to one clone, so renderers that shared a material still
	/// share its clone.
	/// </summary>
	private struct MaterialPair
	{
		public Material original;
		public Material clone;

		public MaterialPair(Material original, Material clone)
		{
			this.original = original;
			this.clone = clone;
		}
	}

	private void Start()
	{
		var renderers = new List<Renderer>();
		renderers.AddRange(GetComponentsInChildren<MeshRenderer>());
		renderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());

		var originalToCloneMap = new List<MaterialPair>();

		// Some renderer will be instantiated if they don't as a clone already.
		int rendererWithLightmapOverride = 0;
		foreach (var currentRenderer in renderers)
		{
			var currentMaterials = currentRenderer.sharedMaterials;

			// This becomes true if any material on this renderer is a candidate.
			bool containsLightmapOverride = false;
			for (int i = 0; i < currentMaterials.Length; i++)
			{
				var currentMaterial = currentMaterials[i];

				// Only if the material has a field for the lightmap.
				if (currentMaterial.HasProperty(p_lightmap))
				{
					// Is there a clone for this material already?
					Material cloneMaterial = null;
					foreach (var pair in originalToCloneMap)
					{
						if (currentMaterial == pair.original)
						{
							cloneMaterial = pair.clone;
							break;
						}
					}

					// If not, create one, if the current material does seem to be
					// a clone, assume so.
					if (cloneMaterial == null)
					{
						// Unity appends "(Clone)" to instantiated materials, so such a material is
						// already per-object and is reused as is.
						if (currentMaterial.name.EndsWith("(Clone)"))
						{
							cloneMaterial = currentMaterial;
						}
						else
						{
							cloneMaterial = new Material(currentMaterial);
						}

						originalToCloneMap.Add(new MaterialPair(currentMaterial, cloneMaterial));
					}

					// sharedMaterials returns a copy of the array, so changes take effect only
					// when written back below.
					currentMaterials[i] = cloneMaterial;

					containsLightmapOverride = true;
				}
			}

			// Only copy back the array if changed.
			if (containsLightmapOverride)
			{
				currentRenderer.sharedMaterials = currentMaterials;

				rendererWithLightmapOverride++;
			}
		}

		// Cache the material instances to set the textures and matrices.
		m_materials = new Material[originalToCloneMap.Count];
		int materialIndex = 0;
		foreach (var pair in originalToCloneMap)
		{
			m_materials[materialIndex++] = pair.clone;
		}

		var lightmapData = LightmapSettings.lightmaps;

		m_lightmapTextures = new Texture2D[lightmapData.Length];
		for (int i = 0; i < m_lightmapTextures.Length; i++)
		{
			// Entries keep the scene's lightmap order, so lighting.lightmapIndex indexes this
			// array directly.
			m_lightmapTextures[i] = lightmapData[i].lightmapFar;
		}
	}

	public void UpdateObjectSpaceParams(Transform rendererTransform)
	{
		var cameraTransform = MainCamera.Transform;
		if (cameraTransform == null)
		{
			return;
		}

		// Nothing in this class resets this flag. Once it is set, UpdateLightmapMatrix stops
		// writing the rows itself.
		m_constantExtraction = true;

		var localToObject = rendererTransform.position;
		var rotationInv = rendererTransform.rotation;
		// Negating x, y and z gives the conjugate, which is the inverse of a unit rotation, so
		// vectors are turned into object space.
		rotationInv.x = -rotationInv.x;
		rotationInv.y = -rotationInv.y;
		rotationInv.z = -rotationInv.z;

		var settings = RenderSettings.Get;

		var lightDirOS = settings.HighlightDirection;
		QuaternionUtils.QuaternionMul(ref lightDirOS.x, ref rotationInv);

		var viewDirOS = MainCamera.Transform.position - localToObject;
		QuaternionUtils.QuaternionMul(ref viewDirOS.x, ref rotationInv);

		// The half vector lies between the view direction and the negated highlight direction.
		var halfVecOS = (viewDirOS.normalized - lightDirOS).normalized;

		var row1 = m_row1;
		var row2 = m_row2;

		// This folds the renderer position into w, so a row applied to (local point, 1) gives the
		// same value as the original row applied to the world point.
		row1.w = (row1.x * localToObject.x + row1.y * localToObject.y + row1.z * localToObject.z) + row1.w;
		row2.w = (row2.x * localToObject.x + row2.y * localToObject.y + row2.z * localToObject.z) + row2.w;

		QuaternionUtils.QuaternionMul(ref row1.x, ref rotationInv);
		QuaternionUtils.QuaternionMul(ref row2.x, ref rotationInv);

		foreach (var material in m_materials)
		{
			material.SetVector(p_lightDirOS, lightDirOS);
			material.SetVector(p_halfVecOS, halfVecOS);
			material.SetVector(p_lmMatR1, row1);
			material.SetVector(p_lmMatR2, row2);
		}
	}

	public void UpdateForTrackSpline(TrackSpline _trackSpline, float _t)
	{
		Vector3 point, tangent, normal;
		float width;
		_trackSpline.InfoAtT(_t, out point, out tangent, out normal, out width);
		tangent.Normalize();

		UpdateForTrackSpline(_trackSpline, _t, point, normal, tangent, width);
	}

	public void UpdateForTrackSpline(TrackSpline _trackSpline, float _t, Vector3 _point, Vector3 _normal, Vector3 _tangent, float _width)
	{
		var lighting = _trackSpline.Lighting;
		if (lighting == null)
		{
			return;
		}

		var trackLightmapScaleOffset = lighting.trackUVScaleOffset;
		var lightmapTilingOffset = lighting.lightmapTilingOffset;

		// Find the T coordinate, which corresponds the UV coordinate along the track, on the lightmap.
		var realAreaS = _trackSpline.ReParamTtoS(_t) + lighting.m_lightmapPadding;
		var invRealAreaLength = 1f / (_trackSpline.Length + (2f * lighting.m_lightmapPadding));

		var lightmapT = (realAreaS * invRealAreaLength);
		// Flipping the frame together with T keeps U and V increasing the same way they do in the
		// lightmap.
		if (lighting.Reversed)
		{
			lightmapT = 1f - lightmapT;

			_normal = -_normal;
			_tangent = -_tangent;
		}

		var uvAdjustment = Vector4.zero;

		// U axis across the track on the lightmap is trivial.

		// Project the original world position of the object being lit onto the track's normal,
		// so that we know how much offset to apply to the U axis to get the correct sample
		// inside the coarse lighting info.
		var objectToCentre = m_transform.position - _point;
		// U reaches 0 or 1 at ±_width from the centre. For example, with a width of 4, an offset
		// of 2 gives 0.5 and then U = 0.75.
		var distAlongN = Vector3.Dot(objectToCentre, _normal) / _width;

		// Assume UVs are clamped, so apply the clamp here.
		var lightmapU = Mathf.Clamp01((distAlongN * 0.5f) + 0.5f);

		// T axis must be clamped because it can go outside the range of the mesh.
		var lightmapT01 = Mathf.Clamp01(lightmapT);

		var inTrackLightmapU = (lightmapU * trackLightmapScaleOffset.x) + trackLightmapScaleOffset.z;
		var inTrackLightmapV = (lightmapT01 * trackLightmapScaleOffset.y) + trackLightmapScaleOffset.w;

		if (lighting.HasCoarseSamples)
		{
			// Look up the coarse value for the lighting.
			m_coarseLighting = lighting.CoarseSample(lightmapU, lightmapT01);
		}

		uvAdjustment.z = lightmapTilingOffset.z + (lightmapTilingOffset.x * inTrackLightmapU);
		uvAdjustment.w = lightmapTilingOffset.w + (lightmapTilingOffset.y * inTrackLightmapV);

		var lightmapIndex = lighting.lightmapIndex;

		// For an index outside the scene lightmaps, the rows and texture keep their previous
		// values.
		if (m_lightmapTextures != null && lightmapIndex < m_lightmapTextures.Length)
		{
			// Calculate the matrix to project world coordinates of the object being
			// lit into the lightmap texture.
			var matrixScaler = (0.5f / _width) * trackLightmapScaleOffset.x * lightmapTilingOffset.x;

			var offsetU = (0.5f * trackLightmapScaleOffset.x) + trackLightmapScaleOffset.z;
			offsetU = (offsetU * lightmapTilingOffset.x) + lightmapTilingOffset.z;

			m_row1.x = _normal.x * matrixScaler;
			m_row1.y = _normal.y * matrixScaler;
			m_row1.z = _normal.z * matrixScaler;
			// This puts U at the track centre (0.5) exactly at _point.
			m_row1.w = offsetU - (matrixScaler * Vector3.Dot(_normal, _point));

			var matrixScalerV = invRealAreaLength * trackLightmapScaleOffset.y * lightmapTilingOffset.y;

			// The unclamped lightmapT is used here, so row2 stays linear beyond the track ends.
			// The V scale assumes _tangent has unit length, as the other overload ensures.
			var offsetV = (lightmapT * trackLightmapScaleOffset.y) + trackLightmapScaleOffset.w;
			offsetV = (offsetV * lightmapTilingOffset.y) + lightmapTilingOffset.w;

			m_row2.x = _tangent.x * matrixScalerV;
			m_row2.y = _tangent.y * matrixScalerV;
			m_row2.z = _tangent.z * matrixScalerV;
			m_row2.w = offsetV - (matrixScalerV * Vector3.Dot(_tangent, _point));

			// Only if it's a new lightmap.
			if (lightmapIndex != m_currentLightmapIndex)
			{
				m_currentLightmapIndex = lightmapIndex;
				UpdateLightmapTexture(m_lightmapTextures[lightmapIndex]);
			}

			// The rows are pushed on every call, but the texture only when the index changes.
			UpdateLightmapMatrix();
		}
	}

	public void UpdateForTrackHub(TrackHub _trackHub)
	{
		var lighting = _trackHub.Lighting;
		if (lighting == null)
		{
			return;
		}

		var hubTransform = _trackHub.transform;

		var trackLightmapScaleOffset = lighting.trackUVScaleOffset;
		var lightmapTilingOffset = lighting.lightmapTilingOffset;

		var uvAdjustment = Vector4.zero;

		// Convert world position to a local position for the hub.
		var localPos = hubTransform.InverseTransformPoint(m_transform.position);

		// Hub local x and z map linearly through the scale and offset, with no width division.
		var lightmapU = Mathf.Clamp01((localPos.x * trackLightmapScaleOffset.x) + trackLightmapScaleOffset.z);
		var lightmapT = Mathf.Clamp01((localPos.z * trackLightmapScaleOffset.y) + trackLightmapScaleOffset.w);

		if (lighting.HasCoarseSamples)
		{
			// Look up the coarse value for the lighting.
			m_coarseLighting = lighting.CoarseSample(lightmapU, lightmapT);
		}

		uvAdjustment.z = lightmapTilingOffset.z + (lightmapTilingOffset.x * lightmapU);
		uvAdjustment.w = lightmapTilingOffset.w + (lightmapTilingOffset.y * lightmapT);

		var lightmapIndex = lighting.lightmapIndex;

		if (m_lightmapTextures != null && lightmapIndex < m_lightmapTextures.Length)
		{
			// Calculate the matrix to project world coordinates of the object being
			// lit into the lightmap texture.
			var p = hubTransform.right;
			var matrixScaler = trackLightmapScaleOffset.x * lightmapTilingOffset.x;
			var offset = (trackLightmapScaleOffset.z * lightmapTilingOffset.x) + lightmapTilingOffset.z;
			m_row1.x = p.x * matrixScaler;
			m_row1.y = p.y * matrixScaler;
			m_row1.z = p.z * matrixScaler;
			m_row1.w = offset - (matrixScaler * Vector3.Dot(p, hubTransform.position));

			p = hubTransform.forward;
			var matrixScalerV = trackLightmapScaleOffset.y * lightmapTilingOffset.y;
			var offsetV = (trackLightmapScaleOffset.w * lightmapTilingOffset.y) + lightmapTilingOffset.w;

			m_row2.x = p.x * matrixScalerV;
			m_row2.y = p.y * matrixScalerV;
			m_row2.z = p.z * matrixScalerV;
			m_row2.w = offsetV - (matrixScalerV * Vector3.Dot(p, hubTransform.position));

			// Only if it's a new lightmap.
			if (lightmapIndex != m_currentLightmapIndex)
			{
				m_currentLightmapIndex = lightmapIndex;
				UpdateLightmapTexture(m_lightmapTextures[lightmapIndex]);
			}

			UpdateLightmapMatrix();
		}
	}

	private void UpdateLightmapMatrix()
	{
		// The light extraction is "constant" if it's the same for all objects this frame.
		//	In this case we don't set the matrix here because the code elsewhere will set
		//	the static for all the objects at once, rather than doing this for every mesh.
		if (!m_constantExtraction)
		{
			foreach (var material in m_materials)
			{
				material.SetVector(p_lmMatR1, m_row1);
				material.SetVector(p_lmMatR2, m_row2);
			}
		}
	}

	private void UpdateLightmapTexture(Texture lightmap)
	{
		// Every clone gets the same lightmap, since one sampler lights the whole object.
		foreach (var material in m_materials)
		{
			material.SetTexture(p_lightmap, lightmap);
		}
	}
}
