/*
 * Receives another peer's vehicle stream into a 32-frame ring buffer and replays it through a
 * GhostVehicle, one frame per physics step, about four frames behind. Incoming frames that skip
 * ahead are filled in by interpolation, late frames overwrite their own slot, and gaps left when
 * the buffer runs dry are filled by extrapolation. When writing, it relays the frame currently
 * being played, using the same field order the local sender uses.
 */
using UnityEngine;
using System.Linq;

public class RemoteNetworkGhost : MonoBehaviour {

	struct Frame {
		public Vector3 position;
		public Quaternion rotation;
		public float grappleForce;
		public short grapplePointIndex;
		public short trackSplineIndex;
	}

	const int c_bufferSize = 32;
	/// <summary>
	/// A jump ahead of 8 or more frame numbers restarts the buffer instead of interpolating across
	/// the gap.
	/// </summary>
	const int c_discontinuity = 8;
	/// <summary>
	/// Number of queued frames that playback tries to keep as a jitter delay.
	/// </summary>
	const int c_delayTarget = 4;
	/// <summary>
	/// After 15 extrapolated frames in a row, new frames copy the tail and the vehicle stops
	/// moving.
	/// </summary>
	const int c_extrapolateLimit = 15;

	Frame[] m_frames = new Frame[c_bufferSize];
	bool m_reset = true;
	GhostVehicle m_vehicle;
	Frame m_relayFrame;
	int m_relayFrameIndex;

	int m_framesOffTarget;
	/// <summary>
	/// m_tailFrameIndex is the sender's frame number stored at ring slot m_tailFrame. m_numFrames
	/// counts the unplayed frames that end at that slot.
	/// </summary>
	int m_tailFrameIndex;
	int m_tailFrame;
	int m_numFrames;
	int m_numExtrapolatedFrames;

