/*
 * Builds one combined mesh of thin three-sided prisms, each running from a LightAttachment's
 * position to its attachment object's position. Every component's Start marks itself started and
 * then scans all LightAttachments. Only a Start that finds every enabled component with a target
 * already started builds the batch object. That object uses the first found component's renderer
 * material, white vertex colours and oversized bounds. Clearing s_lightAttachmentsEnabled makes
 * Start return early, which leaves m_init false so no batch is built.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Light Attachment")]
public class LightAttachment : MonoBehaviour
{
	private bool		m_init = false;
	public GameObject	m_attachment;
	public bool 		m_enableAutoLink = true;

	public static bool s_lightAttachmentsEnabled = true;

	// Use this for initialization
	void Start()
	{
		if ( false == s_lightAttachmentsEnabled )
		{
			return;
		}

		// Set before the scan so that the last component to start sees itself as started.
		m_init = true;

		bool allInit = true;
		LightAttachment[] allLightAttachments = GameObject.FindObjectsOfType(typeof(LightAttachment)) as LightAttachment[];
		int numLightAttachments = 0;
		foreach( LightAttachment lightAttachment in allLightAttachments )
		{
			// Components that are disabled or have no target are neither counted nor waited for.
			if( lightAttachment.enabled && lightAttachment.m_attachment != null )
			{
				numLightAttachments++;
		
				if( !lightAttachment.m_init )
				{
					allInit = false;
					break;
				}
			}
		}

		if( allInit && numLightAttachments > 0 )
		{
			// Placed at the origin with no rotation because the vertices are computed in world
			// space.
			GameObject gameObject = new GameObject( "LightAttachment Batch Object" );
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.rotation = Quaternion.identity;

			MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
			MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
			// Taken from element 0 of the found array, which need not be a counted component; that
			// object must have a MeshRenderer.
			meshRenderer.material = allLightAttachments[0].GetComponent<MeshRenderer>().material;
			meshRenderer.castShadows = false;
			meshRenderer.receiveShadows = false;

			Mesh mesh = new Mesh();

			// Three vertices ring the start point and three ring the end point.
			const int c_numVerticesPerLight = 6;
			const int c_numTrianglesPerLight = 3;

			int numVertices = numLightAttachments * c_numVerticesPerLight;
			// Despite the name, this is an index count: 3 sides x 2 triangles x 3 indices = 18 per
			// light.
			int numTriangles = numLightAttachments * (c_numTrianglesPerLight * 6 );
			Vector3[]	vertices = new Vector3[ numVertices ];
			Color[]		colours = new Color[ numVertices ];
			Vector2[]	uvs = new Vector2[ numVertices ];
			Vector3[]	normals = new Vector3[ numVertices ];

			float	halfWidth = 0.15f;
			// The three ring directions sit at -90, 30 and 150 degrees, i.e. (0,-1), (0.866,0.5)
			// and (-0.866,0.5), forming an equilateral cross-section.
			float startAngle = -90.0f * Mathf.Deg2Rad;
			float angleOffset = 360.0f / 3.0f * Mathf.Deg2Rad;
			Vector2 baseNormal = new Vector2( Mathf.Cos( startAngle ), Mathf.Sin( startAngle ) );
			Vector3 midNormal = (Vector3)new Vector2( Mathf.Cos( startAngle + angleOffset ), Mathf.Sin( startAngle + angleOffset ) );
			Vector3 topNormal = (Vector3)new Vector2( Mathf.Cos( startAngle + angleOffset * 2.0f ), Mathf.Sin( startAngle + angleOffset * 2.0f ) );

			int vertexIndex = 0;

			for( int i=0; i<allLightAttachments.Length; ++i )
			{
				if( allLightAttachments[i].enabled && allLightAttachments[i].m_attachment != null )
				{
					Vector3 start = allLightAttachments[i].transform.position;
					Vector3 end = allLightAttachments[i].m_attachment.transform.position;
					Vector3 segment = (end-start);
					Vector3 forward = segment.normalized;
					// right and up span the plane perpendicular to the segment, into which the 2D
					// ring directions are mapped below.
					Vector3 right = Vector3.Cross(forward, Vector3.forward).normalized;
					Vector3 up = Vector3.Cross( right, forward );

					// Pulls the end ring 0.1 units back toward the start.
					end -= forward * 0.1f;

					Vector3 baseN = right * baseNormal.x + up * baseNormal.y;
					Vector3 midN = right * midNormal.x + up * midNormal.y;
					Vector3 topN = right * topNormal.x + up * topNormal.y;

					Vector3 baseOffset = baseN * halfWidth;
					Vector3 midOffset = midN * halfWidth;
					Vector3 topOffset = topN * halfWidth;

					Color colour = Color.white;

					// Vertex order per light: start base, mid, top with u 0, 0.5, 1 and v 0, then
					// the same at the end with v 1.
					vertices[ vertexIndex ] = start + baseOffset;
					normals[ vertexIndex ] = baseN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 0.0f;
					uvs[ vertexIndex ].y = 0.0f;
					vertexIndex++;
					
					vertices[ vertexIndex ] = start + midOffset;
					normals[ vertexIndex ] = midN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 0.5f;
					uvs[ vertexIndex ].y = 0.0f;
					vertexIndex++;

					vertices[ vertexIndex ] = start + topOffset;
					normals[ vertexIndex ] = topN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 1.0f;
					uvs[ vertexIndex ].y = 0.0f;
					vertexIndex++;

					vertices[ vertexIndex ] = end + baseOffset;
					normals[ vertexIndex ] = baseN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 0.0f;
					uvs[ vertexIndex ].y = 1.0f;
					vertexIndex++;

					vertices[ vertexIndex ] = end + midOffset;
					normals[ vertexIndex ] = midN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 0.5f;
					uvs[ vertexIndex ].y = 1.0f;
					vertexIndex++;

					vertices[ vertexIndex ] = end + topOffset;
					normals[ vertexIndex ] = topN;
					colours[ vertexIndex ] = colour;
					uvs[ vertexIndex ].x = 1.0f;
					uvs[ vertexIndex ].y = 1.0f;
					vertexIndex++;
				}
			}

			mesh.vertices = vertices;
			mesh.colors = colours;
			mesh.uv = uvs;
			mesh.normals = normals;

			int[] triangles = new int[ numTriangles ];
		
			int triangleIndex = 0;
			vertexIndex = 0;
			// Walks the vertex blocks in the order they were filled, six per light. Each side is a
			// quad of two triangles: base-mid uses vertices 0,1,3,4, mid-top uses 1,2,4,5 and
			// top-base uses 2,0,5,3; for the first light the first triangle is 3,4,0.
			for( int i=0; i<numLightAttachments; ++i )
			{
				triangles[ triangleIndex++ ] = vertexIndex + 3;
				triangles[ triangleIndex++ ] = vertexIndex + 4;
				triangles[ triangleIndex++ ] = vertexIndex;
				triangles[ triangleIndex++ ] = vertexIndex;
				triangles[ triangleIndex++ ] = vertexIndex + 4;
				triangles[ triangleIndex++ ] = vertexIndex + 1;

				triangles[ triangleIndex++ ] = vertexIndex + 4;
				triangles[ triangleIndex++ ] = vertexIndex + 5;
				triangles[ triangleIndex++ ] = vertexIndex + 1;
				triangles[ triangleIndex++ ] = vertexIndex + 1;
				triangles[ triangleIndex++ ] = vertexIndex + 5;
				triangles[ triangleIndex++ ] = vertexIndex + 2;

				triangles[ triangleIndex++ ] = vertexIndex + 5;
				triangles[ triangleIndex++ ] = vertexIndex + 3;
				triangles[ triangleIndex++ ] = vertexIndex + 2;
				triangles[ triangleIndex++ ] = vertexIndex + 2;
				triangles[ triangleIndex++ ] = vertexIndex + 3;
				triangles[ triangleIndex++ ] = vertexIndex;

				vertexIndex += 6;
			}

			mesh.triangles = triangles;

			Bounds bounds = new Bounds();
			bounds.center = Vector3.zero;
			// Extents of 1e8 on every axis keep the combined mesh from being culled wherever its
			// prisms lie.
			bounds.extents = new Vector3(100000000.0f, 100000000.0f, 100000000.0f);
			mesh.bounds = bounds;

			meshFilter.mesh = mesh;
		}
	}
}
