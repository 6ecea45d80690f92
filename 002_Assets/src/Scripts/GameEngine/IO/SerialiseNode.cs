/*
 * Holds a tree of tagged nodes, each with a string property dictionary and ordered children. It
 * converts the tree to and from a tag-driven stream. ReadGraph rebuilds the tree from a
 * ReadSerialiser using a stack of open nodes. WriteGraph walks the tree depth-first and emits the
 * matching tags through SerialiseNodeWriter.
 */
using UnityEngine;

using System.Collections.Generic;

public class SerialiseNode
{
	public SerialiseNode()
	{
		m_tag = string.Empty;
	}

	public SerialiseNode(string _tag)
	{
		m_tag = _tag;
	}

	/// <summary>
	/// Expects a header tag and format version 1, then a series of node tags ending with the
	/// end-graph tag and a sentinel. For example, BeginNode "a", BeginNode "b", EndNode, EndNode,
	/// EndGraph builds "a" with one child "b". On any false return, o_node may still hold a partly
	/// built tree. A stream with no BeginNode returns true with o_node null.
	/// </summary>
	public static bool ReadGraph(ReadSerialiser _readSerialiser, out SerialiseNode o_node)
	{
		o_node = null;

		uint tag = _readSerialiser.ReadUInt32();
		if (tag != 0xC0DE0000)
		{
			return false;
		}

		int formatVersion = _readSerialiser.ReadInt32();
		if (formatVersion != 1)
		{
			return false;
		}

		// The stack holds the nodes that are still open. Its top is the parent of the next node
		// and the owner of the next property block.
		StackList<SerialiseNode> nodeStack = new StackList<SerialiseNode>();
		do
		{
			tag = _readSerialiser.ReadUInt32();
			switch (tag)
			{
			case 0xC0DE0001: // BeginNode
				{
					string tagString = _readSerialiser.ReadString();
					SerialiseNode newNode = new SerialiseNode(tagString);
					if (nodeStack.Count == 0)
					{
						// A second BeginNode at depth zero means a second root, which is rejected.
						if (o_node != null)
						{
							// Only one top-level node allowed.
							return false;
						}
						o_node = newNode;
					}
					else
					{
						SerialiseNode parent = nodeStack.Peek();
						parent.Children.Add(newNode);
					}
					nodeStack.Push(newNode);
				}
				break;

			case 0xC0DE0002: // WriteProperties
				{
					if (nodeStack.Count == 0)
					{
						return false;
					}
					SerialiseNode parent = nodeStack.Peek();
					// Entries are added to the node's existing dictionary, so a repeated key
					// across two blocks for one node makes Dictionary.Add throw.
					if (!_readSerialiser.Read(parent.m_properties))
					{
						return false;
					}
				}
				break;

			case 0xC0DE0003: // EndNode
				{
					if (nodeStack.Count == 0)
					{
						return false;
					}
					nodeStack.Pop();
				}
				break;

			case 0xC0DE0004: // EndGraph
				{
					// Ending the graph while nodes are still open is rejected. When the stack is
					// empty, the loop condition then stops the loop.
					if (nodeStack.Count != 0)
					{
						return false;
					}
				}
				break;

			default:
				return false;
			}
		}
		while (tag != 0xC0DE0004);

		// Matches the sentinel that SerialiseNodeWriter.EndGraph writes after the end-graph tag.
		if (!_readSerialiser.Sentinal())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Writes this node as the single root of a new graph, so the output is readable by ReadGraph.
	/// </summary>
	public bool WriteGraph(WriteSerialiser _writeSerialiser)
	{
		SerialiseNodeWriter writer = new SerialiseNodeWriter(_writeSerialiser);

		if (!writer.BeginGraph())
		{
			return false;
		}

		if (!this.WriteNode(writer))
		{
			return false;
		}

		return writer.EndGraph();
	}

	public string Tag
	{
		get { return m_tag; }
		set { m_tag = value; }
	}

	public Dictionary<string, string> Properties
	{
		get { return m_properties; }
	}

	/// <summary>
	/// Each access creates a new wrapper over this node's own dictionary, so writes through
	/// WriteProperties change the node directly.
	/// </summary>
	public ReadPropertySerialiser ReadProperties
	{
		get { return new ReadPropertySerialiser(m_properties); }
	}

	public WritePropertySerialiser WriteProperties
	{
		get { return new WritePropertySerialiser(m_properties); }
	}

	public List<SerialiseNode> Children
	{
		get { return m_children; }
	}

	private bool WriteNode(SerialiseNodeWriter _writer)
	{
		if (!_writer.BeginNode(m_tag))
		{
			return false;
		}

		// An empty dictionary writes no property block, and ReadGraph then leaves that node's
		// properties empty.
		if (m_properties.Count > 0)
		{
			if (!_writer.WriteProperties(m_properties))
			{
				return false;
			}
		}

		// Children are written after the node's properties and before its EndNode. ReadGraph
		// appends them in this same order.
		for (int i = 0; i < m_children.Count; ++i)
		{
			if (!m_children[i].WriteNode(_writer))
			{
				return false;
			}
		}

		return _writer.EndNode();
	}

	private string m_tag;
	private Dictionary<string, string> m_properties = new Dictionary<string, string>();
	private List<SerialiseNode> m_children = new List<SerialiseNode>();
}
