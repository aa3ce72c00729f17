/*
 * Shows a paid trial offer for the event song currently being unlocked. Init looks that song up by
 * path in the remote song-event list, then fills in its name, author, background sprite and store
 * price. It then wires the three buttons and starts a fade-in of the window backdrop. Joining
 * closes this popup and opens NoteEventUI, unlocking starts a purchase of the product id kept in
 * iap, and closing leaves the gameplay scene for Home. Init must run before any button is used,
 * because it assigns the fields the handlers read.
 */
using UnityEngine; using UnityEngine.UI; using UnityEngine.Purchasing;

public class NoteEventTry : PopupUI
{
	public static NoteEventTry instance;

	private Text txtSongName;
	private Text txtSongNameShadow;
	private Text txtSongAuthor;
	private Button btnJoinEvent;
	private Button btnUnlock;
	private Button btnCloseSub;
	/// <summary>
	/// Product id of the matched event song; it stays empty when no entry matches, and
	/// BtnUnlock_Click then does nothing.
	/// </summary>
	private string iap = string.Empty;

	#region General methods

	public void Init()
	{
		SettingWindow();

		if (instance == null)
		{
			instance = this;
		}

		// The window's own Image and the shadow text are taken out of aniFade's lists, and
		// ShowBackground then sets the window Image's colour. Both must be in the lists, since
		// IndexOf returns -1 on a miss and RemoveAt throws for that index.
		int id = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
		aniFade.listImage.RemoveAt(id);
		id = aniFade.listText.IndexOf(window.Find("SongNameShadow").gameObject.GetComponent<Text>());
		aniFade.listText.RemoveAt(id);
	
		// Default background, replaced below only when an event entry matches.
		window.Find("Background").gameObject.GetComponent<Image>().sprite
			= UISupport.Instance.eventAtlas.GetSprite("bg_popup_note_event_normal");
		txtSongName = window.Find("SongName").gameObject.GetComponent<Text>();
		txtSongNameShadow = window.Find("SongNameShadow").gameObject.GetComponent<Text>();
		txtSongAuthor = window.Find("SongAuthor").gameObject.GetComponent<Text>();
		btnJoinEvent = window.Find("BtnJoinEvent").gameObject.GetComponent<Button>();
		btnUnlock = window.Find("BtnUnlock").gameObject.GetComponent<Button>();
		btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();

		txtSongName.text = string.Empty;
		txtSongNameShadow.text = string.Empty;
		txtSongAuthor.text = string.Empty;

		JSONObject eventSong = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));
		for(int i = 0; i < eventSong.Count; i++)
		{
			// Only the first entry whose path equals the unlocking song's path is used; the break
			// ends the search.
			if (eventSong[i].GetField("path").str == GSetting.EventSongUnlocking.Path)
			{
				txtSongName.text = eventSong[i].GetField("name").str;
				txtSongNameShadow.text = eventSong[i].GetField("name").str;
				txtSongAuthor.text = eventSong[i].GetField("author").str;

				// The config's background value picks the sprite: a value x gives
				// bg_popup_note_event_x.
				string bg = "bg_popup_note_event_" + eventSong[i].GetField("background").str;
				window.Find("Background").gameObject.GetComponent<Image>().sprite
					= UISupport.Instance.eventAtlas.GetSprite(bg);

				iap = eventSong[i].GetField("iap").str;
				// A null product leaves the unlock button's label unchanged.
				Product product = InAppPurchaser.instance.GetProduct(iap);

				if(product != null) {
					btnUnlock.transform.Find("Lb").gameObject.GetComponent<Text>().text = product.metadata.localizedPriceString;
				}

				break;
			}
		}

		btnJoinEvent.onClick.AddListener(BtnJoinEvent_Click);
		btnUnlock.onClick.AddListener(BtnUnlock_Click);
		btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

		ShowPopup();

		StartCoroutine(ShowBackground(moveTime));
	}

	#endregion

	#region Other methods

	/// <summary>
	/// Fades the window backdrop from transparent to 90% black over timer seconds. t grows by
	/// deltaTime / timer each frame, so with timer 0.5 at 60 fps it reaches 1 after about 30
	/// frames. A non-positive timer skips the loop, and the assignment after it then sets the final
	/// alpha directly.
	/// </summary>
	private System.Collections.IEnumerator ShowBackground(float timer)
	{
		Image img = window.gameObject.GetComponent<Image>();
		Color color = Color.black;
		if (timer > 0)
		{
			float t = 0;
			while (t < 1)
			{
				t += Time.deltaTime / timer;
				color.a = Mathf.Lerp(0f, 0.9f, t);
				img.color = color;
				yield return null;
			}
		}

		color.a = 0.9f;
		img.color = color;

		// Only in the gameplay scene, where GameController exists, is god mode switched off once
		// the backdrop is fully shown.
		if (GameController.Instance) {
			GSetting.IsGodMode = false;
		}
    }

	private System.Collections.IEnumerator HideBackground(float timer)
	{
		Image img = window.gameObject.GetComponent<Image>();
		Color color = Color.black;
		if (timer > 0)
		{
			float t = 0;
			while (t < 1)
			{
				t += Time.deltaTime / timer;
				color.a = Mathf.Lerp(0.9f, 0f, t);
				img.color = color;
				yield return null;
			}
		}
	}

    #endregion

    #region Event methods

    private void BtnJoinEvent_Click()
	{
		// Closes this popup with a moveTime of 0.2, then opens the event progress popup with a
		// zero delay argument.
		moveTime = 0.2f;
		Close();
		UISupport.Instance.ShowPopup("NoteEventUI", 0);
	}

	private void BtnUnlock_Click()
	{
        Debug.Log(iap);

		if (iap != string.Empty)
		{
			InAppPurchaser.instance.BuyPackage(iap);
		}
	}

	public void BtnCloseSub_Click()
	{
		moveTime = 0.2f;
		Close();

		// Only from gameplay does closing clear the try-play flag and load the Home scene;
		// elsewhere the popup just closes.
		if(GameController.Instance) {
			GSetting.IsTryPlay = false;
			UISupport.Instance.LoadLevel("1.Home");
        }
	}

	#endregion
}
