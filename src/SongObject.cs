/*
 * Sets up one scrollable home-screen card as a song entry, a Facebook login prompt or a note-event
 * progress banner, depending on objectType. Init must run after songInfor and objectType are set.
 * It looks up the child widgets by name, resets them, and then enables the subset that fits the
 * song's lock state and price type, using shared player, remote-config and achievement data. The
 * button handlers then hand off to shared singletons for playing, buying, showing ads, showing
 * popups or logging in. LoadNoteEvent builds the three-tier event progress bar for the banner
 * variant.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SongObject : MonoBehaviour {

	/// <summary>
	/// Song shown by a type-0 card; Init reads it without a null check, so it must be assigned
	/// before Init for that type.
	/// </summary>
	public Song songInfor;
	/// <summary>
	/// Selects the card variant: 0 is a song, 1 is the Facebook login card, 2 is the note-event
	/// banner; Init handles no other value.
	/// </summary>
	public int objectType =0;

	int songId;	
	Image songImg;
	Text songIdCount;
	Image border;

	Text songName;
	Text songLevel;
	Transform starsTransform;
	Image[] stars;
	Button btnPlay;
	Button btnTry;
	Button btnUnlock;
	Button btnUnlockAds;
	Button btnRanking;
	Button btnFacebookLogin;
	GameObject objComingSoon;

	Text lbEarnLogin;

	GameObject objChallenge;


	/// <summary>
	/// Full-opacity tint for event gifts that are reached but not yet claimed; deactiveColor halves
	/// the alpha for gifts already claimed.
	/// </summary>
	Color activeColor = new Color(1f, 1f, 1f, 1f);
	Color deactiveColor = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Set after the first Init so click listeners are attached only once; without it, re-running
	/// Init on a reused card would stack handlers and one tap would fire several times.
	/// </summary>
	bool isLoaded = false;

	/// <summary>
	/// Guard against BtnPlay_Click re-entering while PlaySong is still running; it is cleared again
	/// when that call returns.
	/// </summary>
	bool isPlayClick = false;

	GameObject objEventSong;

	GameObject objNoteEvent;
	GameObject objNoteEventId;
	Button btnNoteEvent;
	Button btnUnlockNote;

	Image sprFill;
	Transform[] rewards;
	int[] notes;

	/// <summary>
	/// Parsed NoteEvent remote config, filled by LoadNoteEvent; entries 0 to 2 are the reward
	/// tiers.
	/// </summary>
	JSONObject data;
	/// <summary>
	/// currNote is the player's event note total, lastEarn is the number of tiers already claimed,
	/// and currEarn is the tier band currNote falls in (0 to 3).
	/// </summary>
	int currNote;
	int lastEarn;
	int currEarn;
	int earnStep;
	/// <summary>
	/// Progress bar fill from 0 to 1, with the tier thresholds mapped to 0.33, 0.66 and 1.
	/// </summary>
	float earnPercent;

	Text txtSongName;
	Text txtSongAuthor;
	Text txtSongName1;
	Text txtRemainTime;

	/// <summary>
	/// Rebuilds the whole card from current data each time it is called, so it can refresh a reused
	/// card; every optional widget is switched off first and then turned on per case.
	/// </summary>
	public void Init()
	{
		if (objectType == 0) {
			songId = songInfor.Level;
		}

		songImg = gameObject.GetComponent<Image>();
		songImg.color = Color.white;
		if (objectType == 0) {
			songImg.sprite = HomeController.Instance.uiAtlas.GetSprite("song_" + songInfor.Theme.ToString());
		} else if (objectType == 1) {
			songImg.sprite = HomeController.Instance.uiAtlas.GetSprite("facebook_loggedin");
		} else if (objectType == 2) {
			songImg.sprite = HomeController.Instance.uiAtlas.GetSprite("song_note_event");

			// The banner-shown analytics event goes out only once while the HomeController flag
			// stays set, however many banner cards are built.
			if (HomeController.Instance && !HomeController.Instance.isSendShowBanner) {
				HomeController.Instance.isSendShowBanner = true;
				AnalyticHelper.MusicEventShowBanner();
			}
		}

		border = transform.Find("Border").gameObject.GetComponent<Image>();

		songName = transform.Find("SongName").gameObject.GetComponent<Text>();
		songLevel = transform.Find("Level").gameObject.GetComponent<Text>();
		starsTransform = transform.Find("Stars");
		stars = new Image[3];
		stars[0] = starsTransform.GetChild(0).gameObject.GetComponent<Image>();
		stars[1] = starsTransform.GetChild(1).gameObject.GetComponent<Image>();
		stars[2] = starsTransform.GetChild(2).gameObject.GetComponent<Image>();

		btnPlay = transform.Find("BtnPlay").gameObject.GetComponent<Button>();
		btnTry = transform.Find("BtnTry").gameObject.GetComponent<Button>();
		btnUnlock = transform.Find("BtnUnlock").gameObject.GetComponent<Button>();
		btnUnlockAds = transform.Find("BtnUnlockAds").gameObject.GetComponent<Button>();
		btnRanking = transform.Find("BtnRanking").gameObject.GetComponent<Button>();
		btnFacebookLogin = transform.Find("BtnFacebookLogin").gameObject.GetComponent<Button>();
		lbEarnLogin = btnFacebookLogin.transform.Find("Achievement").Find("Lb").gameObject.GetComponent<Text>();


		songIdCount = transform.Find("Id").gameObject.GetComponent<Text>();


		btnPlay.gameObject.SetActive(true);

		objComingSoon = transform.Find("ComingSoon").gameObject;
		objComingSoon.SetActive(false);

		objChallenge = transform.Find("Challenge").gameObject;
		objChallenge.SetActive(false);

		objEventSong = transform.Find("NoteEvent").gameObject;
		objEventSong.SetActive(false);

		objNoteEvent = transform.Find("ObjNoteEvent").gameObject;
		objNoteEvent.SetActive(false);
		btnNoteEvent = transform.Find("ObjNoteEvent").gameObject.GetComponent<Button>();
		btnNoteEvent.gameObject.SetActive(false);

		btnUnlockNote = transform.Find("BtnUnlockNote").gameObject.GetComponent<Button>();
		btnUnlockNote.gameObject.SetActive(false);

		objNoteEventId = transform.Find("ObjNoteEventId").gameObject;
		objNoteEventId.SetActive(false);

		// Only the listener hookup is guarded; the widget lookups above run on every call.
		if(!isLoaded)
		{
			btnPlay.onClick.AddListener(BtnPlay_Click);
			btnTry.onClick.AddListener(BtnTry_Click);
			btnUnlock.onClick.AddListener(BtnUnlock_Click);
			btnUnlockAds.onClick.AddListener(BtnUnlockAds_Click);
			btnRanking.onClick.AddListener(BtnRanking_Click);
			btnFacebookLogin.onClick.AddListener(BtnFacebookLogin_Click);
			btnNoteEvent.onClick.AddListener(BtnNoteEvent_Click);
			btnUnlockNote.onClick.AddListener(BtnBuyEventSong_Click);
			transform.Find("BtnDeleteSong").gameObject.GetComponent<Button>().onClick.AddListener(BtnDeleteSong_Click);
			isLoaded = true;
		}
		// Reset here because the lock branches below only turn Try on when its conditions hold.
		btnTry.gameObject.SetActive (false);

		if(objectType == 0)
		{

			// Free songs are added to the unlocked list on first display, so they fall into the
			// unlocked branch below.
			if (songInfor.PriceType == Currency.FREE) {
				if (!PlayerData.Instance.UnlockedLevel.Contains(songInfor.Path)) {
					Debug.Log ("Unlock Path: " + songInfor.Path);
					PlayerData.Instance.UnlockLevel (songInfor.Path);
				}
			}

			songName.gameObject.SetActive (true);
			btnFacebookLogin.gameObject.SetActive(false);

			// Display number is the 1-based list position, reduced by the unlocked event songs and
			// by one more while the event banner is still shown. Example: index 4 gives 5; with 2
			// unlocked event songs it becomes 3; with the event active and fewer than 3 tiers
			// claimed it becomes 2. Zero or negative numbers show as blank.
			int songNumber = GSetting.ListSong.IndexOf(songInfor) + 1;
			if (PlayerData.Instance.UnlockedEventSong.Count > 0) {
				songNumber -= PlayerData.Instance.UnlockedEventSong.Count;
			}
			if (GSetting.isEventNote && AchievementData.GetInt (AchievementType.NOTE_EVENT_EARN) < 3) {
				songNumber--;
			}

			if (songNumber > 0) {
				songIdCount.text = songNumber.ToString();
			} else {
				songIdCount.text = string.Empty;
			}

			border.gameObject.SetActive (true);
			
			// The event marker is shown for NOTE-priced songs and for songs the player has
			// unlocked through the event.
			bool isEventSong = false;
			foreach (Song song in PlayerData.Instance.UnlockedEventSong) {
				if (song.Path == songInfor.Path) {
					isEventSong = true;
					break;
				}
			}

			if (songInfor.PriceType == Currency.NOTE) {
				objEventSong.SetActive (true);
			}

			if (isEventSong) {
				objEventSong.SetActive (true);
			}

			// Runs after objChallenge was hidden above, so the badge appears only if
			// CheckChallenge turns it on.
			CheckChallenge ();

			// The content-tool setting makes every song display as unlocked.
			if (PlayerData.Instance.UnlockedLevel.Contains (songInfor.Path) || GSetting.IsUseContentTool) {
				//unlocked
				Color activeColor = Color.white;
				songName.color = activeColor;

				border.sprite = HomeController.Instance.uiAtlas.GetSprite ("song_unlock");
				songLevel.gameObject.SetActive (false);
				starsTransform.gameObject.SetActive (true);

				// All three stars start gray and are then brightened one by one up to the saved
				// star count, taken from the first score entry whose path matches.
				stars [0].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");
				stars [1].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");
				stars [2].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");

				btnPlay.gameObject.SetActive (true);
				btnTry.gameObject.SetActive (false);
				btnUnlock.gameObject.SetActive (false);
				btnUnlockAds.gameObject.SetActive (false);
				// The leaderboard button is shown only for a Facebook-logged-in player.
				if (Facebook.Unity.FB.IsLoggedIn) {
					btnRanking.gameObject.SetActive (true);
				} else {
					btnRanking.gameObject.SetActive (false);
				}
				starsTransform.gameObject.SetActive (true);

				SongScore score = null;
				foreach (SongScore songScore in PlayerData.Instance.ListSongScore) {
					if (songScore.Path == songInfor.Path) {
						score = songScore;
						break;
					}
				}
				if (score != null) {
					for (int i = 0; i < score.Star; i++) {
						stars [i].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_bright");
					}
				}

			} else {
				//lock
				Color activeColor = Color.white;
				// Locked songs dim the name to 50% alpha and the difficulty label to 30%.
				activeColor.a = 0.5f;
				songName.color = activeColor;
				activeColor.a = 0.3f;
				songLevel.color = activeColor;

				border.sprite = HomeController.Instance.uiAtlas.GetSprite ("song_lock");
				songLevel.gameObject.SetActive (true);
				songLevel.gameObject.GetComponent<LocalizedText> ().ChangeKey (songInfor.Difficulty);
				starsTransform.gameObject.SetActive (false);

				// Coming-soon songs hide every action button and show only the coming-soon badge.
				if (songInfor.PriceType == Currency.COMING_SOON) {
					btnPlay.gameObject.SetActive (false);
					btnTry.gameObject.SetActive (false);
					btnUnlock.gameObject.SetActive (false);
					btnUnlockAds.gameObject.SetActive (false);
					btnRanking.gameObject.SetActive (false);
					objComingSoon.SetActive (true);
				} else if (songInfor.PriceType == Currency.NOTE) { // event song

					// The card art comes from the SongEvent remote config entry with a matching
					// path; the loop does not break, so the last match wins. A background named
					// with "theme_" maps to the regular song sprite (for example "theme_3" becomes
					// "song_3"), and any other name gets the "song_event_" prefix.
					string backgroundEventName = "song_0";
					JSONObject data = new JSONObject (RemoteCfg.GetString (RemoteKey.SongEvent));
					for (int i = 0; i < data.Count; i++) {
						if (data [i].GetField ("path").str == songInfor.Path) {
							backgroundEventName = data [i].GetField ("background").str;
						}
					}

					if (backgroundEventName.Contains ("theme_")) {
						backgroundEventName = backgroundEventName.Replace ("theme_", "song_");
						songImg.sprite = HomeController.Instance.uiAtlas.GetSprite (backgroundEventName);
					} else {
						songImg.sprite = HomeController.Instance.uiAtlas.GetSprite ("song_event_" + backgroundEventName);
					}

					objNoteEventId.SetActive(true);

					bool isUnlockedEventSong = false;
					foreach (Song song in PlayerData.Instance.UnlockedEventSong) {
						if (song.Path == songInfor.Path) {
							isUnlockedEventSong = true;
							break;
						}
					}

					// Once bought through the event, the card looks like an unlocked song with its
					// own border sprite, and the event marker is hidden again.
					if (isUnlockedEventSong) {
						btnPlay.gameObject.SetActive (true);
						btnTry.gameObject.SetActive (false);
						btnUnlock.gameObject.SetActive (false);
						btnUnlockAds.gameObject.SetActive (false);
						btnRanking.gameObject.SetActive (false);
						objNoteEvent.SetActive (false);
						btnUnlockNote.gameObject.SetActive (false);
						objEventSong.SetActive (false);

						//unlocked
						Color activeColor1 = Color.white;
						songName.color = activeColor1;
						border.sprite = HomeController.Instance.uiAtlas.GetSprite ("song_unlock_event");
						songLevel.gameObject.SetActive (false);
						starsTransform.gameObject.SetActive (true);
						stars [0].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");
						stars [1].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");
						stars [2].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_gray");

						SongScore score = null;
						foreach (SongScore songScore in PlayerData.Instance.ListSongScore) {
							if (songScore.Path == songInfor.Path) {
								score = songScore;
								break;
							}
						}
						if (score != null) {
							for (int i = 0; i < score.Star; i++) {
								stars [i].sprite = UISupport.Instance.uiAtlas.GetSprite ("star_home_bright");
							}
						}

					} else {
						// Try play for locked event songs depends on a remote flag, but the check
						// after it always hides Try for theme-based backgrounds, so the order of
						// these two checks matters.
						if (RemoteCfg.GetBool (RemoteKey.ActiveTryPlayEventSong)) {
							btnTry.gameObject.SetActive (true);
						} else {
							btnTry.gameObject.SetActive (false);
						}

						if (backgroundEventName.Contains ("theme_")) {
							btnTry.gameObject.SetActive (false);
						}

						btnPlay.gameObject.SetActive (false);

						btnUnlock.gameObject.SetActive (false);
						btnUnlockAds.gameObject.SetActive (false);
						btnRanking.gameObject.SetActive (false);
						objNoteEvent.SetActive (false);
						objEventSong.SetActive (true);

						// Locked event songs show the note price on the unlock-note button, which
						// opens the event popup rather than buying directly.
						btnUnlockNote.gameObject.SetActive (true);
						btnUnlockNote.transform.Find ("value").gameObject.GetComponent<Text> ().text = songInfor.Price.ToString ();
					}
				} else if (songInfor.PriceType != Currency.ADS) {
					btnPlay.gameObject.SetActive (false);

					if (RemoteCfg.GetBool (RemoteKey.ActiveTryPlay)) {
						if (songInfor.TryPlay) {
							btnTry.gameObject.SetActive (true);
						}
					} else {
						btnTry.gameObject.SetActive (false);
					}

					btnUnlock.gameObject.SetActive (true);
					btnUnlockAds.gameObject.SetActive (false);
					btnRanking.gameObject.SetActive (false);
					btnUnlock.transform.Find ("value").gameObject.GetComponent<Text> ().text = songInfor.Price.ToString ();
					// Only DIAMOND, GOLD and LIVE set an icon; any other price type keeps whatever
					// icon the prefab already has.
					if (songInfor.PriceType == Currency.DIAMOND) {
						btnUnlock.transform.Find ("icon").gameObject.GetComponent<Image> ().sprite = UISupport.Instance.uiAtlas.GetSprite ("icon_diamond");
					} else if (songInfor.PriceType == Currency.GOLD) {
						btnUnlock.transform.Find ("icon").gameObject.GetComponent<Image> ().sprite = UISupport.Instance.uiAtlas.GetSprite ("icon_gold");
					} else if (songInfor.PriceType == Currency.LIVE) {
						btnUnlock.transform.Find ("icon").gameObject.GetComponent<Image> ().sprite = UISupport.Instance.uiAtlas.GetSprite ("icon_live");
					}

				} else {
					btnPlay.gameObject.SetActive (false);
					btnTry.gameObject.SetActive (false);
					btnUnlock.gameObject.SetActive (false);
					btnUnlockAds.gameObject.SetActive (true);
					btnRanking.gameObject.SetActive (false);
				}
			}
			songName.text = songInfor.Name;
		} else if(objectType == 1)
		{
			// When already logged in, the login card is dimmed to half alpha.
			Color activeColor = Color.white;
			if(Facebook.Unity.FB.IsLoggedIn)
			{
				activeColor.a = 0.5f;
				songImg.color = activeColor;
			}

			songName.gameObject.SetActive (false);
			border.gameObject.SetActive (false);

			songLevel.gameObject.SetActive (false);
			starsTransform.gameObject.SetActive (false);

			btnPlay.gameObject.SetActive (false);
			btnTry.gameObject.SetActive (false);
			btnUnlock.gameObject.SetActive (false);
			btnUnlockAds.gameObject.SetActive (false);
			btnRanking.gameObject.SetActive (false);
			btnFacebookLogin.gameObject.SetActive(true);
			songIdCount.text = string.Empty;

			// The reward label falls back to "+5" when no achievement list is loaded; otherwise it
			// shows the first achievement's Earn.
			if(GSetting.ListAchievement == null || GSetting.ListAchievement.Count == 0)
			{
				lbEarnLogin.text = "+5";
			} else {
				lbEarnLogin.text = "+" + GSetting.ListAchievement[0].Earn.ToString();
			}	
		} else if (objectType == 2) {// event song
			songName.gameObject.SetActive (false);
			border.gameObject.SetActive (false);

			songLevel.gameObject.SetActive (false);
			starsTransform.gameObject.SetActive (false);

			btnPlay.gameObject.SetActive (false);
			btnTry.gameObject.SetActive (false);
			btnUnlock.gameObject.SetActive (false);
			btnUnlockAds.gameObject.SetActive (false);
			btnRanking.gameObject.SetActive (false);
			btnFacebookLogin.gameObject.SetActive(false);
			songIdCount.text = string.Empty;

			objNoteEvent.SetActive(true);

			// The banner's progress widgets are filled only for this variant; LoadNoteEvent
			// expects the note-event config to hold at least three tiers.
			LoadNoteEvent ();
		}
	}

	/// <summary>
	/// Shows the challenge badge on the card whose path matches the player's current challenge, but
	/// only when challenges are active and both challenge records exist. The badge is hidden again
	/// when the challenge has Cap and Earn both equal to 3.
	/// </summary>
	public void CheckChallenge() {

		if (objectType == 0 && AchievementData.GetInt (AchievementType.ACTIVE_CHALLENGE) == 1 && PlayerData.Instance.CurrChallenge != null && GSetting.CurrentChallenge != null) {
			if (songInfor.Path == PlayerData.Instance.CurrChallenge) {
				objChallenge.SetActive (true);
				objChallenge.GetComponent<Image> ().sprite = HomeController.Instance.uiAtlas.GetSprite ("song_challenge");
				objChallenge.transform.Find ("Challenge").gameObject.GetComponent<Image> ().sprite = HomeController.Instance.uiAtlas.GetSprite ("song_challenge_title");
			}

			if (GSetting.CurrentChallenge.Cap == 3 && GSetting.CurrentChallenge.Earn == 3) {
				objChallenge.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Reads the three tier thresholds from remote config and shows them. It maps the stored note
	/// count onto the bar, tints and pins each tier, shows the reward song's title, and writes the
	/// days remaining.
	/// </summary>
	private void LoadNoteEvent() {

		data = new JSONObject (RemoteCfg.GetString (RemoteKey.NoteEvent));

		sprFill = transform.Find ("ObjNoteEvent").Find ("Fill").gameObject.GetComponent<Image> ();
		rewards = new Transform[3];
		rewards [0] = transform.Find ("ObjNoteEvent").Find ("Step").Find ("1");
		rewards [1] = transform.Find ("ObjNoteEvent").Find ("Step").Find ("2");
		rewards [2] = transform.Find ("ObjNoteEvent").Find ("Step").Find ("3");



		notes = new int[3];

		for (int i = 0; i < 3; i++) {
			// Each tier's "count" is read as a float and truncated to an int threshold.
			notes [i] = (int)data [i].GetField ("count").f;
			rewards [i].Find ("Notes").gameObject.GetComponent<Text> ().text = notes[i].ToString();

			rewards [i].Find ("Gift").Find ("Border").gameObject.SetActive (false);
			rewards [i].Find ("Gift").Find ("Highlight").gameObject.SetActive (false);
			rewards [i].Find ("Gift").Find ("Finish").gameObject.SetActive (false);
		}


		currNote = AchievementData.GetInt (AchievementType.NOTE_EVENT);
		lastEarn = AchievementData.GetInt (AchievementType.NOTE_EVENT_EARN);

		// Each band fills a third of the bar linearly between its thresholds. Example: thresholds
		// 10, 30 and 60 with currNote 20 fall in the second band, so 0.33 + 0.33 * 10 / 20 = 0.495
		// and currEarn is 1.
		if (currNote < notes [0]) {
			earnPercent = 0.33f * currNote / notes [0];
			currEarn = 0;
		} else if (currNote >= notes [0] && currNote < notes [1]) {
			earnPercent = 0.33f + 0.33f * (currNote - notes [0]) / (notes [1] - notes [0]);
			currEarn = 1;
		} else if (currNote >= (int)data[1].GetField ("count").f && currNote < (int)data[2].GetField ("count").f) {
			earnPercent = 0.66f + 0.33f * (currNote - notes [1]) / (notes [2] - notes [1]);
			currEarn = 2;
		} else if (currNote >= (int)data[2].GetField ("count").f) {
			earnPercent = 1.0f;
			currEarn = 3;
		}

		// A reached tier's gift is shown at full alpha while unclaimed (lastEarn below the tier
		// number) and at half alpha once claimed; unreached gifts keep their prefab color.
		if (earnPercent >= 0.33f) {
			if (lastEarn < 1) {
				rewards [0].Find ("Gift").gameObject.GetComponent<Image> ().color = activeColor;
			} else {
				rewards [0].Find ("Gift").gameObject.GetComponent<Image> ().color = deactiveColor;
			}
		} 

		if (earnPercent >= 0.66f) {
			if (lastEarn < 2) {
				rewards [1].Find ("Gift").gameObject.GetComponent<Image> ().color = activeColor;
			} else {
				rewards [1].Find ("Gift").gameObject.GetComponent<Image> ().color = deactiveColor;
			}
		} 

		if (earnPercent == 1f) {
			if (lastEarn < 3) {
				rewards [2].Find ("Gift").gameObject.GetComponent<Image> ().color = activeColor;
			} else {
				rewards [2].Find ("Gift").gameObject.GetComponent<Image> ().color = deactiveColor;
			}
		}

		sprFill.fillAmount = earnPercent;

		// Pins mark the reached tiers; below 0.33 no branch runs, so the pins keep their prefab
		// state.
		if (sprFill.fillAmount == 1) {
			rewards [0].Find ("Pin").gameObject.SetActive (true);
			rewards [1].Find ("Pin").gameObject.SetActive (true);
			rewards [2].Find ("Pin").gameObject.SetActive (true);
		} else if (sprFill.fillAmount >= 0.66f) {
			rewards [0].Find ("Pin").gameObject.SetActive (true);
			rewards [1].Find ("Pin").gameObject.SetActive (true);
			rewards [2].Find ("Pin").gameObject.SetActive (false);
		} else if (sprFill.fillAmount >= 0.33f) {
			rewards [0].Find ("Pin").gameObject.SetActive (true);
			rewards [1].Find ("Pin").gameObject.SetActive (false);
			rewards [2].Find ("Pin").gameObject.SetActive (false);
		}

		txtSongName = transform.Find ("ObjNoteEvent").Find ("SongName").gameObject.GetComponent<Text>();
		txtSongName1 = transform.Find ("ObjNoteEvent").Find ("SongName1").gameObject.GetComponent<Text>();
		txtSongAuthor = transform.Find ("ObjNoteEvent").Find ("SongAuthor").gameObject.GetComponent<Text>();
		txtSongName.text = string.Empty;
		txtSongName1.text = string.Empty;
		txtSongAuthor.text = string.Empty;

		// Only the third tier's "earn" list is searched; for each SONG reward, its path is looked
		// up in the SongEvent config to get the displayed title.
		for (int i = 0; i < data [2].GetField ("earn").Count; i++) {
			if (data [2].GetField ("earn") [i].GetField ("earnType").str == "SONG") {
				string path = data [2].GetField ("earn") [i].GetField ("earn").str;

				JSONObject songData = new JSONObject (RemoteCfg.GetString (RemoteKey.SongEvent));
				for (int j = 0; j < songData.Count; j++) {
					if (songData [j].GetField ("path").str == path) {

						// Entries without an author put the name in the single-line SongName1
						// field; otherwise the name and author go into the two-line pair.
						if (songData [j].GetField ("author").str == string.Empty) {
							txtSongName1.text = songData [j].GetField ("name").str;
						} else {
							txtSongName.text = songData [j].GetField ("name").str;
							txtSongAuthor.text = songData [j].GetField ("author").str;
						}

					}
				}
			}
		}

		txtRemainTime = transform.Find ("ObjNoteEvent").Find ("Time").gameObject.GetComponent<Text>();

		// The difference between the configured end time and now (via PlayerData.DTimeToUTime) is
		// treated as seconds; integer division truncates to whole days. Example: 200000 seconds
		// gives 2 days and the plural label, while 100000 gives 1 day and the singular label.
		int remainTime = (int)(GSetting.NoteEventEndTime - PlayerData.DTimeToUTime (System.DateTime.Now));
		int days = remainTime / 86400;

		if (days >= 2) {
			txtRemainTime.text = days.ToString () + " " + LocalizationManager.instance.GetString ("DaysLeft");
		} else {
			txtRemainTime.text = days.ToString () + " " + LocalizationManager.instance.GetString ("DayLeft");
		}
	}

	/// <summary>
	/// Waits 0.25 seconds, then about timer more seconds of frames, and then sets the fill to end
	/// in one step; start is not read, and timer of zero or less skips the second wait.
	/// </summary>
	IEnumerator fillAnimation(float start, float end, float timer)
	{
		yield return new WaitForSeconds (0.25f);
		if (timer > 0.0f)
		{
			float t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer;
				yield return null;
			}
		}

		sprFill.fillAmount = end;
	}

	void BtnFacebookLogin_Click()
	{
		AnalyticHelper.Button_Click ("song_facebook_login");
		CoreUser.instance.FacebookLogin();
	}

	/// <summary>
	/// Delegates starting the song to HomeController with the song's path.
	/// </summary>
	void BtnPlay_Click()
	{
		if(isPlayClick) {
			return;
		}
		isPlayClick = true;


		SoundManager.instance.Play(SoundKey.CLICK);
		AnalyticHelper.Button_Click ("song_play");
		HomeController.Instance.PlaySong(songInfor.Path, true);

		isPlayClick = false;
	}

	void BtnTry_Click()
	{
		SoundManager.instance.Play(SoundKey.CLICK);
		AnalyticHelper.Song_Try (songInfor);
		AnalyticHelper.Button_Click ("song_try");

		// Stores the reward kind and the selected song index on shared objects before requesting
		// the rewarded ad.
		UISupport.Instance.videoReward = VIDEOREWARD.TRYPLAY;
		GSetting.SelectedId = SongItemData.Instance.GetIndexByPath (songInfor.Path);
		AdsManager.instance.ShowRewardAds(VIDEOREWARD.TRYPLAY);
		if (songInfor.PriceType == Currency.NOTE) {
			AnalyticHelper.MusicEventClickTry ();
		}
	}

	/// <summary>
	/// When the balance covers the price, this deducts it through the stored currency key, unlocks
	/// the song, updates the matching counter (gold and diamond only), and starts the song at once.
	/// When the balance is short, it opens the shop on that currency. Other price types only play
	/// the sound and log the click.
	/// </summary>
	void BtnUnlock_Click()
	{
		SoundManager.instance.Play(SoundKey.BUY);
		AnalyticHelper.Button_Click("song_unlock");
		if(songInfor.PriceType == Currency.GOLD)
		{
			if(PlayerData.Instance.Gold >= songInfor.Price)
			{
				PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold-songInfor.Price);
				PlayerData.Instance.UnlockLevel(songInfor.Path);
				AchievementData.SetInt(AchievementType.UNLOCK_SONG_BY_GOLD, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_GOLD)+1);
				AnalyticHelper.Item_Buy(songInfor.Name, Currency.SONG.ToString(), songInfor.Price, songInfor.PriceType);
				BtnPlay_Click();
			} else {
				PremiumShop.Instance.Init(ShopType.NONE, Currency.GOLD);
			}
		} else if(songInfor.PriceType == Currency.DIAMOND)
		{
			if(PlayerData.Instance.Diamond >= songInfor.Price)
			{
				PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond-songInfor.Price);
				PlayerData.Instance.UnlockLevel(songInfor.Path);
				AchievementData.SetInt(AchievementType.UNLOCK_SONG_BY_DIAMOND, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_DIAMOND)+1);
				AnalyticHelper.Item_Buy(songInfor.Name, Currency.SONG.ToString(), songInfor.Price, songInfor.PriceType);
				BtnPlay_Click();
			} else {
				PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);
			}
		} else if(songInfor.PriceType == Currency.LIVE)
		{
			if (PlayerData.Instance.Live >= songInfor.Price) {
				PlayerData.Instance.SetIntValue ("PlayerLive", PlayerData.Instance.Live - songInfor.Price);
				PlayerData.Instance.UnlockLevel (songInfor.Path);
				AnalyticHelper.Item_Buy (songInfor.Name, Currency.SONG.ToString (), songInfor.Price, songInfor.PriceType);
				BtnPlay_Click ();
			} else {
				PremiumShop.Instance.Init (ShopType.NONE, Currency.LIVE);
			}
		}
	}

	void BtnUnlockAds_Click()
	{
		SoundManager.instance.Play(SoundKey.BUY);
		AnalyticHelper.Button_Click ("song_unlock_ads");

		// The song path is stored on UISupport before the ad is requested.
		UISupport.Instance.videoUnlockLevel = songInfor.Path;
		AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCK_SONG);
	}

	void BtnRanking_Click()
	{
		SoundManager.instance.Play(SoundKey.CLICK);
		AnalyticHelper.Button_Click ("song_ranking");
		// The leaderboard id is the song path without ".mp3"; for example "track.mp3" becomes
		// "track".
		LeaderboardUI.Instance.Init(songInfor.Path.Replace(".mp3",string.Empty));
	}

	void BtnDeleteSong_Click()
	{
		SoundManager.instance.Play(SoundKey.CLICK);

		// The selected index is set before the popup opens.
		GSetting.SelectedId = SongItemData.Instance.GetIndexByPath(songInfor.Path);

		UISupport.Instance.ShowPopup("DeleteSong");
	}

	/// <summary>
	/// The banner tap and the event-song unlock button open the same NoteEventUI popup and differ
	/// only in the analytics they log.
	/// </summary>
	void BtnNoteEvent_Click() {
		SoundManager.instance.Play (SoundKey.CLICK);
		AnalyticHelper.Button_Click ("music_event");
		AnalyticHelper.MusicEventClickBanner ();
		UISupport.Instance.ShowPopup ("NoteEventUI");
	}

	void BtnBuyEventSong_Click() {
		SoundManager.instance.Play (SoundKey.CLICK);
		AnalyticHelper.Button_Click ("buy_event_song");
		AnalyticHelper.MusicEventClickSong ();
		UISupport.Instance.ShowPopup ("NoteEventUI");
	}

}