	void Start () {
		m_vehicle = GetComponent<GhostVehicle>();
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		if (stream.isWriting) {
			GhostSerialisation.Position position = m_relayFrame.position;
			GhostSerialisation.Rotation rotation = m_relayFrame.rotation;

		
			stream.Serialize(ref m_relayFrameIndex);

			stream.Serialize(ref position.x);
			stream.Serialize(ref position.y);
			stream.Serialize(ref position.z);

			stream.Serialize(ref rotation.x);
			stream.Serialize(ref rotation.y);
			stream.Serialize(ref rotation.z);

			stream.Serialize(ref m_relayFrame.grapplePointIndex);
			stream.Serialize(ref m_relayFrame.trackSplineIndex);

			if (m_relayFrame.grapplePointIndex >= 0) {
				stream.Serialize(ref m_relayFrame.grappleForce);
			}
		} else {
			int frameIndex = 0;
			Frame frame = new Frame();
			GhostSerialisation.Position position = new GhostSerialisation.Position();
			GhostSerialisation.Rotation rotation = new GhostSerialisation.Rotation();

			stream.Serialize(ref frameIndex);

			stream.Serialize(ref position.x);
			stream.Serialize(ref position.y);
			stream.Serialize(ref position.z);

			stream.Serialize(ref rotation.x);
			stream.Serialize(ref rotation.y);
			stream.Serialize(ref rotation.z);

			stream.Serialize(ref frame.grapplePointIndex);
			stream.Serialize(ref frame.trackSplineIndex);

			if (frame.grapplePointIndex >= 0) {
				stream.Serialize(ref frame.grappleForce);
			}

			// Frame numbers of zero or below are dropped. A m_tailFrameIndex of zero means nothing
			// has been received yet.
			if (frameIndex <= 0) {
				return;
			}

			// Frames whose indices do not match existing grapple points, splines or hubs are
			// dropped before they reach playback.
			if (frame.grapplePointIndex >= GrapplePoint.All.Count() || !IsValidTrackSplineIndex(frame.trackSplineIndex)) {
				return;
			}

			frame.position = position;
			frame.rotation = rotation;

			if (frameIndex > m_tailFrameIndex) {
				if (m_tailFrameIndex == 0 || frameIndex - m_tailFrameIndex >= c_discontinuity) {
					// timeline discontinuity, reset state
					m_reset = true;
					m_tailFrame = 0;
					m_numExtrapolatedFrames = 0;
					m_numFrames = 1;
					m_frames[0] = frame;
				} else {
					// Example: tail 10 and new frame 13 give n = 3. Slots for frames 11 and 12 get
					// blends at 1/3 and 2/3 between the old tail and the new frame, and frame 13
					// fills the third new slot. Grapple and spline indices are copied from the old
					// tail.
					int n = frameIndex - m_tailFrameIndex;
					int frameA = m_tailFrame;
					for (int i = 1; ; i++) {
						if (++m_tailFrame == c_bufferSize) {
							m_tailFrame = 0;
						}
						// The count stays at 31 at most, so the oldest unplayed frame is given up.
						if (++m_numFrames == c_bufferSize) {
							// overflow
							--m_numFrames;
						}

						if (i == n) {
							break;
						}

						float lerpAmount = (float)i / (float)n;
						m_frames[m_tailFrame].position = Vector3.Lerp(m_frames[frameA].position, frame.position, lerpAmount);
						m_frames[m_tailFrame].rotation = Quaternion.Slerp(m_frames[frameA].rotation, frame.rotation, lerpAmount);
						m_frames[m_tailFrame].grappleForce = Mathf.Lerp(m_frames[frameA].grappleForce, frame.grappleForce, lerpAmount);
						m_frames[m_tailFrame].grapplePointIndex = m_frames[frameA].grapplePointIndex;
						m_frames[m_tailFrame].trackSplineIndex = m_frames[frameA].trackSplineIndex;
					}
					m_frames[m_tailFrame] = frame;
				}
				m_tailFrameIndex = frameIndex;
				m_numExtrapolatedFrames = 0;
			} else {
				// This is a late or repeated frame: how far it lies behind the tail. Frames 32 or
				// more behind are dropped.
				int localFrameIndex = m_tailFrameIndex - frameIndex;
				if (localFrameIndex < c_bufferSize) {
					// rewrite frame
					int localFrame = m_tailFrame - localFrameIndex;
					if (localFrame < 0) {
						localFrame += c_bufferSize;
					}
			
					m_frames[localFrame] = frame;

					// The received frame replaced a slot filled by extrapolation. The tail is
					// stepped back and the remaining count of frames is extrapolated again.
					if (m_numExtrapolatedFrames > localFrameIndex) {
						// overwrite extrapolated frames
						int numFramesToExtrapolate = m_numExtrapolatedFrames - localFrameIndex;
						m_numExtrapolatedFrames = 0;
						if ((m_tailFrame -= numFramesToExtrapolate) < 0) {
							m_tailFrame += c_bufferSize;
						}
						for (int i = 0; i != numFramesToExtrapolate; i++) {
							ExtrapolateFrame();
						}
					}
				}
			}
		}
	}

	static bool IsValidTrackSplineIndex(int index) {
		// A positive index refers to splines 1 to count. Zero or a negative index refers to hubs,
		// with -index up to the hub count.
		return index > 0 ? index <= TrackSpline.All.Count() : -index <= TrackHub.All.Count();
	}

