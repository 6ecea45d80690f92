/*
 * Serializable control node for the track that holds position, rotation, width, tangent scale and
 * roof height. Its direction vectors are derived from the rotation through QuaternionUtils.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackNode
{
	public const float c_defaultWidth = 3.0f;
	public const float c_defaultTangentScale = 15.0f;
	public const float c_defaultRoofHeight = 2.0f;

	[Flags]
	public enum Flags
	{
		CatmulRom	= 1 << 0
	}

	public TrackCrossSection crossSection;
	public Quaternion rotation = Quaternion.identity;
	public Vector3 position = new Vector3();
	public float width = c_defaultWidth;
	public float tangentScale = c_defaultTangentScale;
    public float m_roofHeight = c_defaultRoofHeight;
    public Flags flags = 0;

	public Vector3 forward
	{
		get { return QuaternionUtils.Mul00Z(rotation, 1.0f); }
		// LookRotation uses world up, so setting forward resets any roll on the node.
		set { rotation = Quaternion.LookRotation(value); }
	}

	public Vector3 tangent
	{
		get { return QuaternionUtils.Mul00Z(rotation, tangentScale); }
	}

	public Vector3 right
	{
		get { return QuaternionUtils.MulX00(rotation, 1.0f); }
	}

	public Vector3 up
	{
		get { return QuaternionUtils.Mul0Y0(rotation, 1.0f); }
	}

	public bool CatmulRom
	{
		get { return ((flags & Flags.CatmulRom) != 0); }
		// Sets or clears only the CatmulRom bit, leaving any other flag bits unchanged.
		set { if (value) flags |= Flags.CatmulRom; else flags &= ~Flags.CatmulRom; }
	}
}
