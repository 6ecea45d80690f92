// GrappleRacerNative, the game's own native library: RopeUpdate and RopeUpdateMesh2 (Rope.cs), ports of Rope.Update_CSharp and Rope.UpdateMesh_CSharp.
#include "GrappleRacerNative.h"

// One Verlet step of the rope in the XZ plane. Rope.Update swaps its two arrays after this call, so the new
// positions are written to _oldParticles and the previous ones are left in _particles (as Update_CSharp's own
// mid-way swap does). _params->m_restLength is updated in place.
GRN_EXPORT void RopeUpdate(Vector2* _particles, Vector2* _oldParticles, RopeUpdateParams* _params)
{
	const float damping = 1.0f;
	float constraintLerp = 0.5f;
	int num = (int)_params->m_numParticles;
	float straighten = _params->m_straighten;
	float restLengthState = _params->m_restLength;
	Vector2 viPos0 = _params->m_pos0;
	Vector2 viPos1 = _params->m_pos1;
	Vector2* positions;
	Vector2* oldPositions;
	int i, loop;

	if (num <= 0)
		return;

	// Calc velocity
	for (i = 0; i < num; ++i)
	{
		Vector2 vel = v2((_particles[i].x - _oldParticles[i].x) * damping, (_particles[i].y - _oldParticles[i].y) * damping);
		_oldParticles[i] = v2(_particles[i].x + vel.x, _particles[i].y + vel.y);
	}

	// Swap
	positions = _oldParticles;
	oldPositions = _particles;

	if (straighten > 0.0f)
	{
		float step = 1.0f / (float)(num - 1);
		Vector2 diff, point, velocity, velStep;
		float restLength, lerp;

		constraintLerp = (1.0f - straighten) * 0.5f;

		diff = v2((viPos1.x - viPos0.x) * step, (viPos1.y - viPos0.y) * step);
		restLength = grn_sqrt(diff.x * diff.x + diff.y * diff.y) * 0.8f;

		if (restLength < restLengthState)
			restLengthState = restLengthState + (restLength - restLengthState) * grn_clamp01(straighten);

		lerp = grn_clamp01(straighten);

		point = viPos0;
		velocity = v2(viPos0.x - oldPositions[0].x, viPos0.y - oldPositions[0].y);
		velStep = v2(-velocity.x * step, -velocity.y * step);

		for (i = 0; i < num; ++i)
		{
			positions[i] = v2_lerpNoClamp(positions[i], point, lerp);
			oldPositions[i] = v2_lerpNoClamp(oldPositions[i], v2(positions[i].x - velocity.x, positions[i].y - velocity.y), lerp);
			point.x += diff.x;
			point.y += diff.y;
			velocity.x += velStep.x;
			velocity.y += velStep.y;
		}
	}

	{
		float minDist = restLengthState * restLengthState;
		float constraintNeg = -2.0f * constraintLerp;
		for (loop = 0; loop != 6; ++loop)
		{
			Vector2 accel = positions[0];
			int outi = 0;
			for (i = 1; i != num; ++i, ++outi)
			{
				Vector2 pos = positions[i];
				float dX = pos.x - accel.x;
				float dY = pos.y - accel.y;
				float cDist = dX * dX + dY * dY;
				float diff = (minDist / (cDist + minDist) - 0.5f) * constraintNeg;
				float dXDiff = dX * diff;
				float dYDiff = dY * diff;

				positions[outi].x = accel.x + dXDiff;
				positions[outi].y = accel.y + dYDiff;

				accel.x = pos.x - dXDiff;
				accel.y = pos.y - dYDiff;
			}

			positions[outi] = accel;
			positions[0] = viPos0;

			if (straighten <= 0.0f)
			{
				positions[outi] = oldPositions[outi];
			}
			else
			{
				Vector2 diff = v2(positions[outi].x - viPos1.x, positions[outi].y - viPos1.y);
				float sqDist = diff.x * diff.x + diff.y * diff.y;
				if (sqDist > 0.0001f)
				{
					float scale = _params->m_radius1 / grn_sqrt(sqDist);
					positions[outi] = v2(viPos1.x + diff.x * scale, viPos1.y + diff.y * scale);
				}
			}
		}
	}

	_params->m_restLength = restLengthState;
}

// Unity 4's Color -> Color32 conversion
static Color32 ToColor32(Color _c)
{
	Color32 r;
	r.r = (uint8_t)(grn_clamp01(_c.r) * 255.0f);
	r.g = (uint8_t)(grn_clamp01(_c.g) * 255.0f);
	r.b = (uint8_t)(grn_clamp01(_c.b) * 255.0f);
	r.a = (uint8_t)(grn_clamp01(_c.a) * 255.0f);
	return r;
}