	/// <summary>
	/// Adds one frame after the tail by continuing the motion of the last two frames. Position is
	/// 2A - B, so B at x=4 and A at x=5 give x=6. Rotation A·B⁻¹·A repeats the last rotation step.
	/// Past the limit, the tail is copied. Grapple and spline fields are always copied. It does not
	/// change m_numFrames; callers handle that.
	/// </summary>
	void ExtrapolateFrame() {
		int frameA = m_tailFrame;
		int frameB = (m_tailFrame > 0 ? m_tailFrame : c_bufferSize) - 1;

		if (++m_tailFrame == c_bufferSize) {
			m_tailFrame = 0;
		}

		if (m_numExtrapolatedFrames < c_extrapolateLimit) {
			m_frames[m_tailFrame].position = m_frames[frameA].position * 2 - m_frames[frameB].position;
			m_frames[m_tailFrame].rotation = m_frames[frameA].rotation * Quaternion.Inverse(m_frames[frameB].rotation) * m_frames[frameA].rotation;
		} else {
			m_frames[m_tailFrame].position = m_frames[frameA].position;
			m_frames[m_tailFrame].rotation = m_frames[frameA].rotation;
		}

		m_frames[m_tailFrame].grappleForce = m_frames[frameA].grappleForce;
		m_frames[m_tailFrame].grapplePointIndex = m_frames[frameA].grapplePointIndex;
		m_frames[m_tailFrame].trackSplineIndex = m_frames[frameA].trackSplineIndex;

		m_numExtrapolatedFrames++;
	}

	void FixedUpdate() {
		// jitter buffer
		if (m_reset && m_numFrames < c_delayTarget) {
			m_framesOffTarget = 0;
			m_vehicle.RepeatFrame();
			return;
		}

		// m_framesOffTarget counts consecutive steps spent above the target (positive) or below it
		// (negative). More than 30 steps above drops one queued frame to cut delay. More than 30
		// below holds one step so the buffer can refill.
		if (m_numFrames > c_delayTarget) {
			if (m_framesOffTarget < 0) {
				m_framesOffTarget = 0;
			}
			m_framesOffTarget++;
			if (m_framesOffTarget > c_bufferSize - 2) {
				Debug.Log("Overflow");
				m_framesOffTarget = 0;
				m_numFrames--;
			}
		} else if (m_numFrames < c_delayTarget) {
			if (m_framesOffTarget > 0) {
				m_framesOffTarget = 0;
			}
			m_framesOffTarget--;
			if (m_framesOffTarget < -(c_bufferSize - 2)) {
				Debug.Log("underflow");
				m_framesOffTarget = 0;
				m_vehicle.RepeatFrame();
				return;
			}
		} else {
			m_framesOffTarget = 0;
		}

		// The buffer has run dry, so one frame is synthesised and the expected frame number is
		// advanced to match.
		if (m_numFrames == 0) {
			ExtrapolateFrame();
			m_tailFrameIndex++;
			m_numFrames++;
		}

		// The oldest queued frame is played. Example: tail slot 5 with 3 queued plays slot 3, and
		// slot 2 is the previous frame used for velocity.
		int topFrame = m_tailFrame - m_numFrames + 1;
		if (topFrame < 0) {
			topFrame += c_bufferSize;
		}
		int topFramePrev = m_tailFrame - m_numFrames;
		if (topFramePrev < 0) {
			topFramePrev += c_bufferSize;
		}

		m_relayFrame = m_frames[topFrame];
		m_relayFrameIndex = m_tailFrameIndex - m_numFrames + 1;

		// Velocity is the position change over one fixed step.
		Vector3 vel = (m_frames[topFrame].position - m_frames[topFramePrev].position) * (1.0f / Time.fixedDeltaTime);

		GrapplePoint grapplePoint = m_frames[topFrame].grapplePointIndex >= 0 ? GrapplePoint.All[m_frames[topFrame].grapplePointIndex] : null;
		TrackSpline trackSpline;
		TrackHub trackHub;
		GhostSerialisation.FromTrackSplineIndex(out trackSpline, out trackHub, m_frames[topFrame].trackSplineIndex);
		
		m_vehicle.NewFrame(m_frames[topFrame].position, m_frames[topFrame].rotation, vel, grapplePoint, m_frames[topFrame].grappleForce, trackSpline, trackHub, 0, m_reset);
		// The reset flag reaches the vehicle only on the first frame after a restart.
		m_reset = false;
		m_numFrames--;
	}
}
