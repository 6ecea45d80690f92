using UnityEngine;


public class SaveManager : MonoBehaviour, RaceCampaignSave.IManager
{
	#region member_data
	const string				c_saveManagerName	= "__SaveManager";
	const string				c_saveManagerFind	= "/" + c_saveManagerName;
	
	MapList<string, RaceCampaignSave>	m_saves;
	bool								m_isDeleting;
	
	public RaceCampaign[]				m_campaigns;	
	#endregion
	
	#region member_functions
	void Awake()
	{	
		//Keep alive accross levels
		DontDestroyOnLoad(this);
		gameObject.name = c_saveManagerName;
		
		//Create a save file & game object for each campaign
		m_saves = new MapList<string, RaceCampaignSave>();
		for(int ii = 0; ii < m_campaigns.Length; ++ii)
		{
			//Create the child game object we will use for each campaign's save file
			GameObject _saveObj = new GameObject(m_campaigns[ii].name);
			_saveObj.transform.parent = transform;
			
			//Create the RaceCampaignSave we will use
			RaceCampaignSave _save = _saveObj.AddComponent<RaceCampaignSave>();
			
			//Main save object is first campaign in list atm
			if(ii == 0)
			{
				MainSave = _save;	
			}
			
			//Set the campaign (refreshes from data store at the same time)
			_save.SetCampaign(m_campaigns[ii], this, true);

			//Add to map
			m_saves.Add(m_campaigns[ii].name, _save);
		}
		
		//Broadcast to save objects that save data has been initialised.
		foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
		{
			_item.Value.UpdateSaveDataManaged(true);
		}
	}
	
	//Always make sure we have the latest save data from the cloud handy.
	void Start()
	{		
		GlobalSave.StartCloudDownload();
		
		for(int ii = 0; ii < m_campaigns.Length; ++ii)
		{
			RaceCampaignSave.StartCloudDownloadForCampaign(m_campaigns[ii]);
		}
	}
			
	public RaceCampaignSave GetSave(RaceCampaign _campaign)
	{
		RaceCampaignSave _save = null;
		m_saves.TryGetValue(_campaign.name, out _save);
		return(_save);
	}
	
	#endregion
	
	#region properties
	public RaceCampaignSave[]		Saves
	{
		get
		{
			RaceCampaignSave[] _saves = new RaceCampaignSave[m_saves.Count];
			for(int ii = 0; ii < m_saves.Count; ++ii)
			{
				 _saves[ii] = m_saves.GetValueByIndex(ii);
			}
			return(_saves);
		}
	}
	
	RaceCampaignSave				MainSave	{get; set;}
	#endregion
	
	#region publlic_functions
	public void UpdateTotalNuts(long _numNuts)
	{
		RaceCampaignSave _mainSave = MainSave;
		if(_mainSave.UpdateTotalNuts(_numNuts))
		{		
			if(_mainSave.Campaign.m_totalNutsLeaderboard != null ) 
			{
				SocialManager _social = GameObjectUtils.FindComponentWithTag<SocialManager>("RaceControl");
				if(_social != null)
				{					
					_social.UpdateScore( _mainSave.Campaign.m_totalNutsLeaderboard, _mainSave.TotalNuts, false );
				}
			}
		}
	}
	#endregion
	
	#region RaceCampaignSave.IManager_functions
	public void OnUpdateSaveData( RaceCampaignSave _save )
	{
		//Don't proceed if in the process of deleting all save data.
		if(m_isDeleting)
		{
			return;
		}
		
		//Some save has been updated, send update notification to all save managers who are not the originator.
		//(so that if one campaign stars a track, the other campaigns will get an update to show the star).
		foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
		{
			if(_item.Value != _save)
			{
				_item.Value.UpdateSaveDataManaged(true);
			}
		}
	}
	
	//In the case that the main campaign is the career (main) campaign
	//combine points across all career campaigns (i.e. including not the main one).
	public int GetTotalPointsScored( RaceCampaignSave _save )
	{
		if( _save.Campaign.m_type == RaceCampaign.Type.SinglePlayer )
		{
			int _points = 0;
			foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
			{
				if(_item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer)
				{
					_points += _item.Value.PointsScored;
				}
			}
			return(_points);
		}
		
		return(_save.PointsScored);
	}
	
	//In the case that the main campaign is the career (main) campaign
	//combine points across all career campaigns (i.e. including not the main one).
	public int GetTotalPointsAvailable( RaceCampaignSave _save )
	{
		if( _save.Campaign.m_type == RaceCampaign.Type.SinglePlayer )
		{
			int _points = 0;
			foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
			{
				if(_item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer)
				{
					_points += _item.Value.PointsAvailable;
				}
			}
			return(_points);
		}
		
		return(_save.PointsAvailable);
	}
	
	public void OnAccessAllAreas()
	{
		foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
		{
			if(_item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer)
			{
				_item.Value.LocksDisabled = true;
				_item.Value.UpdateSaveDataManaged(true);
			}
		}
	}
	
	public void OnRevokeAccessAllAreas()
	{
		foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
		{
			if(_item.Value.Campaign.m_type == RaceCampaign.Type.SinglePlayer)
			{
				_item.Value.LocksDisabled = false;
				_item.Value.UpdateSaveDataManaged(true);
			}
		}
	}
	
	public void ResetSaveData()
	{
		//Use flag to stop each re-initialised object broadcasting a save data update to each other
		m_isDeleting = true;
		
		//Delete all save data for each campaign
		for(int ii = 0; ii < m_campaigns.Length; ++ii)
		{
			RaceCampaignSave.DeleteSaveForCampaign(m_campaigns[ii]);
		}
		
		//Reload all data (i.e default values)
		foreach(MapList<string, RaceCampaignSave>.Item _item in m_saves)
		{
			_item.Value.Reload();	
		}
		
		m_isDeleting = false;
	}
	
	#endregion
	
	//Static factory function
	public static SaveManager Find()
	{
		GameObject _obj = GameObject.Find(c_saveManagerFind);
		if(_obj == null)
		{
			return(null);
		}
		return(_obj.GetComponent<SaveManager>());
	}
}
