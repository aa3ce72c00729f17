/*
 * Shows progress in the note-collecting event and grants its three tiers of rewards. Init reads
 * the tier table from remote config, in which each entry has a note count and an earn list. It
 * compares the stored note total with the tier counts to get currEarn and a bar fill fraction,
 * marks tiers already claimed (lastEarn, also stored), and then animates the bar. Claiming, or
 * OnAdsDone, pays every tier from lastEarn + 1 to currEarn through Reward, stores currEarn as the
 * claimed count and refreshes the Home lists. The isEarn flag allows only one payout per opened
 * popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NoteEventUI : PopupUI
{
	public static NoteEventUI instance;

	/// <summary>
	/// Claim button tint: plain white when something can be claimed, and the same colour at 50%
	/// alpha (set in Init) when nothing can.
	/// </summary>
	private Color activeColor = Color.white;
	private Color deactiveColor = Color.white;
	private Image sprFill;
    private GameObject objCongratulation;
    private GameObject objDescription;
    private Button btnClaim;
	private Button btnDoubleRewards;
	private Button btnCloseSub;
	private Text lbStatus;
	private Transform[] rewards;
	/// <summary>
	/// Note counts needed for tiers 1 to 3, read from the config's count fields; they are expected
	/// to rise, because the fill formulas divide by their differences.
	/// </summary>
	private int[] notes;
	private JSONObject data;
	/// <summary>
	/// currNote is the stored event note total, lastEarn the number of tiers already claimed,
	/// currEarn the number reached (0 to 3), and earnPercent the bar's fill target in [0, 1].
	/// </summary>
	private int currNote;
	private int lastEarn;
	private int currEarn;
	private int earnStep;
	private float earnPercent;
	private Text txtRemainTime;
	public Vector3 targetPos;
	private Text txtSongName;
	private Text txtSongName1;
	private Text txtSongAuthor;
	/// <summary>
	/// Set on the first payout, so a second click or ad callback in the same popup pays nothing
	/// more.
	/// </summary>
	private bool isEarn;

    #region General methods

    public void Init()
	{
		SettingWindow();

		if (!instance)
		{
			instance = this;
		}

		deactiveColor.a = 0.5f;
		isEarn = false;
		// Expects at least three entries, with entries 0 to 2 being the tiers in order.
		data = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent));
		
		sprFill = window.Find("Progress").Find("Fill").gameObject.GetComponent<Image>();
		btnClaim = window.Find("BtnClaim").gameObject.GetComponent<Button>();
		btnDoubleRewards = window.Find("BtnDoubleRewards").gameObject.GetComponent<Button>();
		btnClaim.onClick.AddListener(BtnClaim_Click);
		btnDoubleRewards.onClick.AddListener(BtnDoubleRewards_Click);

		btnDoubleRewards.gameObject.SetActive(false);

		lbStatus = window.Find("Status").gameObject.GetComponent<Text>();
		txtRemainTime = window.Find("RemainTime").Find("Time").gameObject.GetComponent<Text>();
		objCongratulation = window.Find("Congratulations").gameObject;
		objDescription = window.Find("Description").gameObject;
		btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
		btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

		txtSongName = window.Find("Progress").Find("SongName").gameObject.GetComponent<Text>();
		txtSongName1 = window.Find("Progress").Find("SongName1").gameObject.GetComponent<Text>();
		txtSongAuthor = window.Find("Progress").Find("SongAuthor").gameObject.GetComponent<Text>();
		txtSongName.text = string.Empty;
		txtSongName1.text = string.Empty;
		txtSongAuthor.text = string.Empty;

		rewards = new Transform[3];
        rewards[0] = window.Find("Progress").Find("Step").Find("1");
        rewards[1] = window.Find("Progress").Find("Step").Find("2");
        rewards[2] = window.Find("Progress").Find("Step").Find("3");

		// The claim button's Image is removed from aniFade's list; its tint is then set from the
		// claim state below.
		int id = aniFade.listImage.IndexOf(btnClaim.gameObject.GetComponent<Image>());
		aniFade.listImage.RemoveAt(id);

		notes = new int[3];

		for(int i = 0; i < 3; i++)
		{
			// Counts are stored as numbers and truncated to int.
			notes[i] = (int)data[i].GetField("count").f;
			rewards[i].Find("Notes").gameObject.GetComponent<Text>().text = notes[i].ToString();

			rewards[i].Find("Gift").Find("Border").gameObject.SetActive(false);
			rewards[i].Find("Gift/Highlight").gameObject.SetActive(false);
			rewards[i].Find("Gift/Finish").gameObject.SetActive(false);
		}

		currNote = AchievementData.GetInt(AchievementType.NOTE_EVENT);
		lastEarn = AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN);
        
		// With 15 notes and a top tier of 30, this reads as the localized YouHave 15/30 notes.
		lbStatus.text = LocalizationManager.instance.GetString("YouHave") + " " + currNote.ToString() + "/" + notes[2] + " " + LocalizationManager.instance.GetString("notes");

        // Each tier takes about a third of the bar (0.33). Below tier 1 the fill is proportional
        // to notes[0]; between tiers it interpolates within that third. With counts 10, 20, 30 and
        // 15 notes: 0.33 + 0.33 × 5 / 10 = 0.495, and currEarn is 1. The later branches read the
        // counts from data again, which gives the same values as notes[1] and notes[2]. Only
        // reaching notes[2] gives exactly 1.
        if (currNote < notes[0])
		{
            earnPercent = 0.33f * (float)currNote / notes[0];
			currEarn = 0;
		}
		else if(currNote >= notes[0] && currNote < notes[1])
		{
            earnPercent = 0.33f + 0.33f * (float)(currNote - notes[0]) / (notes[1] - notes[0]);
			currEarn = 1;
		}
		else if(currNote >= (int)data[1].GetField("count").f && currNote < (int)data[2].GetField("count").f)
		{
			earnPercent = 0.66f + 0.33f * (float)(currNote - notes[1]) / (notes[2] - notes[1]);
			currEarn = 2;
		}
		else if(currNote >= (int)data[2].GetField("count").f)
		{
			earnPercent = 1f;
			currEarn = 3;
		}

		// A tier's gift shows as finished only when the bar passes its threshold and the tier is
		// already claimed. The first two checks are separate ifs, so both can apply.
		if(earnPercent >= 0.33f) {
			if(lastEarn >= 1) {
				rewards[0].Find("Gift/Finish").gameObject.SetActive(true);
				rewards[0].Find("Gift").Find("Box").gameObject.SetActive(false);
			}
		} if(earnPercent >= 0.66f) {
			if(lastEarn >= 2) {
				rewards[1].Find("Gift/Finish").gameObject.SetActive(true);
				rewards[1].Find("Gift").Find("Box").gameObject.SetActive(false);
			}
		}
		
		if(earnPercent == 1) {
			if(lastEarn >= 3) {
				rewards[2].Find("Gift/Finish").gameObject.SetActive(true);
				rewards[2].Find("Gift").Find("Box").gameObject.SetActive(false);
			}
		}
				
		// When the claimed tiers cover the reached ones there is nothing to claim: the button is
		// dimmed and the "nothing earned" description is used.
		if (lastEarn >= currEarn)
		{
			btnClaim.gameObject.GetComponent<Image>().color = deactiveColor;
			btnDoubleRewards.gameObject.SetActive(false);
            objCongratulation.SetActive(false);
			objDescription.GetComponent<LocalizedText>().ChangeKey("NoteEventNothingEarn");
		}
		else
		{
			btnClaim.gameObject.GetComponent<Image>().color = activeColor;
			objCongratulation.SetActive(true);
			objDescription.GetComponent<LocalizedText>().ChangeKey("NoteEventEarn");
		}

		// Event end time minus the current time converted by DTimeToUTime, treated as seconds by
		// the 86400 division. For example, 200000 gives 2 days and the plural key, while 1 or 0
		// days use the singular key.
		int remainTime = (int)(GSetting.NoteEventEndTime - PlayerData.DTimeToUTime(System.DateTime.Now));
		int day = remainTime / 86400;
		if (day >= 2)
		{
			txtRemainTime.text = day.ToString() + " " + LocalizationManager.instance.GetString("DaysLeft");
		}
		else
		{
			txtRemainTime.text = day.ToString() + " " + LocalizationManager.instance.GetString("DayLeft");
		}

		// Finds the song granted by the top tier, taken as the first SONG entry in tier 3's earn
		// list.
		string path = string.Empty;
		JSONObject earns = data[2].GetField("earn");
		for(int i = 0; i < earns.Count; i++)
		{
			if(earns[i].GetField("earnType").str == "SONG")
			{
				path = earns[i].GetField("earn").str;
				break;
			}
		}

		JSONObject eventSong = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
		for (int i = 0; i < eventSong.Count; i++)
		{
			if (eventSong[i].GetField("path").str == path)
			{
				string songName = eventSong[i].GetField("name").str;
				string songAuthor = eventSong[i].GetField("author").str;

				// Songs with no author use the single SongName1 label; the others fill the
				// separate name and author labels.
				if (songAuthor == string.Empty)
				{
					txtSongName1.text = songName;
				}
				else
				{
					txtSongName.text = songName;
					txtSongAuthor.text = songAuthor;
				}
			}
		}

		ShowPopup();

		StartCoroutine(RunAnimation());
	}

	/// <summary>
	/// Waits moveTime, then fills the bar from 0 to earnPercent over 0.5 seconds.
	/// </summary>
	IEnumerator RunAnimation()
	{
		yield return new WaitForSeconds(moveTime);
		StartCoroutine(fillAnimation(0f, earnPercent, 0.5f));
	}

    /// <summary>
    /// Interpolates the fill the same way NoteEventTry fades its backdrop; Mathf.Lerp clamps t, so
    /// the last frame lands on end. The else-if chain turns on at most one tier pin per frame: the
    /// first, in order, whose threshold is passed and whose pin is still off. The third pin needs a
    /// fill of exactly 1. The assignment after the loop covers a non-positive timer.
    /// </summary>
    private IEnumerator fillAnimation(float start, float end, float timer)
    {
		if (timer > 0)
		{
			float t = 0;
			while (t < 1)
			{
				t += Time.deltaTime / timer;
                sprFill.fillAmount = Mathf.Lerp(start, end, t);

				if(sprFill.fillAmount >= 0.33f && !rewards[0].Find("Pin").gameObject.activeSelf) {
					rewards[0].Find("Pin").gameObject.SetActive(true);
				} else if(sprFill.fillAmount >= 0.66f && !rewards[1].Find("Pin").gameObject.activeSelf) {
					rewards[1].Find("Pin").gameObject.SetActive(true);
				} else if(sprFill.fillAmount == 1 && !rewards[2].Find("Pin").gameObject.activeSelf) {
					rewards[2].Find("Pin").gameObject.SetActive(true);
				} 

				yield return null;
			}
		}

		sprFill.fillAmount = end;
    }

	#endregion

	#region Other methods

    #endregion

    #region Event methods

    private void BtnClaim_Click()
	{
        SoundManager.instance.Play(SoundKey.CLICK);

		// No payout when every reached tier is already claimed; isEarn then blocks repeats within
		// this popup.
		if (lastEarn == currEarn)
		{
			return;
		}

		if(isEarn == true) {
			return;
		}

		isEarn = true;
		// Pays the unclaimed reached tiers in order. i is the tier number (1 to 3) and index its
		// position in data and rewards. For example, lastEarn 0 and currEarn 2 pay tiers 1 and 2.
		for(int i = lastEarn + 1; i <= currEarn; i++)
		{
			int index = i - 1;			
			JSONObject earn = data[index].GetField("earn");
			for(int j = 0; j < earn.Count; j++)
			{
				// earnType must name a Currency member exactly, or Enum.Parse throws.
				Currency currency = (Currency)System.Enum.Parse(typeof(Currency), earn[j].GetField("earnType").str);
				string value = string.Empty;
				// A SONG reward carries a song path string; the others carry a number, which is
				// truncated and turned back into a string for Reward to parse.
				if(currency == Currency.SONG) {
					value = earn[j].GetField("earn").str;
				} else {
					value = ((int)earn[j].GetField("earn").f).ToString();
				}
				// The reward effect starts from the tier gift's screen position.
				Reward(currency, value, FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(rewards[index].position)));
			}
			rewards[index].Find("Gift").Find("Border").gameObject.SetActive(false);
			rewards[index].Find("Gift/Highlight").gameObject.SetActive(false);
			rewards[index].Find("Gift/Finish").gameObject.SetActive(true);
			rewards[index].Find("Gift").Find("Box").gameObject.SetActive(false);

			AnalyticHelper.ClaimMusicEvent(i);
		}
		// Stored so that the next Init marks these tiers finished and does not offer them again.
		AchievementData.SetInt(AchievementType.NOTE_EVENT_EARN, currEarn);
		lastEarn = currEarn;
		
		btnClaim.gameObject.GetComponent<Image>().color = deactiveColor;

        Debug.Log("currEarn " + currEarn);

		// Claiming all three tiers turns the event note flag off.
		if (currEarn == 3)
		{
			GSetting.isEventNote = false;
		}


		// When the Home scene is loaded, its song and challenge lists are reloaded, so a newly
		// granted song appears there.
		if(HomeController.Instance) {
			SongItemData.Instance.LoadData();
			HomeController.Instance.LoadSong(true);
			HomeController.Instance.LoadChallenge();
        }
	}

    private void BtnCloseSub_Click() {
		Close();
        if(GameController.Instance) {
			GSetting.IsTryPlay = false;
			UISupport.Instance.LoadLevel("1.Home");
        }
    }

	#region Get extra when see video ads

	/// <summary>
	/// Runs the same payout as BtnClaim_Click, with the same guards, but without the click sound
	/// and the analytics call.
	/// </summary>
	public void OnAdsDone()
	{
		if (lastEarn == currEarn)
		{
			return;
		}

		if (isEarn == true)
		{
			return;
		}

		isEarn = true;
		for (int i = lastEarn + 1; i <= currEarn; i++)
		{
			int index = i - 1;
			JSONObject earn = data[index].GetField("earn");
			for (int j = 0; j < earn.Count; j++)
			{
				Currency currency = (Currency)System.Enum.Parse(typeof(Currency), earn[j].GetField("earnType").str);
				string value = string.Empty;
				if (currency == Currency.SONG)
				{
					value = earn[j].GetField("earn").str;
				}
				else
				{
					value = ((int)earn[j].GetField("earn").f).ToString();
				}
				Reward(currency, value, FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(rewards[index].position)));
			}
			rewards[index].Find("Gift").Find("Border").gameObject.SetActive(false);
			rewards[index].Find("Gift/Highlight").gameObject.SetActive(false);
			rewards[index].Find("Gift/Finish").gameObject.SetActive(true);
			rewards[index].Find("Gift").Find("Box").gameObject.SetActive(false);
		}
		AchievementData.SetInt(AchievementType.NOTE_EVENT_EARN, currEarn);
		lastEarn = currEarn;

		btnClaim.gameObject.GetComponent<Image>().color = deactiveColor;

		if (currEarn == 3)
		{
			GSetting.isEventNote = false;
		}


		if (HomeController.Instance)
		{
            SongItemData.Instance.LoadData();
            HomeController.Instance.LoadSong(true);
            HomeController.Instance.LoadChallenge();
		}
	}

	private void BtnDoubleRewards_Click()
	{
        SoundManager.instance.Play(SoundKey.CLICK);

		// Only requests the rewarded video tagged X2_NOTE_EVENT; nothing is paid in this method.
		AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2_NOTE_EVENT, null, true, null);
	}
    #endregion

    /// <summary>
    /// Credits one reward and plays its fly-in effect from sourcePos to the icon of the matching
    /// currency bar. For a currency, value is added to the stored total under that PlayerData key;
    /// int.Parse throws on a non-integer string.
    /// </summary>
    private void Reward(Currency currency, string value, Vector3 sourcePos)
	{
		switch (currency)
		{
			case Currency.DIAMOND:
				targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));
				FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.diamondBar, currency);
				PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + int.Parse(value));
				break;

			case Currency.GOLD:
				targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));
				FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.goldBar, currency);
				PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + int.Parse(value));
				break;

			case Currency.LIVE:
				targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.liveBar.Find("Icon").position));
				FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.liveBar, currency);
				PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + int.Parse(value));
				break;

			case Currency.SONG:

				// A SONG reward is used only when its path is among the remote event songs and an
				// event song is being unlocked. The song actually unlocked is
				// GSetting.EventSongUnlocking, which is skipped if its path is already among the
				// player's unlocked event songs; value itself is kept in NoteEventUnlockSong.
				bool isInSong = false;

				JSONObject eventSong = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
				for (int i = 0; i < eventSong.Count; i++)
				{
					if (eventSong[i].GetField("path").str == value)
					{
						isInSong = true;
						break;
					}
				}

				if (isInSong && GSetting.EventSongUnlocking != null)
				{
					GSetting.NoteEventUnlockSong = value;

					bool canUnlock = true;
					foreach (Song song in PlayerData.Instance.UnlockedEventSong)
					{
						if (song.Path == GSetting.EventSongUnlocking.Path)
						{
							canUnlock = false;
							break;
						}
					}

					if (canUnlock)
					{
						PlayerData.Instance.UnlockEventSong(GSetting.EventSongUnlocking.Name, GSetting.EventSongUnlocking.Path);
						UISupport.Instance.ShowPopup("UnlockEventSong", 0f);
					}
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Reloads the Home song data when Home is loaded, then waits one second.
	/// </summary>
	private IEnumerator AutoClose()
	{
		if(HomeController.Instance) {
			SongItemData.Instance.LoadData();
        	HomeController.Instance.LoadSong(true);
        }
        yield return new WaitForSeconds(1);
        if(HomeController.Instance) {
			
		}
	}

	#endregion
}
