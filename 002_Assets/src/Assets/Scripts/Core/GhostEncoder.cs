/*
 * Compresses a ghost's rotation, position and grapple force into variable-length integer codes and
 * decodes them again, with one instance on the writing side and one on the reading side. Each
 * write quantises the value against a prediction and entropy-codes the integer residual. It then
 * rebuilds the value from that quantised residual in the same way the reader will, so both sides
 * keep identical previous-sample state. Both sides must call Reset before the first sample. Writes
 * and reads must then happen in the same order, with the same choice each time between writing a
 * grapple force and calling ResetGrappleForce.
 */
using UnityEngine;

public struct GhostEncoder
{
	/// <summary>
	/// One rotation unit is 45/16 = 2.8125 degrees of axis-angle, so a 90 degree turn about +y
	/// packs to ry = 32.
	/// </summary>
	private const float c_rotPackScale = 16.0f / 45.0f;
	private const float c_rotUnpackScale = 45.0f / 16.0f;
	
	private const float c_posPackScale = 16.0f;
	private const float c_posUnpackScale = 1.0f/c_posPackScale;
	
	private const float c_forcePackScale = 0.25f;
	private const float c_forceUnpackScale = 4.0f;

	/// <summary>
	/// These are the starting Exp-Golomb orders: k is the number of remainder bits in the shortest
	/// non-zero code, so a k of 1 spends 4 bits on magnitudes 1 and 2.
	/// </summary>
	private const uint c_rotK = 0;
	private const uint c_posKxz = 1;
	private const uint c_posKy = 0;

	/// <summary>
	/// The last packed rotation step, so that only the change in step is coded.
	/// </summary>
	private int m_prevRx;
	private int m_prevRy;
	private int m_prevRz;
	/// <summary>
	/// The reconstructed, quantised rotation that both sides measure the next step from.
	/// </summary>
	private Quaternion m_prevRot1;

	/// <summary>
	/// The last two reconstructed positions, used for linear prediction.
	/// </summary>
	private Vector3 m_prevPos1;
	private Vector3 m_prevPos2;
	
	private float m_prevForce;

	public void Reset()
	{
		m_prevRot1		= Quaternion.identity;
		m_prevPos1		= Vector3.zero;
		m_prevPos2		= Vector3.zero;
		
		m_prevRx		= 0;
		m_prevRy		= 0;
		m_prevRz		= 0;

		m_prevForce		= 0;
	}

	public void WriteRotation(BitOutputStream bitstream, Quaternion rot)
	{
		float angle;
		Vector3 axis;
		
		// The step is measured from the reconstructed rotation rather than the last input, so
		// rounding error never builds up.
		Quaternion fromPrevToRot1 = Quaternion.Inverse(m_prevRot1) * rot;
		
		fromPrevToRot1.ToAngleAxis(out angle, out axis);
		// Taking the shorter way round keeps the components small: 270 degrees becomes -90.
		if(angle > 180.0f) angle -= 360.0f;

		float packScale = angle * c_rotPackScale;
		int rx = Mathf.RoundToInt(axis.x * packScale);
		int ry = Mathf.RoundToInt(axis.y * packScale);
		int rz = Mathf.RoundToInt(axis.z * packScale);
		
		// Coding the change in the per-sample step means a steady spin costs one zero bit per
		// component.
		EntropyEncode(bitstream, rx - m_prevRx, c_rotK);
		EntropyEncode(bitstream, ry - m_prevRy, c_rotK);
		EntropyEncode(bitstream, rz - m_prevRz, c_rotK);
		m_prevRx = rx;
		m_prevRy = ry;
		m_prevRz = rz;
		
		// Keeps quantised and unquantised rotations synchronized
		UnpackRotation(rx, ry, rz);
	}

	public Quaternion ReadRotation(BitInputStream bitstream)
	{
		int rx = m_prevRx + EntropyDecode(bitstream, c_rotK);
		int ry = m_prevRy + EntropyDecode(bitstream, c_rotK);
		int rz = m_prevRz + EntropyDecode(bitstream, c_rotK);
		m_prevRx = rx;
		m_prevRy = ry;
		m_prevRz = rz;
		
		UnpackRotation(rx, ry, rz);

		return m_prevRot1;
	}
	
	public void WritePosition(BitOutputStream bitstream, Vector3 pos)
	{
		// This is a constant-velocity prediction: with previous x positions 2 and 1, the
		// prediction is 3.
		Vector3 predict = m_prevPos1 * 2.0f - m_prevPos2;
		Vector3 delta = pos - predict;
		// The residual is quantised to 1/16 unit, so a residual of 0.1 rounds to 2 and is rebuilt
		// as 0.125.
		int px = Mathf.RoundToInt(delta.x * c_posPackScale);
		int py = Mathf.RoundToInt(delta.y * c_posPackScale);
		int pz = Mathf.RoundToInt(delta.z * c_posPackScale);

		EntropyEncode(bitstream, px, c_posKxz);
		EntropyEncode(bitstream, py, c_posKy);
		EntropyEncode(bitstream, pz, c_posKxz);

		// Keeps quantised and unquantised positions synchronized
		UnpackPosition(px, py, pz, predict);
	}