// The rope as a line strip of 2 vertices a particle (0.15 either side), interpolated between the last two steps
// by m_frameLerp, rising from m_y0 to m_y1, fading from m_colour to white, drawn out to m_lengthProp of its length.
GRN_EXPORT void RopeUpdateMesh2(Vector3* o_vertices, Color32* o_colours, const Vector2* _positions, const Vector2* _oldPositions, const RopeUpdateMeshParams* _job)
{
	int num = (int)_job->m_numParticles;
	float lerpT = _job->m_frameLerp;
	float lengthProp = _job->m_lengthProp;
	Vector2 renderPos0 = _job->m_renderPos0;
	Color colour = _job->m_colour;
	Vector3 offset, renderPos, endPos;
	Vector2 prevNormal, frameDiff, pos2;
	Color curColour, endCol;
	Color32 renderCol;
	float step, ySeg, colRSeg, colGSeg, colBSeg, propSeg, lerp, mag, fl;
	int fullParticles, propIndex, i;

	if (num <= 0)
		return;

	prevNormal.x = _positions[num - 1].y - renderPos0.y;
	prevNormal.y = renderPos0.x - _positions[num - 1].x;
	mag = grn_sqrt(prevNormal.x * prevNormal.x + prevNormal.y * prevNormal.y);
	if (mag > 1e-5f)
		prevNormal = v2(prevNormal.x / mag, prevNormal.y / mag);
	else
		prevNormal = v2(0.0f, 0.0f);
	offset = v3(prevNormal.x * 0.15f, 0.0f, prevNormal.y * 0.15f);

	renderPos = v3(renderPos0.x, _job->m_y0, renderPos0.y);

	curColour = colour;
	renderCol = ToColor32(colour);

	o_vertices[0] = v3_sub(renderPos, offset);
	o_vertices[1] = v3_add(renderPos, offset);
	o_colours[0] = renderCol;
	o_colours[1] = renderCol;

	{
		Vector2 p0 = v2_lerpNoClamp(_oldPositions[0], _positions[0], lerpT);
		frameDiff = v2(renderPos0.x - p0.x, renderPos0.y - p0.y);
	}

	step = 1.0f / (float)(num - 1);

	ySeg = (_job->m_y1 - _job->m_y0) * step;
	colRSeg = (1.0f - colour.r) * step;
	colGSeg = (1.0f - colour.g) * step;
	colBSeg = (1.0f - colour.b) * step;

	fl = (float)floor((double)(lengthProp * (float)num));
	if (fl != fl)
		fullParticles = 0;
	else if (fl >= (float)(num - 1))
		fullParticles = num - 1;
	else if (fl < 0.0f)
		fullParticles = -1;
	else
		fullParticles = (int)fl;

	for (i = 1; i < fullParticles; ++i)
	{
		float tSeg = (float)i * step;
		Vector2 pos = v2_lerpNoClamp(_oldPositions[i], _positions[i], lerpT);

		renderPos.y += ySeg;
		curColour.r += colRSeg;
		curColour.g += colGSeg;
		curColour.b += colBSeg;

		pos.x += frameDiff.x * (1.0f - tSeg);
		pos.y += frameDiff.y * (1.0f - tSeg);
		renderPos.x = pos.x;
		renderPos.z = pos.y;
		renderCol = ToColor32(curColour);

		o_vertices[i * 2 + 0] = v3_sub(renderPos, offset);
		o_vertices[i * 2 + 1] = v3_add(renderPos, offset);
		o_colours[i * 2 + 0] = renderCol;
		o_colours[i * 2 + 1] = renderCol;
	}

	// A negative length leaves nothing more to place (the managed version would index before the arrays)
	if (fullParticles < 0)
		return;

	propIndex = fullParticles;
	endPos = renderPos;
	endCol = curColour;
	endPos.y += ySeg;
	endCol.r += colRSeg;
	endCol.g += colGSeg;
	endCol.b += colBSeg;

	propSeg = (float)propIndex * step;
	pos2 = v2_lerpNoClamp(_oldPositions[propIndex], _positions[propIndex], lerpT);
	pos2.x += frameDiff.x * (1.0f - propSeg);
	pos2.y += frameDiff.y * (1.0f - propSeg);
	endPos.x = pos2.x;
	endPos.z = pos2.y;
	lerp = lengthProp * (float)num - (float)fullParticles;
	renderPos = v3_lerpNoClamp(renderPos, endPos, lerp);
	{
		float cl = grn_clamp01(lerp);
		curColour.r += (endCol.r - curColour.r) * cl;
		curColour.g += (endCol.g - curColour.g) * cl;
		curColour.b += (endCol.b - curColour.b) * cl;
		curColour.a += (endCol.a - curColour.a) * cl;
	}

	renderCol = ToColor32(curColour);

	o_vertices[propIndex * 2 + 0] = v3_sub(renderPos, offset);
	o_vertices[propIndex * 2 + 1] = v3_add(renderPos, offset);
	o_colours[propIndex * 2 + 0] = renderCol;
	o_colours[propIndex * 2 + 1] = renderCol;

	for (i = fullParticles + 1; i < num; ++i)
	{
		o_vertices[i * 2 + 0] = renderPos;
		o_vertices[i * 2 + 1] = renderPos;
		o_colours[i * 2 + 0] = renderCol;
		o_colours[i * 2 + 1] = renderCol;
	}
}
