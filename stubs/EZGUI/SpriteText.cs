// Stand-in for EZ GUI's SpriteText: a text label that keeps its text, colour and camera; nothing is drawn.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Camera renderCamera;

	public string Text
	{
		get { return text; }
		set { text = value ?? ""; }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set
		{
			renderCamera = value;
			UpdateCamera();
		}
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void UpdateCamera()
	{
	}
}
