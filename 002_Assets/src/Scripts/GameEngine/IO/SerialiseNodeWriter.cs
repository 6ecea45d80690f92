/*
 * Emits the graph tags that SerialiseNode.ReadGraph parses, keeping a little state so tags come
 * out in a valid order. BeginGraph must come first. BeginNode and EndNode must pair up, tracked by
 * m_nodeDepth, and EndGraph is accepted only at depth zero. Property blocks go either directly
 * through WriteProperties or through a BeginProperties/EndProperties pair.
 */
using UnityEngine;

using System.Collections.Generic;

public class SerialiseNodeWriter
{
	public SerialiseNodeWriter(WriteSerialiser _writeSerialiser)
	{
		m_writeSerialiser = _writeSerialiser;
	}

	public bool BeginGraph()
	{
		if (m_beginGraph)
		{
			return false;
		}

		// The hex literal exceeds int range, so it is a uint and selects Write(UInt32), matching
		// ReadUInt32 on the reading side.
		m_writeSerialiser.Write(0xC0DE0000); // BeginGraph
		// The literal 1 is an int, so it is written as four bytes and matches ReadInt32 in
		// ReadGraph.
		m_writeSerialiser.Write(1); // Format version.
		m_beginGraph = true;
		return true;
	}

	public bool BeginNode(string _tag)
	{
		if (!m_beginGraph)
		{
			return false;
		}

		m_writeSerialiser.Write(0xC0DE0001); // BeginNode
		m_writeSerialiser.Write(_tag);
		m_nodeDepth++;
		return true;
	}

	public bool WriteProperties(Dictionary<string, string> _properties)
	{
		if (m_nodeDepth == 0)
		{
			return false;
		}

		m_writeSerialiser.Write(0xC0DE0002); // WriteProperties
		m_writeSerialiser.Write(_properties);
		return true;
	}

	public bool BeginProperties(out WritePropertySerialiser o_writePropertiesSerialiser)
	{
		if (m_nodeDepth == 0)
		{
			o_writePropertiesSerialiser = null;
			return false;
		}

		if (m_writingProperties)
		{
			o_writePropertiesSerialiser = null;
			return false;
		}

		// The serialiser only opens a dictionary here and writes no data. The tag written next
		// therefore lands in the stream before the property block, which is written in
		// EndProperties.
		if (!this.m_writeSerialiser.BeginWriteProperties(out o_writePropertiesSerialiser))
		{
			return false;
		}
		m_writeSerialiser.Write(0xC0DE0002); // WriteProperties
		m_writingProperties = true;
		return true;
	}

	public bool EndProperties()
	{
		if (!m_writingProperties)
		{
			return false;
		}

		// WriteSerialiser.EndProperties writes the collected block, including its count and
		// sentinel.
		if (!this.m_writeSerialiser.EndProperties())
		{
			return false;
		}

		m_writingProperties = false;
		return true;
	}

	public bool EndNode()
	{
		if (m_nodeDepth == 0)
		{
			return false;
		}

		m_writeSerialiser.Write(0xC0DE0003); // EndNode
		m_nodeDepth--;
		return true;
	}

	public bool EndGraph()
	{
		if (!m_beginGraph)
		{
			return false;
		}

		if (m_nodeDepth != 0)
		{
			return false;
		}

		m_writeSerialiser.Write(0xC0DE0004); // EndGraph
		// ReadGraph reads this sentinel through ReadSerialiser.Sentinal right after the end-graph
		// tag.
		m_writeSerialiser.Sentinal();
		// Resetting the flag lets the same writer start another graph with BeginGraph.
		m_beginGraph = false;
		return true;
	}

	private readonly WriteSerialiser m_writeSerialiser;
	private int m_nodeDepth = 0;
	private bool m_beginGraph = false;
	private bool m_writingProperties = false;
}
