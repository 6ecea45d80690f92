/*
 * Renders the attached camera into a reduced-size texture, then after each render blurs it with
 * repeated four-tap blits into a second texture that is shown on m_presentRenderer's material.
 * Awake sizes and creates both textures, or disables the component and hides the display object
 * when image effects or the shader are unsupported. OnPostRender optionally halves the image into
 * the final texture, ping-pongs cone passes with a temporary texture, and always ends by writing
 * into m_finalTexture.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Low Res Blur")]
public class LowResBlur : MonoBehaviour
{
    public enum Depth
    {
        None = 0,
        Depth16,
        Depth24
    }
    
    public Shader m_blurShader;
    public int m_iterations = 3;
    public float m_blurSpread = 0.6f;
    public float m_resolutionScale = 0.25f;
    public bool m_downsampleBeforeBlur = true;
    public int m_downsampleMinWidth = 512;

    private RenderTexture m_renderTexture;
    private RenderTexture m_finalTexture;

    public Renderer m_presentRenderer;
    public Depth m_depth;

    /// <summary>
    /// Static, so one material serves every instance; after OnDisable destroys it, Unity's null
    /// comparison reports it as null and the getter builds a new one.
    /// </summary>
    private static Material m_blurMaterial = null;

    private Material BlurMaterial
    {
        get
        {
            if (m_blurMaterial == null)
            {
                m_blurMaterial = new Material(m_blurShader);
                m_blurMaterial.hideFlags = HideFlags.DontSave;
            }
            return m_blurMaterial;
        }
    }

    private void OnDisable() 
    {
        if (m_blurMaterial)
        {
            DestroyImmediate(m_blurMaterial);
        }
    }

    private void Awake()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            
            if (m_presentRenderer != null)
            {
                m_presentRenderer.gameObject.active = false;
            }
            
            return;
        }
        
        if (!m_blurShader || !BlurMaterial.shader.isSupported)
        {
            enabled = false;
            
            if (m_presentRenderer != null)
            {
                m_presentRenderer.gameObject.active = false;
            }
            
            return;
        }

        // Example: a 1024x768 screen at scale 0.25 gives 256x192.
        int renderWidth = Mathf.RoundToInt((float)Screen.width * m_resolutionScale);
        int renderHeight = Mathf.RoundToInt((float)Screen.height * m_resolutionScale);
        if( m_renderTexture == null )
        {
            int depthValue = 0;
            switch( m_depth )
            {
            // Unrecognised depth values fall back to no depth buffer.
            default:
            case Depth.None:
                depthValue = 0;
                break;
                
            case Depth.Depth16:
                depthValue = 16;
                break;
                
            case Depth.Depth24:
                depthValue = 24;
                break;
            }
            m_renderTexture = new RenderTexture( renderWidth, renderHeight, depthValue );
            m_renderTexture.name = "Low Res Render";
            // From here on the camera draws into this texture instead of the screen.
            camera.targetTexture = m_renderTexture;
        }

        if( m_finalTexture == null )
        {
            // Downsampling halves the final size, so 256x192 becomes 128x96; otherwise it matches
            // the render texture.
            int downsampleShift = ShouldDownsample? 1 : 0;
            int finalWidth = (renderWidth >> downsampleShift);
            int finalHeight = (renderHeight>> downsampleShift);
            m_finalTexture = new RenderTexture( finalWidth, finalHeight, 0 );
            m_finalTexture.name = "Low Res Blur";
        }

        if( m_presentRenderer != null )
        {
            m_presentRenderer.gameObject.active = true;
            m_presentRenderer.material.mainTexture = m_finalTexture;
        }
    }

    private void OnDestroy()
    {
        if( m_renderTexture != null )
        {
            Destroy( m_renderTexture );
            m_renderTexture = null;
        }
        
        if( m_finalTexture != null )
        {
            Destroy( m_finalTexture );
            m_finalTexture = null;
        }
    }

    public void FourTapCone (RenderTexture _source, RenderTexture _dest, int _iteration)
    {
        // Tap distance grows with each pass: with spread 0.6, passes 0, 1 and 2 use 0.5, 1.1 and
        // 1.7.
        float off = 0.5f + _iteration*m_blurSpread;
        Graphics.BlitMultiTap (_source, _dest, BlurMaterial,
            new Vector2(-off, -off),
            new Vector2(-off,  off),
            new Vector2( off,  off),
            new Vector2( off, -off)
            );
    }

    private void DownSample (RenderTexture _source, RenderTexture _dest)
    {
        float off = 1.0f;
        Graphics.BlitMultiTap (_source, _dest, BlurMaterial,
            new Vector2(-off, -off),
            new Vector2(-off,  off),
            new Vector2( off,  off),
            new Vector2( off, -off)
            );
    }

    // Called by the camera to apply the image effect
    void OnPostRender ()
    {
        RenderTexture currentSource;

        if( ShouldDownsample )
        {
            DownSample( m_renderTexture, m_finalTexture );
            currentSource = m_finalTexture;
        }
        else
        {
            currentSource = m_renderTexture;
        }

        // Scratch texture matching the blur source, returned to the pool at the end of the method.
        RenderTexture dest = RenderTexture.GetTemporary(currentSource.width, currentSource.height, 0);

        bool writingToMain = true;

        int iteration;
        // All passes but the last alternate between the source and dest; with three iterations
        // pass 0 writes dest and pass 1 writes back to the source. With one iteration or fewer the
        // loop is skipped and a single pass at iteration 0 runs below.
        for (iteration = 0; iteration < (m_iterations - 1); ++ iteration)
        {
            if (writingToMain)
            {
                FourTapCone (currentSource, dest, iteration);
            }
            else
            {
                FourTapCone (dest, currentSource, iteration);
            }
            
            writingToMain = !writingToMain;
        }
        
        // NOTE. If we write to the final blur texture, we never read,
        //  So the final half iteration write to the texture from the source texture
        if (writingToMain)
        {
            // When downsampling, the source already is the final texture, so the last pass goes
            // through dest and is copied back rather than reading and writing the same texture.
            if (currentSource == m_finalTexture)
            {
                FourTapCone (currentSource, dest, iteration);
                Graphics.Blit( dest, m_finalTexture );
            }
            else
            {
                FourTapCone (currentSource, m_finalTexture, iteration);
            }
        }
        else
        {
            FourTapCone (dest, m_finalTexture, iteration);
        }

        RenderTexture.ReleaseTemporary (dest);
    }

    bool ShouldDownsample
    {
        // Compares the full screen width, not the scaled render width, against the threshold.
        get { return m_downsampleBeforeBlur && (Screen.width >= m_downsampleMinWidth); }
    }
}
