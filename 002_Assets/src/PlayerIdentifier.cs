/*
 * Draws a flat, coloured marker quad for each of up to four players, placed wherever callers put
 * it through SetData. Static state is shared by every instance: Init lazily loads one material,
 * builds one quad mesh per player slot and allocates per-player shader data. SetShaderData pushes
 * that data into three global shader vectors. Each component spawns its own separate GameObject in
 * Start, using the mesh for its Index, and mirrors its enable, disable and destroy onto that
 * object, so Index must be set before Start runs.
 */
using System;
using UnityEngine;

public class PlayerIdentifier : MonoBehaviour
{
	private static void Init()
	{
		if (PlayerIdentifier.s_init)
		{
			return;
		}
		// Uses Unity's object truth test, so a destroyed material also counts as missing and is
		// reloaded.
		if (!PlayerIdentifier.s_material)
		{
			PlayerIdentifier.s_material = Resources.Load("Materials/PlayerIdentifier") as Material;
		}
		if (PlayerIdentifier.s_mesh == null)
		{
			PlayerIdentifier.s_mesh = new Mesh[4];
			for (int player = 0; player < 4; player++)
			{
				Mesh mesh = new Mesh();
				float zOffset = PlayerIdentifier.s_zOffset[player];

				// One quad lying flat in the xz plane, offset along z per player
				mesh.vertices = new Vector3[]
				{
					new Vector3(-PlayerIdentifier.s_halfWidth, 0f, zOffset + PlayerIdentifier.s_halfHeight),
					new Vector3(PlayerIdentifier.s_halfWidth, 0f, zOffset + PlayerIdentifier.s_halfHeight),
					new Vector3(-PlayerIdentifier.s_halfWidth, 0f, zOffset - PlayerIdentifier.s_halfHeight),
					new Vector3(PlayerIdentifier.s_halfWidth, 0f, zOffset - PlayerIdentifier.s_halfHeight)
				};
				mesh.uv = new Vector2[]
				{
					new Vector2(0f, 1f),
					new Vector2(1f, 1f),
					new Vector2(0f, 0f),
					new Vector2(1f, 0f)
				};

				// The alpha channel tells the shader which player this quad belongs to
				Color colour = Vehicle.GetBrightColourForPlayer(player);
				// Alpha steps through 0, 1/3, 2/3 and 1 by slot; for example, player 2 gets
				// 0.6666. All four vertices share that one colour.
				if (player == 0)
				{
					colour.a = 0f;
				}
				else if (player == 1)
				{
					colour.a = 0.3333f;
				}
				else if (player == 2)
				{
					colour.a = 0.6666f;
				}
				else if (player == 3)
				{
					colour.a = 1f;
				}
				mesh.colors = new Color[] { colour, colour, colour, colour };
				// Two triangles cover the quad, with vertices 0 and 1 on its +z edge and 2 and 3
				// on its -z edge.
				mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
				mesh.RecalculateBounds();
				PlayerIdentifier.s_mesh[player] = mesh;
			}
		}
		if (PlayerIdentifier.s_data == null)
		{
			// The structs start zeroed, so all three shader vectors stay zero until SetExtraData
			// fills a slot.
			PlayerIdentifier.s_data = new PlayerIdentifier.Data[4];
			PlayerIdentifier.SetShaderData();
		}
		PlayerIdentifier.s_init = true;
	}

