/*
 * Declares OpenGL ES 2.0 enumerant values and P/Invoke bindings into the native GLES library for
 * drawing, vertex attribute state, buffer binding and shader program queries. The constants are
 * passed as the mode, type, target or pname arguments of the imported functions, which act on
 * whatever GL context is current on the calling thread.
 */
using System.Runtime.InteropServices;
using System.Text;

public class OpenGL
{
	/// <summary>
	/// The runtime resolves this name to the platform's native library file when a function is
	/// first called.
	/// </summary>
	private const string Library = "libGLESv2";
	
	/// <summary>
	/// Primitive modes for the mode argument of glDrawArrays.
	/// </summary>
	public const uint GL_POINTS					= 0x0000;
	public const uint GL_LINES					= 0x0001;
	public const uint GL_LINE_LOOP				= 0x0002;
	public const uint GL_LINE_STRIP				= 0x0003;
	public const uint GL_TRIANGLES				= 0x0004;
	public const uint GL_TRIANGLE_STRIP			= 0x0005;
	public const uint GL_TRIANGLE_FAN			= 0x0006;
	
	public const uint GL_BYTE					= 0x1400;
	public const uint GL_UNSIGNED_BYTE			= 0x1401;
	public const uint GL_SHORT					= 0x1402;
	public const uint GL_UNSIGNED_SHORT			= 0x1403;
	public const uint GL_FLOAT					= 0x1406;
	public const uint GL_FIXED					= 0x140C;
	
	/// <summary>
	/// Targets for glBindBuffer; the two binding names are queried with glGetIntegerv.
	/// </summary>
	public const uint GL_ARRAY_BUFFER			= 0x8892;
	public const uint GL_ELEMENT_ARRAY_BUFFER	= 0x8893;
	public const uint GL_ARRAY_BUFFER_BINDING	= 0x8894;
	public const uint GL_ELEMENT_ARRAY_BUFFER_BINDING = 0x8895;
	
	/// <summary>
	/// Shader, limit and program query names.
	/// </summary>
	public const uint GL_FRAGMENT_SHADER				= 0x8B30;
	public const uint GL_VERTEX_SHADER					= 0x8B31;
	public const uint GL_MAX_VERTEX_ATTRIBS				= 0x8869;
	public const uint GL_MAX_VERTEX_UNIFORM_VECTORS		= 0x8DFB;
	public const uint GL_MAX_VARYING_VECTORS			= 0x8DFC;
	public const uint GL_MAX_COMBINED_TEXTURE_IMAGE_UNITS = 0x8B4D;
	public const uint GL_MAX_VERTEX_TEXTURE_IMAGE_UNITS	= 0x8B4C;
	public const uint GL_MAX_TEXTURE_IMAGE_UNITS		= 0x8872;
	public const uint GL_MAX_FRAGMENT_UNIFORM_VECTORS	= 0x8DFD;
	public const uint GL_SHADER_TYPE					= 0x8B4F;
	public const uint GL_DELETE_STATUS					= 0x8B80;
	public const uint GL_LINK_STATUS					= 0x8B82;
	public const uint GL_VALIDATE_STATUS				= 0x8B83;
	public const uint GL_ATTACHED_SHADERS				= 0x8B85;
	public const uint GL_ACTIVE_UNIFORMS				= 0x8B86;
	public const uint GL_ACTIVE_UNIFORM_MAX_LENGTH		= 0x8B87;
	public const uint GL_ACTIVE_ATTRIBUTES				= 0x8B89;
	public const uint GL_ACTIVE_ATTRIBUTE_MAX_LENGTH	= 0x8B8A;
	public const uint GL_SHADING_LANGUAGE_VERSION		= 0x8B8C;
	public const uint GL_CURRENT_PROGRAM				= 0x8B8D;
	
	/// <summary>
	/// Per-attribute query names for glGetVertexAttribiv.
	/// </summary>
	public const uint GL_VERTEX_ATTRIB_ARRAY_ENABLED		= 0x8622;
	public const uint GL_VERTEX_ATTRIB_ARRAY_SIZE			= 0x8623;
	public const uint GL_VERTEX_ATTRIB_ARRAY_STRIDE			= 0x8624;
	public const uint GL_VERTEX_ATTRIB_ARRAY_TYPE			= 0x8625;
	public const uint GL_VERTEX_ATTRIB_ARRAY_NORMALIZED		= 0x886A;
	public const uint GL_VERTEX_ATTRIB_ARRAY_POINTER		= 0x8645;
	public const uint GL_VERTEX_ATTRIB_ARRAY_BUFFER_BINDING	= 0x889F;
	
	[DllImport(Library)] public static extern void glDrawArrays(uint mode, int first, int count);
	/// <summary>
	/// Receives a single int, so only pnames that return one value fit this signature.
	/// </summary>
	[DllImport(Library)] public static extern void glGetIntegerv (uint pname, out int _params);

	[DllImport(Library)] static public extern void glGetVertexAttribiv(uint index, uint pname, out int _params);
	[DllImport(Library)] static public extern void glEnableVertexAttribArray(uint index);
	[DllImport(Library)] static public extern void glDisableVertexAttribArray(uint index);
	/// <summary>
	/// Sets the constant value an attribute takes while its array is disabled.
	/// </summary>
	[DllImport(Library)] static public extern void glVertexAttrib4f(uint index, float v0, float v1, float v2, float v3);
	[DllImport(Library)] static public extern void glBindBuffer(uint target, uint buffer);

	[DllImport(Library)] static public extern void glGetProgramiv(uint program, uint pname, out int _params);
	/// <summary>
	/// name must have capacity for at least bufSize characters; length receives the count written
	/// excluding the terminator, size the array size and type the uniform's GL type.
	/// </summary>
	[DllImport(Library)] static public extern void glGetActiveUniform(uint program, uint index, int bufSize,
		out int length, out int size, out uint type, [MarshalAs(UnmanagedType.LPStr)] StringBuilder name);
	[DllImport(Library)] static public extern void glGetActiveAttrib(uint program, uint index, int bufSize,
		out int length, out int size, out uint type, [MarshalAs(UnmanagedType.LPStr)] StringBuilder name);
	/// <summary>
	/// Returns -1 when name is not an active attribute of the linked program.
	/// </summary>
	[DllImport(Library)] static public extern int glGetAttribLocation(uint program, [MarshalAs(UnmanagedType.LPStr)] string name);
}
