// GrappleRacerNative, the game's own native library: BypassMesh_DrawRange (BypassMesh.cs).
// On the device this issued the GL draw call for the index range from the mesh's arrays. This build has no
// renderer (no GL context), so it draws nothing and returns.
#include "GrappleRacerNative.h"

GRN_EXPORT void BypassMesh_DrawRange(const uint16_t* _indices, const Vector3* _vertices, const Vector3* _normals, const Color* _colours, const Color32* _colours32, const Vector2* _texCoords, uint32_t _matAttributeMask, uint32_t _meshFlags, uint32_t _startIndex, uint32_t _indexCount)
{
	(void)_normals;
	(void)_colours;
	(void)_colours32;
	(void)_texCoords;
	(void)_matAttributeMask;
	(void)_meshFlags;
	(void)_startIndex;
	(void)_indices;
	(void)_vertices;
	(void)_indexCount;
}
