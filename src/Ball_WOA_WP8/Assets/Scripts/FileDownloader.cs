using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class FileDownloader : MonoBehaviour {

	#region Singleton
	public static FileDownloader Instance;
	#endregion
	/// <summary>
	/// The bin ext.
	/// </summary>
	public  const	string					binExt				= ".bin";
	/// <summary>
	/// The mp3 ext.
	/// </summary>
	public  const	string					mp3Ext				= ".mp3";
	/// <summary>
	/// The name of the language file.
	/// </summary>
	public const 	string					languageFileName 	= "Localization";

	private WWW								www;
	private bool							isDownloading;
	private float							lastProgress;
	private float							timer;
	private int								countTime;
	private const int						timeOut				= 3;
	private bool							isDownloadFailed;
    private bool                            isDiskFull;
	private int								retryTime;
	private const int						maxRetryTime		= 9;

	void Awake () 
	{
		if(Instance == null)
			Instance = this;
	}

	// Update is called once per frame
	void Update () 
	{
		if(isDownloading)
		{
			timer+= Time.deltaTime;
			if(timer>=1)
			{
				timer = 0;
				if(GetError() != null)
				{
					FinishDownload();
					isDownloadFailed = true;
					return;
				}
				if(lastProgress != GetProgress())
				{
					lastProgress = GetProgress();
					countTime = 0;
				}
				else
				{
					countTime+=1;
					if(countTime >=timeOut)
					{
						www.Dispose();
						FinishDownload();
						isDownloadFailed = true;
					}
				}
			}
		}
	
	}
	public void GetOnlineConfigFile()
	{
        if (!GSetting.IsUseContentTool)
        {
            GSetting.ListSongOnline = new List<Song>();
            StartCoroutine(GetListSongOnline());
        }
		GSetting.ListShopItemOnline = new List<ShopItem>();
		StartCoroutine(GetListShopOnline());

        GSetting.ListAchievementOnline = new List<Achievement>();
        StartCoroutine(GetListAchievementOnline());
    }
    public void GetOnlineSongConfig()
    {
        GSetting.ListSongOnline = new List<Song>();
        StartCoroutine(GetListSongOnline());
    }
	public float GetProgress()
	{
		if(www!=null)
			return www.progress;
		return 0f;
	}
	public string GetError()
	{
		if(www!=null)
			return www.error;
		return null;
	}
	void StartDownload()
	{
		lastProgress = 0f;
		timer = 0f;
		countTime = 0;
		isDownloading = true;
	}
	void FinishDownload()
	{
		lastProgress = 0f;
		timer = 0f;
		countTime = 0;
		isDownloading = false;
	}
	void ErrorDownload()
	{
		UISupport.Instance.ShowNoticeMessage(LocalizationManager.instance.GetString("DOWNLOAD_ERROR"));
	}
	public void PrepareData(int index)
	{
		if(GSetting.ListSong == null || GSetting.ListSong.Count == 0)
			SongItemData.Instance.LoadData();
        if (!GSetting.IsUseContentTool)
        {
            if (!File.Exists(LocalPath(index, mp3Ext)) || !File.Exists(LocalPath(index, binExt)))
            {
                DownloadData(index);
            }
            else if (new FileInfo(LocalPath(index, mp3Ext)).Length < 5*1024)
            {
                DownloadData(index);
            }
            else
            {
                bool isPlayerEventSong = false;
                foreach (Song item in PlayerData.Instance.UnlockedEventSong)
                {
                    if (item.Path == GSetting.ListSong[index].Path)
                    {
                        isPlayerEventSong = true;
                        break;
                    }
                }
                if (!isPlayerEventSong)
                {
                    if (GSetting.ListSongOnline != null && GSetting.ListSongOnline.Count > 0)
                    {
                        bool isLatestVersion = false;
                        for (int i = 0; i < GSetting.ListSongOnline.Count; i++)
                        {
                            if (GSetting.ListSongOnline[i].Path == GSetting.ListSong[index].Path && GSetting.ListSongOnline[i].Version == GSetting.ListSong[index].Version)
                            {
                                isLatestVersion = true;
                                break;
                            }
                        }
                        if (isLatestVersion)
                        {
                            UISupport.Instance.LoadResourceDone();
                        }
                        else
                        {
                            DownloadData(index);
                        }
                    }
                    else
                        UISupport.Instance.LoadResourceDone();

                }
                else
                {
                    UISupport.Instance.LoadResourceDone();
                }
            }
        }
        else
        {
            DownloadData(index);
        }
	}
	void DownloadData(int index)
	{
		Debug.Log("Download Song Index = "+index);
		if(index<0 || index > GSetting.ListSong.Count - 1)
		{
			Debug.Log("ERROR TODO HERE!!");
			ErrorDownload();
			return;
		}
		if(File.Exists(LocalPath(index, mp3Ext)))
			File.Delete(LocalPath(index, mp3Ext));
		if(File.Exists(LocalPath(index, binExt)))
			File.Delete(LocalPath(index, binExt));
		retryTime = 0;
		StartCoroutine(_DownloadData(index));
	}
	IEnumerator _DownloadData(int index)
	{
		isDownloadFailed = false;
        isDiskFull = false;
		string path = string.Empty;
        if (!GSetting.IsUseContentTool)
        {
            if (GSetting.ListSong[index].Path == GSetting.FirstSong && retryTime == 0)
            {
                path = GetStreamingPath() + "Songs/" + GSetting.ListSong[index].Path.Replace(mp3Ext, string.Empty) + mp3Ext;
            }
            else
            {
                path = RemotePath(index, mp3Ext);
                Debug.Log(path);
            }
        }
        else
        {
            path = GSetting.ListSong[index].ContentPath.Replace(" ", "%20");
        }
		www = new WWW(path);
		StartDownload();
		yield return www;
		FinishDownload();
		if(www.error != null)
		{
			Debug.Log(www.error);
			isDownloadFailed = true;
		}
		else
		{
            try
            {
                File.WriteAllBytes(LocalPath(index, mp3Ext), www.bytes);
                if (new FileInfo(LocalPath(index, mp3Ext)).Length < 5 * 1024)
                {
                    isDownloadFailed = true;
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                isDiskFull = true;
            }
		}
        if (!GSetting.IsUseContentTool)
        {
            if (GSetting.ListSong[index].Path == GSetting.FirstSong && retryTime == 0)
            {
                path = GetStreamingPath() + "Songs/" + GSetting.ListSong[index].Path.Replace(mp3Ext, string.Empty) + binExt;
            }
            else
            {
                path = RemotePath(index, binExt);
            }
        }
        else
        {
            path = GSetting.ListSong[index].ContentPath.Replace(mp3Ext, binExt).Replace(" ", "%20");
        }
		www = new WWW(path);
		StartDownload();
		yield return www;
		FinishDownload();
		if(www.error != null)
		{
			Debug.Log(www.error);
			isDownloadFailed = true;
		}
		else
		{
            try
            {
                File.WriteAllBytes(LocalPath(index, binExt), www.bytes);
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                isDiskFull = true;
            }
		}
        if (isDiskFull)
        {
            Debug.Log("Disk Full");
            UISupport.Instance.ShowNoticeMessage(LocalizationManager.instance.GetString("DISK_FULL"));
            yield break;
        }
		if(!isDownloadFailed)
		{
			Debug.Log("Download Okie");
			retryTime=0;
			try
			{
				bool isPlayerEventSong = false;
				foreach (Song item in PlayerData.Instance.UnlockedEventSong)
				{
					if(item.Path == GSetting.ListSong[index].Path)
					{
						isPlayerEventSong = true;
						break;
					}
				}
				if(!isPlayerEventSong && GSetting.ListSongOnline.Count > 0 && index>=0 && index<GSetting.ListSong.Count)
				{
					for (int i = 0; i < GSetting.ListSongOnline.Count; i++) 
					{
						if(GSetting.ListSongOnline[i].Path == GSetting.ListSong[index].Path)
						{
							GSetting.ListSong[index].Version = GSetting.ListSongOnline[i].Version;
							Debug.Log("Update "+GSetting.ListSongOnline[i].Path +" to version "+GSetting.ListSongOnline[i].Version);
							SongItemData.Instance.SaveData();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.Log(ex.Message);
			}
			UISupport.Instance.LoadResourceDone();
		}
		else
		{
			Debug.Log("Download Failed");
			retryTime++;
			Debug.Log("retryTime: "+retryTime+" "+RemotePath(index, mp3Ext));
			if(retryTime == maxRetryTime)
			{
				retryTime = 0;
				AnalyticHelper.DownloadFailed(GSetting.ListSong[index].Path, "download_error", maxRetryTime);
				ErrorDownload();
			}
			else
				StartCoroutine(_DownloadData(index));
		}
	}
	public static string RemotePath(int index, string type ="")
	{
        string path = RemoteCfg.GetJson(RemoteKey.SongPath).GetField("1").str;
		if(Instance.retryTime >3 && Instance.retryTime <=6)
            path = RemoteCfg.GetJson(RemoteKey.SongPath).GetField("2").str;
		else if(Instance.retryTime > 6 && Instance.retryTime <=9)
            path = RemoteCfg.GetJson(RemoteKey.SongPath).GetField("3").str;
		string url = string.Empty;
		switch(type)
		{
			case mp3Ext:
				url = path + GSetting.ListSong[index].Path.Replace(mp3Ext, string.Empty) + mp3Ext;
			break;
			case binExt:
				url = path + GSetting.ListSong[index].Path.Replace(mp3Ext, string.Empty) + binExt;
			break;
		}
		return url;
	}
	public static string LocalPath(int index, string ext )
	{
		return Application.persistentDataPath + "/Songs/"+ GSetting.ListSong[index].Path.Replace(mp3Ext, string.Empty) + ext;
	}

	IEnumerator GetListSongOnline()
	{
        string path = RemoteCfg.GetString(RemoteKey.NewSongConfigPath).Replace(" ", string.Empty);
		Debug.Log(path);
		WWW dl = new WWW(path);
		
		yield return dl;
		if(dl.error == null)
		{
			try
			{
				GSetting.ListSongOnline = new List<Song>();
				string localFile = UISupport.GetPersistentPath() + "songconfig_online.csv";
				File.WriteAllBytes(localFile, dl.bytes);
				using(StreamReader reader = new StreamReader(localFile))
				{
					string line;
					int count = 0;
					while((line = reader.ReadLine())!=null && line!=string.Empty)
					{
						if(count != 0)
						{
							string[] stringSplit = line.Split(',');
							Song song = new Song(stringSplit);
							GSetting.ListSongOnline.Add(song);
						}
						count++;
					}
				}
				File.Delete(localFile);
				
				List<string> listOldVersion = new List<string>();
				for (int i = 0; i < GSetting.ListSong.Count; i++) 
				{
					string oldVersion = GSetting.ListSong[i].Path + "|" + GSetting.ListSong[i].Version.ToString();
					listOldVersion.Add(oldVersion);
				}
				if(GSetting.ListSongOnline.Count>0)
				{
					GSetting.ListSong = new List<Song>();
					for (int i = 0; i < GSetting.ListSongOnline.Count; i++) 
					{
						GSetting.ListSong.Add(new Song(GSetting.ListSongOnline[i]));
					}
					for (int i = 0; i < GSetting.ListSong.Count; i++) 
					{
						bool isNewSong = true;
						foreach (string item in listOldVersion) 
						{
							if(item.StartsWith((GSetting.ListSong[i].Path+"|")))
							{
								string[] strSplit = item.Split('|');
								try
								{
									GSetting.ListSong[i].Version = int.Parse(strSplit[1]);
								}
								catch (System.Exception ex)
								{
									Debug.Log(ex.Message);
								}
								isNewSong = false;
								break;
							}
						}
						if(isNewSong)
						{
							GSetting.ListSong[i].Version = 0;
						}
					}
					if(GSetting.ListSong.Count>0)
						PlayerData.Instance.UnlockLevel(GSetting.ListSong[0].Path);
					if(GSetting.ListSong.Count>0)
						GSetting.FirstSong = GSetting.ListSong[0].Path;
					SongItemData.Instance.SaveData();

					for (int i = PlayerData.Instance.UnlockedEventSong.Count-1; i >= 0; i--) 
					{
						Song songEvent = new Song(PlayerData.Instance.UnlockedEventSong[i]);
						GSetting.ListSong.Insert(0, songEvent);
					}
					if(GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN)<3 && !GSetting.IsUseContentTool)
					{
                        JSONObject json = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent));
                        JSONObject earn = json[2].GetField("earn");
						string eventSongPath = string.Empty;
						int notePrice = (int)json[2].GetField("count").f;
						for (int i = 0; i < earn.Count; i++) 
						{
							if(earn[i].GetField("earnType").str == "SONG")
							{
								eventSongPath = earn[i].GetField("earn").str;
								break;
							}
						}
						bool isNewEventSong = true;
						foreach (Song item in GSetting.ListSong)
						{
							if(item.Path == eventSongPath)
							{
								isNewEventSong = false;
								break;
							}
						}
						if(eventSongPath != string.Empty && isNewEventSong)
						{
                            JSONObject jsonSong = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
							for (int i = 0; i < jsonSong.Count; i++) 
							{
								if(jsonSong[i].GetField("path").str == eventSongPath)
								{
									Song songEvent = new Song();
									songEvent.Name = jsonSong[i].GetField("name").str;
									songEvent.Path = eventSongPath;
									songEvent.PriceType = Currency.NOTE;
									songEvent.Price = notePrice;
									GSetting.ListSong.Insert(0,songEvent);
								}
							}
						}

					}
				}
				if(HomeController.Instance)
					HomeController.Instance.LoadSong(true);
				Debug.Log("Load List Song Online Done!");
			}
			catch (System.Exception ex)
			{
				Debug.Log("Load List Song Online Failed: "+ex.Message);
			}
		}
		else
		{
			Debug.Log(dl.error);
		}
	}
    /// <summary>
    /// Gets the list shop online.
    /// </summary>
    /// <returns>The list shop online.</returns>
	IEnumerator GetListShopOnline()
	{
		string path = RemoteCfg.GetString(RemoteKey.ShopConfigPath);
		Debug.Log(path);
		WWW dl = new WWW(path);
		
		yield return dl;
		if(dl.error == null)
		{
            try
            {
                string localFile = UISupport.GetPersistentPath() + "shopconfig_online.csv";
                File.WriteAllBytes(localFile, dl.bytes);
				GSetting.ListShopItemOnline = new List<ShopItem>();
                using (StreamReader reader = new StreamReader(localFile))
                {
                    string line;
                    int count = 0;
                    while ((line = reader.ReadLine()) != null && line != string.Empty)
                    {
                        if (count != 0)
                        {
                            string[] stringSplit = line.Split(',');
                            ShopItem item = new ShopItem(stringSplit);

							GSetting.ListShopItemOnline.Add(item);
                        }
                        count++;
                    }
                }
				File.Delete(localFile);

				if(GSetting.ListShopItemOnline.Count > 0)
				{
					GSetting.ListShopItem = new List<ShopItem>();
					for (int i = 0; i < GSetting.ListShopItemOnline.Count; i++) 
					{
						GSetting.ListShopItem.Add(GSetting.ListShopItemOnline[i]);
					}

					ShopData.Instance.SaveData();
				}
				Debug.Log("Load List Shop Online Done!");
				InAppPurchaser.instance.Init();
			}
			catch (System.Exception ex)
			{
				Debug.Log("Load List Shop Online Failed: "+ex.Message);
				InAppPurchaser.instance.Init();
			} 
		}
		else
		{
			Debug.Log(dl.error);
			InAppPurchaser.instance.Init();
		}
	}
    IEnumerator GetListAchievementOnline()
    {
        string path = RemoteCfg.GetString(RemoteKey.AchievementConfigPath);
        Debug.Log(path);
        WWW dl = new WWW(path);

        yield return dl;
        if (dl.error == null)
        {
            try
            {
                string localFile = UISupport.GetPersistentPath() + "achievementconfig_online.csv";
                File.WriteAllBytes(localFile, dl.bytes);
                GSetting.ListAchievementOnline = new List<Achievement>();
                using (StreamReader reader = new StreamReader(localFile))
                {
                    string line;
                    int count = 0;
                    while ((line = reader.ReadLine()) != null && line != string.Empty)
                    {
                        if (count != 0)
                        {
                            string[] stringSplit = line.Split(',');
                            Achievement item = new Achievement(stringSplit);

                            GSetting.ListAchievementOnline.Add(item);
                        }
                        count++;
                    }
                }
                File.Delete(localFile);

                if (GSetting.ListAchievementOnline.Count > 0)
                {
                    GSetting.ListAchievement = new List<Achievement>();
                    for (int i = 0; i < GSetting.ListAchievementOnline.Count; i++)
                    {
                        GSetting.ListAchievement.Add(GSetting.ListAchievementOnline[i]);
                    }

                    AchievementData.Instance.SaveData();
                }
                Debug.Log("Load List Achievement Online Done!");
            }
            catch (System.Exception ex)
            {
                Debug.Log("Load List Achievement Online Failed: " + ex.Message);
            }
        }
        else
        {
            Debug.Log(dl.error);
        }
    }
	
	public static string LoadLanguageData()
	{
	    string path = Application.persistentDataPath + "Localization.csv";
		string data = string.Empty;
		if(File.Exists(path))
		{
			StreamReader streamReader = File.OpenText(path);
	       	data = streamReader.ReadToEnd();
			streamReader.Close();
		}
		if(data == null || data == string.Empty)
		{
			TextAsset textAtas = Resources.Load(languageFileName) as TextAsset;
			data = textAtas.text;
		}
		return data;
	}
	
	public static string GetStreamingPath()
	{
		string path = Application.streamingAssetsPath + "/";
#if UNITY_ANDROID
		path = "jar:file://" + Application.dataPath + "!/assets/";
#endif
		return path;
	}
	
	public static string GetPersistentPath()
	{
		return Application.persistentDataPath + "/";
	}
}
