using UnityEngine;

// Colour that's only 4 bytes long.
// It also happens to play nicely with opengl's usage of colours, which is nice. Used by BypassMesh.
// Most colours can be safely cast.
public struct ColourRGBA32
{
	/// <summary>
	/// Field order r, g, b, a gives the byte layout that native code reads as RGBA.
	/// </summary>
	public byte r;
	public byte g;
	public byte b;
	public byte a;
	
	public ColourRGBA32(byte r, byte g, byte b, byte a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

    public static implicit operator ColourRGBA32(Color c)
    {
		ColourRGBA32 result;
	
		// Clamping then adding 0.5 before truncation rounds to the nearest byte. 0.5 becomes 128,
		// and 1.2 clamps to 255.
		result.r = (byte)(Mathf.Clamp01(c.r) * 255.0f + 0.5f);
		result.g = (byte)(Mathf.Clamp01(c.g) * 255.0f + 0.5f);
		result.b = (byte)(Mathf.Clamp01(c.b) * 255.0f + 0.5f);
		result.a = (byte)(Mathf.Clamp01(c.a) * 255.0f + 0.5f);
		
		return result;
    }

    public static implicit operator ColourRGBA32(Color32 c)
    {
		ColourRGBA32 result;
	
		result.r = c.r;
		result.g = c.g;
		result.b = c.b;
		result.a = c.a;
		
		return result;
    }
	
    public static implicit operator Color(ColourRGBA32 c)
    {
		Color result;
	
		// Not an exact inverse: 128 comes back as about 0.502.
		result.r = c.r * 1.0f / 255.0f;
		result.g = c.g * 1.0f / 255.0f;
		result.b = c.b * 1.0f / 255.0f;
		result.a = c.a * 1.0f / 255.0f;
		
		return result;
    }
	
	public static implicit operator Color32(ColourRGBA32 c)
	{
		Color32 result;
	
		result.r = c.r;
		result.g = c.g;
		result.b = c.b;
		result.a = c.a;
		
		return result;
	}
}
