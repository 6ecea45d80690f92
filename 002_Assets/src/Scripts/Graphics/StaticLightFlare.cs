/*
 * Merges every enabled StaticLightFlare into one batch mesh when the level starts. Each flare
 * marks itself initialised in Start and then checks all flares; only a Start that finds every
 * enabled flare already initialised builds the mesh. The mesh holds four vertices per flare, all
 * placed at the flare's world position and told apart by their corner UVs. Their colour comes from
 * the flare's own Light or its parent's, and their alpha carries the radius. Setting
 * s_staticLightFlaresEnabled to false before Start skips all of this.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Static Light Flare")]
public class StaticLightFlare : MonoBehaviour {
    // Static because the whole point is for it to be initialised when loading the level
    // (and not arbitrarily at whatever time is required when build mesh
    // data depends on a bunch of light-dependant flare objects)
    public static bool s_staticLightFlaresEnabled = true;

    private bool m_init = false;

    public float m_intensityScale = 1.0f;
    public float m_radiusScale = 1.0f;

    void Start() {
        if (!s_staticLightFlaresEnabled) {
            return;
        }

        m_init = true;

        bool allInitialisedAlready = true;
        StaticLightFlare[] lights = FindObjectsOfType(typeof(StaticLightFlare)) as StaticLightFlare[];

        int activeLights = 0;
        // The break leaves activeLights short, but the count is only used when no flare broke the
        // loop, and in that case it is complete.
        foreach (StaticLightFlare light in lights) {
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

            GameObject go = new GameObject("StaticLightFlare Batch Object");
            // Origin and identity rotation let the world positions written into the vertices be
            // used unchanged.
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;

            MeshFilter filter = go.AddComponent<MeshFilter>();
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();

            // The batch reuses the material of the first flare that FindObjectsOfType returned.
            renderer.material = lights[0].GetComponent<MeshRenderer>().material;
            renderer.castShadows = false;
            renderer.receiveShadows = false;

            Mesh mesh = new Mesh();
            // Create space for 4 verts per light
            int numVertices = activeLights * 4;
            // 2 tris per light, 3 indices per tri
            int numIndices = activeLights * 6;

            Vector3[] v = new Vector3[numVertices];
            Color[] c = new Color[numVertices];
            Vector2[] u = new Vector2[numVertices];

            int vIndex = 0;

            for (int i = 0; i < lights.Length; i++) {
                if (lights[i].enabled) {
                    Vector3 pos = lights[i].transform.position;
                    Color col = Color.white;
                    float radius = 8.0f;

                    Light light = lights[i].GetComponent<Light>();
                    if(light == null) {
                        // Get it from the parent
                        light = lights[i].transform.parent.GetComponent<Light>();
                    }

                    if (light != null) {
                        // Without a Light the defaults are white and radius 8. With one, colour is
                        // half the light colour times m_intensityScale, and radius is intensity
                        // times m_radiusScale.
                        col = light.color * 0.5f * lights[i].m_intensityScale;
                        radius = light.intensity * 1.0f * lights[i].m_radiusScale;
                    }
                    
                    // Desaturate ever so slightly
                    float saturation = 0.6f;
                    // Each channel keeps 60% of its distance below the brightest channel, e.g. (1,
                    // 0.5, 0) becomes (1, 0.7, 0.4).
                    float luminance = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
                    col.r = luminance - (luminance - col.r) * saturation;
                    col.g = luminance - (luminance - col.g) * saturation;
                    col.b = luminance - (luminance - col.b) * saturation;
                    // Alpha carries the radius divided by 32, so radius 8 gives 0.25.
                    col.a = radius / 32.0f; 

                    // The four vertices coincide; only their UVs (0,0), (1,0), (0,1) and (1,1)
                    // tell them apart.
                    v[vIndex] = pos;
                    v[vIndex + 1] = pos;
                    v[vIndex + 2] = pos;
                    v[vIndex + 3] = pos;

                    c[vIndex] = col;
                    c[vIndex + 1] = col;
                    c[vIndex + 2] = col;
                    c[vIndex + 3] = col;

                    u[vIndex].x = 0.0f;
                    u[vIndex].y = 0.0f;

                    u[vIndex + 1].x = 1.0f;
                    u[vIndex + 1].y = 0.0f;

                    u[vIndex + 2].x = 0.0f;
                    u[vIndex + 2].y = 1.0f;

                    u[vIndex + 3].x = 1.0f;
                    u[vIndex + 3].y = 1.0f;

                    vIndex += 4;
                }
            }

            mesh.vertices = v;
            mesh.colors = c;
            mesh.uv = u;

            int[] t = new int[numIndices];

            int vBase = 0;
            int tIndex = 0;

            // Each flare's quad uses triangles (0,2,1) and (1,2,3) relative to its first vertex,
            // and the base advances by 4 per flare.
            for (int i = 0; i < activeLights; i++) {
                t[tIndex++] = vBase;
                t[tIndex++] = vBase + 2;
                t[tIndex++] = vBase + 1;

                t[tIndex++] = vBase + 1;
                t[tIndex++] = vBase + 2;
                t[tIndex++] = vBase + 3;

                vBase += 4;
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
