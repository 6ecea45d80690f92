/*
 * Merges every enabled StaticSpotlightFan into one batch mesh of fans when the level starts. It
 * uses the same rule as the flares: each fan marks itself initialised in Start, and only the Start
 * that finds all enabled fans initialised builds the mesh. Each fan gets a centre vertex and eight
 * perimeter vertices, all at the fan's world position. Direction, spread and shape are carried in
 * the normals, tangents and both UV sets, taken from the fan's own Light or its parent's.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Static Spotlight Fan")]
public class StaticSpotlightFan : MonoBehaviour {
    // Static because the whole point is for it to be initialised when loading the level
    // (and not arbitrarily at whatever time is required when build mesh
    // data depends on a bunch of light-dependant flare objects)
    public static bool s_staticSpotlightFansEnabled = true;

    private bool m_init = false;

    public bool m_horizontal = false;
    public float m_horizontalLerp = 0.0f;

    public float m_intensityScale = 1.0f;
    public float m_radiusScale = 1.0f;
    public float m_angleScale = 1.0f;

    void Start() {
        if (!s_staticSpotlightFansEnabled) {
            return;
        }

        m_init = true;

        bool allInitialisedAlready = true;
        StaticSpotlightFan[] lights = FindObjectsOfType(typeof(StaticSpotlightFan)) as StaticSpotlightFan[];

        int activeLights = 0;
        // The break leaves activeLights short, but the count is only used when the loop ran to the
        // end.
        foreach (StaticSpotlightFan light in lights) {
            if (light.enabled) {
                activeLights++;

                if (!light.m_init) {
                    allInitialisedAlready = false;
                    break;
                }
            }
        }

        if (allInitialisedAlready && activeLights > 0) {
            // MESH DATA

            GameObject go = new GameObject("StaticSpotlightFan Batch Object");
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;

            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();

            renderer.material = lights[0].GetComponent<MeshRenderer>().material;
            renderer.castShadows = false;
            renderer.receiveShadows = false;

            Mesh mesh = new Mesh();

            // With 8 fan points, each light takes 9 vertices and 7 triangles, which is 21 indices.
            int numPointsPerFan = 8;

            // Create space for a centre vertex plus the fan points per light
            int numVertices = activeLights * (numPointsPerFan + 1);
            // (points - 1) tris per light, 3 indices per tri
            int numIndices = activeLights * ((numPointsPerFan - 1) * 3);

            Vector3[] v = new Vector3[numVertices];
            Color[] c = new Color[numVertices];
            Vector2[] u = new Vector2[numVertices];
            Vector2[] u2 = new Vector2[numVertices];
            Vector3[] normals = new Vector3[numVertices];
            Vector4[] tangents = new Vector4[numVertices];

            int vIndex = 0;

            for (int i = 0; i < lights.Length; i++) {
                if (lights[i].enabled) {
                    Vector3 pos = lights[i].transform.position;
                    Color origColor = Color.white;
                    float radius = 8.0f;
                    float angle = 45.0f;
                    Vector3 origDirection = Vector3.right;

                    Light light = lights[i].GetComponent<Light>();
                    if (light == null) {
                        // Get it from the parent
                        light = lights[i].transform.parent.GetComponent<Light>();
                    }

                    if (light != null) {
                        // Without a Light the defaults are white, radius 8, a 45-degree angle and
                        // direction +X. With one, colour is light colour times intensity times
                        // 0.075 and m_intensityScale, radius is a fifth of the range times
                        // m_radiusScale, and the angle is the spot angle times m_angleScale.
                        origColor = (light.color * light.intensity) * 0.075f * lights[i].m_intensityScale;
                        radius = light.range * 0.2f * lights[i].m_radiusScale;
                        angle = light.spotAngle * lights[i].m_angleScale;
                        origDirection = light.transform.forward.normalized;
                        // m_horizontalLerp pulls the direction's height toward zero before
                        // renormalising: 0 keeps it, and 1 makes it horizontal.
                        origDirection.y = Mathf.Lerp(origDirection.y, 0.0f, lights[i].m_horizontalLerp);
                        origDirection.Normalize();
                    }

                    // Desaturate ever so slightly
                    float saturation = 0.6f;
                    float luminance = Mathf.Max(origColor.r, Mathf.Max(origColor.g, origColor.b));
                    origColor.r = luminance - (luminance - origColor.r) * saturation;
                    origColor.g = luminance - (luminance - origColor.g) * saturation;
                    origColor.b = luminance - (luminance - origColor.b) * saturation;

                    // Every vertex of this fan shares this tangent, which is the flattened
                    // direction with w set to -1.
                    Vector4 origTangent = new Vector4(origDirection.x, origDirection.y, origDirection.z, -1.0f);

                    // The centre vertex gets alpha 0, zero UVs and a +X normal, while the
                    // perimeter vertices carry the radius in their alpha.
                    origColor.a = 0.0f;
                    // Center
                    v[vIndex] = pos;
                    c[vIndex] = origColor;

                    u[vIndex].x = 0.0f;
                    u[vIndex].y = 0.0f;

                    u2[vIndex].x = 0.0f;
                    u2[vIndex].y = 0.0f;

                    normals[vIndex] = Vector3.right;
                    tangents[vIndex] = origTangent;

                    vIndex++;

                    float halfAngleRad = angle * 0.5f * Mathf.Deg2Rad;
                    float cosHalfAngleRad = Mathf.Cos(halfAngleRad);
                    float sinHalfAngleRad = Mathf.Sin(halfAngleRad);
                    float sinHalfAngleRad2 = sinHalfAngleRad * sinHalfAngleRad;

                    // Dividing by the cosine of the half angle lengthens the radius, e.g. a
                    // 60-degree spot gives cos 30° ≈ 0.866, or about 1.155 times the radius.
                    radius *= 1.0f / cosHalfAngleRad;

                    // Points around circle perimeter
                    for (int p = 0; p < numPointsPerFan; p++) {
                        // howFar runs from 0 to 1 over the points (p = 7 gives 1), so
                        // relativeAngle spans -angle/2 to +angle/2 across the fan.
                        float howFar = ((float)p) / (float)(numPointsPerFan - 1);
                        float relativeAngle = (howFar - 0.5f) * angle;
                        float relativeAngleRad = relativeAngle * Mathf.Deg2Rad;
                        Vector3 relativeDirection = Vector3.zero;
                        // relativeDirection is the unit vector (cos, 0, sin) of that angle and is
                        // stored as the vertex normal.
                        relativeDirection.x = Mathf.Cos(relativeAngleRad);
                        relativeDirection.z = Mathf.Sin(relativeAngleRad);

                        // sin² of the half angle minus z² is zero at both fan edges, so the clamp
                        // keeps the root real and gives 0.001 there, rising toward the half
                        // angle's sine near the middle. Horizontal fans store -1 instead, and uv2
                        // keeps this value with z.
                        float forwardOnX = Mathf.Sqrt(Mathf.Max(sinHalfAngleRad2 - relativeDirection.z * relativeDirection.z, 0.000001f));
                        if (lights[i].m_horizontal) {
                            forwardOnX = -1.0f;
                        }

                        // u walks a quarter circle, from (1,0) at the first point to (0,1) at the
                        // last.
                        float uAngle = howFar * Mathf.PI * 0.5f;
                        origColor.a = radius / 32.0f;
                        v[vIndex] = pos;
                        c[vIndex] = origColor;
                        u[vIndex].x = Mathf.Cos(uAngle);
                        u[vIndex].y = Mathf.Sin(uAngle);
                        u2[vIndex].x = forwardOnX;
                        u2[vIndex].y = relativeDirection.z;
                        normals[vIndex] = relativeDirection;
                        tangents[vIndex] = origTangent;
                        vIndex++; 
                    }
                }
            }

            mesh.vertices = v;
            mesh.colors = c;
            mesh.uv = u;
            mesh.uv2 = u2;
            mesh.normals = normals;
            mesh.tangents = tangents;

            int[] t = new int[numIndices];

            int vBase = 0;
            int tIndex = 0;

            for (int i = 0; i < activeLights; i++) {
                for (int j = 0; j < numPointsPerFan - 1; j++) {
                    // Triangles fan out from the centre as (0, j+1, j+2) for j from 0 to 6, and
                    // then the base moves on by 9 vertices.
                    t[tIndex++] = vBase;
                    t[tIndex++] = vBase + (j + 1);
                    t[tIndex++] = vBase + (j + 2);
                }

                vBase += numPointsPerFan + 1;
            }

            mesh.triangles = t;

            Bounds b = new Bounds();
            b.center = Vector3.zero;
            // Bounds of 1e8 on each axis keep the batch from being frustum-culled as a whole.
            b.extents = new Vector3(1e8f, 1e8f, 1e8f);
            mesh.bounds = b;

            filter.mesh = mesh;
        }
    }
}
