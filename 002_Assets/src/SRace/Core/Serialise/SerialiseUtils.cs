/*
 * Shared 32-bit marker constants and a version number for serialised data and node graphs.
 */
using System;
using UnityEngine;

using VersionKey = System.UInt32;
using NetworkID = System.UInt32;



public static class SerialiseUtils
{
    public const UInt32 c_sentinalValue = 0xC0EDB5BE;
    public const UInt32 c_endSentinalValue = 0xC4FEF00D;
    
    public const Int32 c_nodeGraphVersion = 1;
    /// <summary>
    /// The node-graph markers share the high half 0xC0DE, with low halves running from 0x0100 to
    /// 0x0104.
    /// </summary>
    public const UInt32 c_beginNodeGraph = 0xC0DE0100;
    public const UInt32 c_beginNode = 0xC0DE0101;
    public const UInt32 c_nodeProperties = 0xC0DE0102;
    public const UInt32 c_endNode = 0xC0DE0103;
    public const UInt32 c_endNodeGraph = 0xC0DE0104;
}
