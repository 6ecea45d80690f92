/*
 * On Start, warms up all currently loaded shaders so that first draws do not have to prepare them.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Shader Warmer")]
public class ShaderWarmer : MonoBehaviour {
    public Shader[] m_includedShaders;

	// Use this for initialization
	void Start () {
        Shader.WarmupAllShaders();
	}
}
