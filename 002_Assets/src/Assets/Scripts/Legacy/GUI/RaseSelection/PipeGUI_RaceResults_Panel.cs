/*
 * Brings a results panel in when the race manager displays the result type it is set for, or its
 * alternate. It dismisses the panel on other types when m_hideOnOthers is set, or on a Null
 * display. When m_waitOnFanfare is set, the panel is brought in by an OnFanfareComplete message
 * instead.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIBistateInteractivePanel))]
public class PipeGUI_RaceResults_Panel : MonoBehaviour 
{
	RaceManager m_raceManager = null;
	UIBistateInteractivePanel m_panel = null;

	public RaceManager.DisplayResults m_displayOn;
	public RaceManager.DisplayResults m_displayOnAlt = RaceManager.DisplayResults.Null;
	public bool m_hideOnOthers = false;
	public bool m_waitOnFanfare = false;
	public bool m_delayedDeactivate = false;
	
	private IEnumerator Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults += OnDisplayResults;
		}
		m_panel = GetComponent<UIBistateInteractivePanel>();
		if (m_delayedDeactivate) //the single-shot IAP promo.
		{
			yield return null;
			yield return null;
			gameObject.SetActiveRecursively(false);
		}
	}
	
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
		}
	}
	
	private void OnFanfareComplete()
	{
		if (m_waitOnFanfare)
		{
        	m_panel.gameObject.active = true;
			m_panel.SendMessage("BringIn");
		}
	}
	
	private void OnDisplayResults(RaceManager.DisplayResults _display)
	{
		// m_displayOnAlt defaults to Null, so unless it is changed, a Null display takes this
		// branch rather than the dismiss branch.
		if (_display == m_displayOn || _display == m_displayOnAlt)
		{
			if (!m_waitOnFanfare)
			{
	        	m_panel.gameObject.active = true;
				m_panel.SendMessage("BringIn");
			}
		}
		else if (m_hideOnOthers || _display == RaceManager.DisplayResults.Null)
		{
			if (m_panel.gameObject.active)
			{
				m_panel.SendMessage("Dismiss");
			}
		}
	}
}