	public Vector3 ReadPosition(BitInputStream bitStream)
	{
		int px = EntropyDecode(bitStream, c_posKxz);
		int py = EntropyDecode(bitStream, c_posKy);
		int pz = EntropyDecode(bitStream, c_posKxz);
	
		UnpackPosition(px, py, pz, m_prevPos1 * 2.0f - m_prevPos2);

		return m_prevPos1;
	}
		
	public void WriteGrappleForce(BitOutputStream bitstream, float force)
	{
		// The force is capped at 255, then its change from the reconstructed force is coded in
		// steps of 4 units; a rise from 0 to 12 codes as 3.
		int forceInt = Mathf.RoundToInt((Mathf.Min(255.0f, force) - m_prevForce) * c_forcePackScale);
		EntropyEncode(bitstream, forceInt, 0);
		
		UnpackForce(forceInt);
	}
	
	public float ReadGrappleForce(BitInputStream bitstream)
	{
		int forceInt = EntropyDecode(bitstream, 0);
		UnpackForce(forceInt);
		return m_prevForce;
	}
	
	public void ResetGrappleForce()
	{
		m_prevForce = 0.0f;
	}
	
	private void UnpackRotation(int rx, int ry, int rz)
	{
		// An all-zero step means no change, and it would otherwise give a zero-length axis to
		// divide by.
		if((rx | ry | rz) != 0)
		{
			Vector3 axis;
			axis.x = rx;
			axis.y = ry;
			axis.z = rz;
			float mag = axis.magnitude;
			// The magnitude is turned back into degrees about the normalised axis and applied on
			// the right, mirroring Inverse(prev) * rot in WriteRotation.
			m_prevRot1 = m_prevRot1 * Quaternion.AngleAxis(mag * c_rotUnpackScale, axis * (1.0f / mag));
			m_prevRot1 = QuaternionUtils.Normalise(m_prevRot1);
		}
	}
	
	private void UnpackPosition(int px, int py, int pz, Vector3 predict)
	{
		Vector3 delta;
		delta.x = px * c_posUnpackScale;
		delta.y = py * c_posUnpackScale;
		delta.z = pz * c_posUnpackScale;
		// History is shifted before the new value is stored, so the next prediction uses the
		// newest pair.
		m_prevPos2 = m_prevPos1;
		m_prevPos1 = predict + delta;
	}
	
	private void UnpackForce(int force)
	{
		m_prevForce += force * c_forceUnpackScale;
	}

	private void EntropyEncode(BitOutputStream bitstream, int val, uint k)
	{
		// Exp-Golomb
		uint bitCount = 1;
		// A zero is a single 0 bit. Otherwise the code is a 1, then one 1 per doubling of the
		// range, a 0, the sign bit, and finally k remainder bits, where k has grown by the number
		// of doublings; EntropyDecode reads in exactly this order.
		uint bitVal = 0;
		
		if(val != 0)
		{
			uint signBits = 0;
			if(val < 0)
			{
				val = -val;
				signBits = 1;
			}

			// The magnitude is reduced by one because zero has its own code; the decoder starts
			// its sum at 1 to match.
			val--;

			bitVal = 1;
			for(uint step = 1U << (int)k; val >= step; step <<= 1)
			{
				val -= (int)step;
				k++;
				bitCount++;
			}

			bitCount += 2;
			// After n doublings, bitCount is n+3, and this gives n+1 ones followed by two zeros,
			// with the low zero replaced by the sign; for n=0 that is 100 or 101.
			bitVal = ((1U << (int)bitCount) - 4 | signBits);

			bitCount += k;
			// Worked example, +3 with k=0: 2 passes one doubling and leaves 1 with k=1, which
			// gives 1100 followed by remainder bit 1, so 11001 in five bits.
			bitVal = (bitVal << (int)k) | (uint)val;
		}
		
		bitstream.Write(bitVal, bitCount);
	}

	private int EntropyDecode(BitInputStream bitstream, uint k)
	{
		if(bitstream.ReadUInt(1) != 0)
		{
			uint step = 1U << (int)k;
			uint val = 1;
			while(bitstream.ReadUInt(1) != 0)
			{
				val += step;
				k++;
				step <<= 1;
			}
			uint signBits = bitstream.ReadUInt(1);
			if(k > 0)
			{
				val += bitstream.ReadUInt(k);
			}
			// Negating through int and uint returns the negative of the magnitude.
			return (int)((signBits == 0) ? val : (uint)-(int)val);
		}
		return 0;
	}
}
