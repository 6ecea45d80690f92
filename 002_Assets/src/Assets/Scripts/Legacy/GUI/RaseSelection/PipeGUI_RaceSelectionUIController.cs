/*
 * Builds the tour selection scroll list with one tour page per campaign tour and tracks which tour
 * is snapped. SetCampaign picks the starting tour, fills each page with its save data and scrolls
 * to it; snapping updates the title and the tour's achievements. Fanfare requests are passed to
 * the snapped page while scrolling is locked. Leaderboard requests use the static leaderboard set
 * by an open race information panel, and are deferred until a score report for it finishes when
 * that leaderboard is still updating.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controls the Race Select GUI, including playing the Fanfare.
/// </summary>
public class PipeGUI_RaceSelectionUIController : MonoBehaviour
{
    private GameManager m_gameManager;
    private RaceCampaign m_campaign;
    private SocialManager m_socialManager;

    public UIScrollList m_scrollList;
    public GameObject m_listItemPrefab;
    public SpriteText m_tourName;
    
    public RaceCampaign m_testCampaign;
    public RaceTour m_testTour;
    public bool m_testFanfare;
	
	private bool m_showLeaderboardOnUpdate;
	
	/// <summary>
	/// Unity Start.
	/// </summary>
    private IEnumerator Start()
    {
		// These are static events, so OnDestroy must remove the handlers.
		GameCenterManager.reportScoreFinished += OnReportScore;
		GPGManager.submitScoreSucceededEvent += OnSubmitScoreSucceeded;
		
        m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
        if (m_gameManager != null)
        {
            m_socialManager = m_gameManager.GetComponent<SocialManager>();
        }
        
        yield return null;
        
        // If not set up by the Game Manager, do the RaceCampaign setup ourselves.
        if (Standalone && m_testCampaign != null)
        {
            RaceCampaignSave saveData = this.gameObject.AddComponent<RaceCampaignSave>();
            saveData.SetCampaign(m_testCampaign, null, m_testFanfare == false);
            RaceCampaignSave.RaceTourSaveData tourSaveData = null;
            if (m_testTour != null)
            {
                tourSaveData = saveData.GetSaveData(m_testTour);
            }
            SetCampaign(m_testCampaign, saveData, m_testTour, tourSaveData);
            
            if (m_testFanfare && m_testTour != null)
            {
                PlayFanfare(tourSaveData, null, m_testTour);
            }
        }
    }
	
	/// <summary>
	/// Unity OnDestroy.
	/// </summary>
	private void OnDestroy()
	{
		// Only SetCampaign adds the snapped delegate, so it is removed only after a campaign was
		// set.
		if (m_campaign != null)
		{
        	m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
		}
		GameCenterManager.reportScoreFinished -= OnReportScore;
		GPGManager.submitScoreSucceededEvent -= OnSubmitScoreSucceeded;
	}

    public void SetCampaign(RaceCampaign _campaign, RaceCampaignSave _saveData, RaceTour _selected, RaceCampaignSave.RaceTourSaveData _selectedSaveData)
    {
        if (m_campaign != null)
        {
            m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
        }
        
        m_campaign = _campaign;

		int selectedInd = 0;
		if (_selected != null)
		{
			// If _selected is not in the campaign, index 0 is kept.
			for (int i = 0; i < m_campaign.m_tours.Length; ++i)
			{
				if (m_campaign.m_tours[i] == _selected)
				{
					selectedInd = i;
					break;
				}
			}
		}
		else
		{
			// With no chosen tour and some points scored, the scan keeps the last unlocked tour
			// but stops at the first unlocked tour not yet played. Example: A unlocked and played,
			// B unlocked and unplayed, C locked gives index 1. If every unlocked tour has been
			// played, the last one is chosen; otherwise index 0 is used.
			if (_saveData != null && _saveData.PointsScored > 0)
			{
				for (int i = 0; i < m_campaign.m_tours.Length; ++i)
				{
					RaceCampaignSave.RaceTourSaveData tourSaveData = _saveData.GetSaveData(m_campaign.m_tours[i]);
					if (tourSaveData.Locked == false)
					{
						selectedInd = i;
		   				if (tourSaveData.Played == false)
						{
							break;
						}
					}
				}
			}
		}

        UIScrollList scrollList = m_scrollList;
        
        for (int i = 0; i < m_campaign.m_tours.Length; ++i)
        {
            IUIListObject item = scrollList.CreateItem(m_listItemPrefab);
            PipeGUI_RacePlateSelection ps = item.gameObject.GetComponent<PipeGUI_RacePlateSelection>();
            if (ps != null)
            {
                RaceTour tour = m_campaign.m_tours[i];
                RaceCampaignSave.RaceTourSaveData saveData = null;
                // The selected tour uses the passed save data; other tours, or a null value, fall
                // back to the campaign save.
                if (tour == _selected)
                {
                    saveData = _selectedSaveData;
                }
                
                if (saveData == null)
                {
                    saveData = (_saveData != null) ? _saveData.GetSaveData(tour) : null;
                }
                ps.SetTour(m_campaign.m_tours[i], saveData);
            }
        }

        m_scrollList.AddItemSnappedDelegate(OnItemSnapped);
        // A duration of 0 jumps straight to the starting tour.
        scrollList.ScrollToItem(selectedInd, 0.0f);
    }
    
    public void PlayFanfare(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
    {
        StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
    }
    
    private IEnumerator PlayFanfareImpl(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
    {
        PipeGUI_RacePlateSelection widget = m_scrollList.SnappedItem.gameObject.GetComponent<PipeGUI_RacePlateSelection>();
        // Runs only when the snapped page shows the tour of the new save data; otherwise nothing
        // plays. Scrolling is off while it runs, so the snapped page cannot change.
        if (widget && widget.Tour == _saveData.Tour)
        {
            widget.m_testFanfare = m_testFanfare;
            m_scrollList.controlIsEnabled = false;
            yield return StartCoroutine(widget.PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
            m_scrollList.controlIsEnabled = true;
        }
    }
    
    private void OnItemSnapped(IUIListObject _item)
    {
        PipeGUI_RacePlateSelection item = _item.gameObject.GetComponent<PipeGUI_RacePlateSelection>();
        if (m_tourName != null)
        {
            m_tourName.Text = item.Tour.DisplayName.ToUpper();
        }
        if (m_gameManager != null)
        {
            m_gameManager.UpdateTourAchievementsForTour(item.Tour);
            // Achievement updates for the snapped tour are flushed at once.
            m_socialManager.FlushUpdates();
        }
    }
    
    private void OnBackSelected()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GoBack();
            // Cleared so that later back or jump messages have no effect.
            m_gameManager = null;
        }
    }
    
    private void OnJumpToTour()
    {
        if (m_gameManager != null)
        {
            m_gameManager.GotoUnlockedTour();
            m_gameManager = null;
        }
    }
	
	private void OnLeaderboardToggle()
	{
		// Leaderboard is non-null only while a race information panel is open.
		if (PipeGUI_RacePlateSelection.Leaderboard == null)
		{
			return;
		}
		
		if (m_socialManager == null)
		{
			return;
		}
		
		if (m_socialManager.IsUpdating(PipeGUI_RacePlateSelection.Leaderboard))
		{
			// The leaderboard is still being updated, so showing it waits for OnReportScore.
			m_showLeaderboardOnUpdate = true;
		}
		else
		{
			m_socialManager.ShowLeaderboard(PipeGUI_RacePlateSelection.Leaderboard);
		}
	}
	
	private void OnReportScore(string _leaderboardID)
	{
		if (PipeGUI_RacePlateSelection.Leaderboard == null)
		{
			return;
		}
		
		// Shows the deferred leaderboard once the report for its ID finishes, and clears the flag
		// so it shows only once.
		if (m_showLeaderboardOnUpdate && (_leaderboardID == PipeGUI_RacePlateSelection.Leaderboard.ID))
		{
			m_showLeaderboardOnUpdate = false;
            if (m_socialManager == null)
            {
                return;
            }
			m_socialManager.ShowLeaderboard(PipeGUI_RacePlateSelection.Leaderboard);
		}
	}
	
	private void OnSubmitScoreSucceeded(string _leaderboardId, System.Collections.Generic.Dictionary<string, object> _scoreReport)
	{
		// Completions from both score services go through the same check.
		OnReportScore(_leaderboardId);
	}
	
	private bool Standalone
	{
		get { return (m_gameManager == null); }
	}
}