	/// <summary>
	/// Packs players 0 to 3 into x, y, z and w of each vector; it reads all four slots, so s_data
	/// must already be allocated.
	/// </summary>
	private static void SetShaderData()
	{
		Vector4 v = Vector4.zero;
		v.x = PlayerIdentifier.s_data[0].m_alpha;
		v.y = PlayerIdentifier.s_data[1].m_alpha;
		v.z = PlayerIdentifier.s_data[2].m_alpha;
		v.w = PlayerIdentifier.s_data[3].m_alpha;
		Shader.SetGlobalVector("g_playerIdentifierAlpha", v);
		Vector4 v2 = Vector4.zero;
		v2.x = PlayerIdentifier.s_data[0].m_width;
		v2.y = PlayerIdentifier.s_data[1].m_width;
		v2.z = PlayerIdentifier.s_data[2].m_width;
		v2.w = PlayerIdentifier.s_data[3].m_width;
		Shader.SetGlobalVector("g_playerIdentifierWidth", v2);
		Vector4 v3 = Vector4.zero;
		v3.x = PlayerIdentifier.s_data[0].m_height;
		v3.y = PlayerIdentifier.s_data[1].m_height;
		v3.z = PlayerIdentifier.s_data[2].m_height;
		v3.w = PlayerIdentifier.s_data[3].m_height;
		Shader.SetGlobalVector("g_playerIdentifierHeight", v3);
	}

	private void Start()
	{
		PlayerIdentifier.Init();
		GameObject meshObject = new GameObject("PlayerIdentifier");
		this.m_meshTransform = meshObject.transform;
		this.m_meshTransform.rotation = Quaternion.identity;
		// m_index must lie in 0 to 3 or this indexing throws.
		meshObject.AddComponent<MeshFilter>().sharedMesh = PlayerIdentifier.s_mesh[this.m_index];
		MeshRenderer meshRenderer = meshObject.AddComponent<MeshRenderer>();
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.sharedMaterial = PlayerIdentifier.s_material;
	}

	private void OnEnable()
	{
		if (this.m_meshTransform != null)
		{
			this.m_meshTransform.gameObject.active = true;
		}
	}

	private void OnDisable()
	{
		if (this.m_meshTransform != null)
		{
			this.m_meshTransform.gameObject.active = false;
		}
	}

	private void OnDestroy()
	{
		if (this.m_meshTransform)
		{
			UnityEngine.Object.Destroy(this.m_meshTransform.gameObject);
		}
	}

	public void SetData(Vector3 _position, Vector3 _trackUp, Vector3 _vehicleForward)
	{
		if (this.m_meshTransform != null)
		{
			this.m_meshTransform.position = _position;
			// LookRotation maps the quad's local z axis onto the track up and turns its local y
			// axis, the quad normal, toward the vehicle forward.
			this.m_meshTransform.rotation = Quaternion.LookRotation(_trackUp, _vehicleForward);
		}
	}

	public void SetData(Vector3 _position)
	{
		if (this.m_meshTransform != null)
		{
			this.m_meshTransform.position = _position;
		}
	}

	/// <summary>
	/// Calls Init first so this works even before this component's Start; every call re-uploads all
	/// four players' values.
	/// </summary>
	public void SetExtraData(float _alpha, float _width, float _height)
	{
		PlayerIdentifier.Init();
		PlayerIdentifier.s_data[this.m_index].m_alpha = _alpha;
		PlayerIdentifier.s_data[this.m_index].m_width = _width;
		PlayerIdentifier.s_data[this.m_index].m_height = _height;
		PlayerIdentifier.SetShaderData();
	}

	public int Index
	{
		set
		{
			this.m_index = value;
		}
	}

	public static float s_width = 0f;

	public static float s_height = 0f;

	public static float[] s_zOffset = new float[4];

	/// <summary>
	/// Computed once when the class is initialised, from s_width and s_height as they stand then;
	/// later assignments to those fields do not resize the meshes.
	/// </summary>
	private static float s_halfWidth = PlayerIdentifier.s_width * 0.5f;

	private static float s_halfHeight = PlayerIdentifier.s_height * 0.5f;

	private static bool s_init = false;

	private Transform m_meshTransform;

	private int m_index;

	private static Material s_material;

	private static Mesh[] s_mesh;

	private static PlayerIdentifier.Data[] s_data;

	private struct Data
	{
		public float m_alpha;

		public float m_width;

		public float m_height;
	}
}
