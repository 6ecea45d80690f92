/*
 * Shows a spinning busy indicator that fades in, stays while busy, then fades out and deactivates
 * itself. ShowIcon restarts the display coroutine. HideIcon only clears the busy flag, so the
 * fade-out still plays. HideImmediate stops everything at once.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("GUI/Busy Icon")]
public class BusyIcon : MonoBehaviour
{
	public Color m_colour;

	private bool m_busy;

	public void ShowIcon()
	{
		base.StopAllCoroutines();
		base.gameObject.active = true;
		base.StartCoroutine(this.IconDisplay());
	}

	public void HideIcon()
	{
		this.m_busy = false;
	}

	public void HideImmediate()
	{
		base.StopAllCoroutines();
		base.gameObject.SetActiveRecursively(false);
		this.m_busy = false;
	}

	private IEnumerator IconDisplay()
	{
		this.m_busy = true;
		base.gameObject.SetActiveRecursively(true);
		base.StartCoroutine("IconAnimate");
		// Fade rate per second: alpha goes from 0 to 1, or back, in about a quarter second.
		float fadeTimeRecip = 4f;
		float alpha = 0f;
		Color colour = this.m_colour;
		while (alpha < 1f)
		{
			alpha += Time.deltaTime * fadeTimeRecip;
			colour.a = Mathf.Min(alpha, 1f);
			base.renderer.material.color = colour;
			yield return null;
		}
		// Holds full opacity until HideIcon or HideImmediate clears m_busy.
		while (this.m_busy)
		{
			yield return null;
		}
		while (alpha > 0f)
		{
			alpha -= Time.deltaTime * fadeTimeRecip;
			colour.a = Mathf.Max(alpha, 0f);
			base.renderer.material.color = colour;
			yield return null;
		}
		base.StopCoroutine("IconAnimate");
		base.gameObject.SetActiveRecursively(false);
		yield break;
	}

	private IEnumerator IconAnimate()
	{
		while (true)
		{
			base.transform.Rotate(Vector3.up * Time.deltaTime * 350f);
			yield return null;
		}
	}

	private void Start()
	{
		base.gameObject.SetActiveRecursively(false);
		base.renderer.material.color = this.m_colour;
	}
}
