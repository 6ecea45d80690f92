/*
 * Grabs one rendered camera frame as a Texture2D of a requested size and hands it to a callback.
 * PerformCapture checks support and arguments, stores the request and enables the component. On
 * the next rendered frame, OnRenderImage shrinks the source into a temporary render texture, reads
 * it back, calls the callback, passes the source through unchanged and disables itself again.
 * m_callback doubles as the busy flag, so only one capture can be pending at a time, and Get
 * returns the first instance to run Awake.
 */
using UnityEngine;

public class ScreenCapture : MonoBehaviour {
	private static ScreenCapture s_screenCapture = null;
	
	private Material m_downsampleMaterial;
	
	public Shader m_downsampleShader;
	
	private System.Action<Texture2D> m_callback;
	private int m_width;
	private int m_height;
	private bool m_includeAlpha;
	
	private void Awake() {
		if (s_screenCapture == null) {
			s_screenCapture = this;
		}
		
		if (m_downsampleShader == null) {
			m_downsampleShader = Shader.Find("Hidden/BlurEffectConeTap");
		}
		
		// Stays disabled until PerformCapture, so OnRenderImage only runs while a request is
		// pending.
		enabled = false;
	}
	
	private void OnDestroy() {
		if (s_screenCapture == this) {
			s_screenCapture = null;
		}
		
		if (m_downsampleMaterial != null) {
			Destroy(m_downsampleMaterial);
		}
	}
	
	public bool PerformCapture(int _width, int _height, bool _includeAlpha, System.Action<Texture2D> _callback) {
		if (SystemInfo.supportsImageEffects == false) {
			return false;
		}
		
		if (m_downsampleShader == null || DownsampleMaterial.shader.isSupported == false) {
			return false;
		}
		
		if (_width < 1)
			return false;
		
		if (_height < 1)
			return false;
		
		if (_callback == null)
			return false;
		
		if (m_callback != null) {
			return false;
		}
		
		m_callback = _callback;
		m_width = _width;
		m_height = _height;
		m_includeAlpha = _includeAlpha;
		enabled = true;
		
		return true;
	}
	
	void OnRenderImage(RenderTexture _source, RenderTexture _destination) {
		if (m_callback != null) {
			// Perform the downsample

			RenderTexture rt = RenderTexture.GetTemporary(m_width, m_height);
			// The four-tap blur is used only when the target is at most half the source on both
			// axes, e.g. up to 960x540 from a 1920x1080 source; otherwise a plain Blit scales it.
			if (m_width <= _source.width / 2 && m_height <= _source.height / 2) {
				Graphics.BlitMultiTap(_source, rt, DownsampleMaterial,
					new Vector2(-1, -1),
					new Vector2(-1,  1),
					new Vector2( 1,  1),
					new Vector2( 1, -1));
			} else {
				Graphics.Blit(_source, rt);
			}
			
			// Copy the result into a texture
			TextureFormat format = m_includeAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Texture2D result = new Texture2D(m_width, m_height, format, false);
			RenderTexture.active = rt;
			result.ReadPixels(new Rect(0, 0, m_width, m_height), 0, 0);
			result.Apply();
			
			// Restore internal state
			RenderTexture.active = _destination;
			RenderTexture.ReleaseTemporary(rt);
			
			// Issue the callback
			m_callback(result);
			// Cleared only after the callback returns, so a PerformCapture call made from inside
			// the callback is refused.
			m_callback = null;
		}
		
		// Output the source
		Graphics.Blit(_source, _destination);
		enabled = false;
	}

	private Material DownsampleMaterial {
		get {
			if (m_downsampleMaterial == null) {
				m_downsampleMaterial = new Material(m_downsampleShader);
				m_downsampleMaterial.hideFlags = HideFlags.DontSave;
			}
			return m_downsampleMaterial;
		}
	}
	
	public static ScreenCapture Get {
		get {
			return s_screenCapture;
		}
	}
}
