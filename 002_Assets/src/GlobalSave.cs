using UnityEngine;

public class GlobalSave : CloudSave
{
  public static void DoCloudSync()
  {
    Instance.CloudSync();
  }

  public static bool IsVehicleStyleUnlocked( int _style )
  {
    return Instance.m_vehicleStyles[_style];
  }

  public static void UnlockVehicleStyle( int _style )
  {
    Instance.m_vehicleStyles[_style] = true;
    Instance.Save();
  }

  public static void RevokeVehicleStyle( int _style )
  {
    Instance.m_vehicleStyles[_style] = false;
    Instance.Save();
  }

  public static bool IsPickupsStrategyGuideUnlocked()
  {
    return Instance.m_pickupsStrategyGuide;
  }

  public static void UnlockPickupsStrategyGuide()
  {
    Instance.m_pickupsStrategyGuide = true;
    Instance.Save();
  }

  public static bool IsTimeTrialStrategyGuideUnlocked()
  {
    return Instance.m_timeTrialStrategyGuide;
  }

  public static void UnlockTimeTrialStrategyGuide()
  {
    Instance.m_timeTrialStrategyGuide = true;
    Instance.Save();
  }

  public static void UnlockFullVersion()
  {
    Instance.m_fullVersionUnlocked = true;
    Instance.Save();
  }

  public static bool IsFullVersion()
  {
    return true;
  }

  // CLOUD

  public static void StartCloudDownload()
  {
    if( CloudUtils.DocumentStoreAvailable )
    {
      CloudUtils.StartDownload( c_filename );
    }
  }

  protected override void Awake()
  {
    base.Awake();

    s_instance = this;

    Load();
  }

  protected override void OnDestroy()
  {
    Save();

    s_instance = null;

    base.OnDestroy();
  }

  protected override void OnSaveDataUpdated()
  {
    
  }

  protected override int SaveVersion
  {
    get
    {
      return c_saveVersion;
    }
  }

  protected override string Filename
  {
    get
    {
      return c_filename;
    }
  }

  protected override bool ReadyForCloudSync
  {
    get
    {
      return true;
    }
  }

  protected override LoadStatus Load( ReadSerialiser _serialiser, bool _additive )
  {
    SerialiseNode node;
    if( !SerialiseNode.ReadGraph( _serialiser, out node ) )
    {
      Debug.LogError( "GlobalSave: Unable to load data" );
      return LoadStatus.Corrupted;
    }
    if( !_serialiser.EndOfSerialise() )
    {
      Debug.LogError( "GlobalSave: Failed to end load" );
      return LoadStatus.Corrupted;
    }

    var reader = node.ReadProperties;
    string deviceID;
    if( !_additive && reader.TryRead( c_deviceIDPropertyName, out deviceID ) )
    {
      if( SystemInfo.deviceUniqueIdentifier != deviceID )
      {
        return LoadStatus.Failed;
      }
    }
    for( int i = 0; i < m_vehicleStyles.Length; i++ )
    {
      string vehicleStylePropertyName = c_vehicleStylePropertyName + i;
      bool vehicleStyleUnlocked;
      if( reader.TryRead( vehicleStylePropertyName, out vehicleStyleUnlocked ) )
      {
        if( _additive )
        {
          m_vehicleStyles[i] |= vehicleStyleUnlocked;
        }
        else
        {
          m_vehicleStyles[i] = vehicleStyleUnlocked;
        }
      }
    }
    bool pickupsStrategyGuide;
    if( reader.TryRead( c_pickupsStrategyGuidePropertyName, out pickupsStrategyGuide ) )
    {
      m_pickupsStrategyGuide = _additive ? ( pickupsStrategyGuide | m_pickupsStrategyGuide ) : pickupsStrategyGuide;
    }
    bool timeTrialStrategyGuide;
    if( reader.TryRead( c_timeTrialStrategyGuidePropertyName, out timeTrialStrategyGuide ) )
    {
      m_timeTrialStrategyGuide = _additive ? ( timeTrialStrategyGuide | m_timeTrialStrategyGuide ) : timeTrialStrategyGuide;
    }
    bool fullVersionUnlocked;
    if( reader.TryRead( c_fullVersionPropertyName, out fullVersionUnlocked ) )
    {
      m_fullVersionUnlocked = _additive ? ( fullVersionUnlocked | m_fullVersionUnlocked ) : fullVersionUnlocked;
    }
    return LoadStatus.Success;
  }

  protected override bool Save( WriteSerialiser _serialiser )
  {
    var writer = new SerialiseNodeWriter( _serialiser );
    if( !writer.BeginGraph() )
    {
      Debug.LogError( "GlobalSave: Failed to begin save data" );
      return false;
    }
    writer.BeginNode( c_saveDataTagName );
    WritePropertySerialiser properties;
    writer.BeginProperties( out properties );
    properties.TryWrite( c_deviceIDPropertyName, SystemInfo.deviceUniqueIdentifier );
    for( int i = 0; i < m_vehicleStyles.Length; i++ )
    {
      string vehicleStylePropertyName = c_vehicleStylePropertyName + i;
      properties.TryWrite( vehicleStylePropertyName, m_vehicleStyles[i] );
    }
    properties.TryWrite( c_pickupsStrategyGuidePropertyName, m_pickupsStrategyGuide );
    properties.TryWrite( c_timeTrialStrategyGuidePropertyName, m_timeTrialStrategyGuide );
    properties.TryWrite( c_fullVersionPropertyName, m_fullVersionUnlocked );
    writer.EndProperties();
    writer.EndNode();
    if( !writer.EndGraph() )
    {
      Debug.LogError( "GlobalSave: Failed to end save data" );
      return false;
    }
    return true;
  }
  
  private const int c_saveVersion = 1;
  private const string c_filename = "GameData.gsv";
  private const string c_saveDataTagName = "SaveData";
  private const string c_vehicleStylePropertyName = "VehicleStyle";
  private const string c_pickupsStrategyGuidePropertyName = "PickupsStrategyGuide";
  private const string c_timeTrialStrategyGuidePropertyName = "TimeTrialStrategyGuide";
  private const string c_deviceIDPropertyName = "DeviceID";
  private const string c_fullVersionPropertyName = "FullVersion";
  private static GlobalSave s_instance;

  // DATA
  private bool[] m_vehicleStyles = new bool[] { true, true, true, true, false, false, false, false, false };
  private bool m_pickupsStrategyGuide;
  private bool m_timeTrialStrategyGuide;
  private bool m_fullVersionUnlocked;

  static private GlobalSave Instance
  {
    get
    {
      if( s_instance == null )
      {
        var go = new GameObject( "__GlobalSave" );
        go.AddComponent<GlobalSave>();
        DontDestroyOnLoad( go );
      }
      return s_instance;
    }
  }
}
