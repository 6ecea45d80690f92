using UnityEngine;

// The soft round shadow under a vehicle: a quad lying on the track, one mesh per colour index whose vertex
// alpha tells the shader which blob it is; the blob's glow and alpha are passed to the shader as globals
// through RenderSettings.SetBlobShadowData.
public class ShadowBlob : MonoBehaviour
{
	private const int c_numBlobs = 4;

	public static float s_halfWidth = 1.5f;
	public static float s_halfLength = 2.5f;
	public static float s_heightOffset = 0.05f;

	private static Material s_material;
	private static Mesh[] s_mesh;

	private Transform m_meshTransform;
	private int m_index;
	private float m_alpha = 1.0f;
	private float m_glow = 0.0f;

	private static void Init()
	{
		if (s_material == null)
		{
			s_material = Resources.Load("Materials/ShadowBlob") as Material;
		}
		if (s_mesh == null)
		{
			s_mesh = new Mesh[c_numBlobs];
			for (int blob = 0; blob < c_numBlobs; ++blob)
			{
				Mesh mesh = new Mesh();

				// One quad lying flat in the xz plane, long along z
				mesh.vertices = new Vector3[]
				{
					new Vector3(-s_halfWidth, s_heightOffset, s_halfLength),
					new Vector3(s_halfWidth, s_heightOffset, s_halfLength),
					new Vector3(-s_halfWidth, s_heightOffset, -s_halfLength),
					new Vector3(s_halfWidth, s_heightOffset, -s_halfLength)
				};
				mesh.uv = new Vector2[]
				{
					new Vector2(0.0f, 1.0f),
					new Vector2(1.0f, 1.0f),
					new Vector2(0.0f, 0.0f),
					new Vector2(1.0f, 0.0f)
				};

				// The alpha channel tells the shader which blob this quad belongs to
				Color colour = Color.white;
				colour.a = (float)blob / (float)(c_numBlobs - 1);
				mesh.colors = new Color[] { colour, colour, colour, colour };
				mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
				mesh.RecalculateBounds();
				s_mesh[blob] = mesh;
			}
		}
	}

	private void Start()
	{
		Init();
		GameObject meshObject = new GameObject("ShadowBlob");
		m_meshTransform = meshObject.transform;
		m_meshTransform.position = transform.position;
		m_meshTransform.rotation = Quaternion.identity;
		meshObject.AddComponent<MeshFilter>().sharedMesh = s_mesh[m_index];
		MeshRenderer meshRenderer = meshObject.AddComponent<MeshRenderer>();
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.sharedMaterial = s_material;
		UpdateShaderData();
	}

	private void OnEnable()
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.gameObject.active = true;
		}
	}

	private void OnDisable()
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.gameObject.active = false;
		}
	}

	private void OnDestroy()
	{
		if (m_meshTransform != null)
		{
			Destroy(m_meshTransform.gameObject);
		}
	}

	public int Index
	{
		set
		{
			m_index = Mathf.Clamp(value, 0, c_numBlobs - 1);
		}
	}

	public void SetPosition(Vector3 _position)
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.position = _position;
		}
	}

	// _trackUp: the track surface's normal, _forward: the vehicle's heading
	public void SetTrackData(Vector3 _trackUp, Vector3 _forward)
	{
		if (m_meshTransform != null && _trackUp.sqrMagnitude > 0.0f && _forward.sqrMagnitude > 0.0f)
		{
			m_meshTransform.rotation = Quaternion.LookRotation(_forward, _trackUp);
		}
	}

	public void SetAlpha(float _alpha)
	{
		m_alpha = _alpha;
		UpdateShaderData();
	}

	public void SetGlowData(float _glow)
	{
		m_glow = _glow;
		UpdateShaderData();
	}

	private void UpdateShaderData()
	{
		RenderSettings renderSettings = SceneSettings.RenderSettings;
		if (renderSettings != null)
		{
			renderSettings.SetBlobShadowData(m_index, m_glow, m_alpha);
		}
	}
}
