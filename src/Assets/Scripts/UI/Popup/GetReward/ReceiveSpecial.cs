/*
 * Reward popup for a special item: a ball, a road or a song. Init hides the main header and stores
 * the reward type and id for the buttons. It then starts the delayed grow-in of the effect, sets
 * the button label and item image for that type and, for a ball, adjusts the 3D ball view when a
 * home shop shows it. Select applies the reward and close skips it. Both restore the header before
 * closing.
 */
using UnityEngine.UI;
using UnityEngine;

public class ReceiveSpecial : PopupUI
{
    /// <summary>
    /// Set only while null, so the first initialised popup remains the shared instance.
    /// </summary>
    public static ReceiveSpecial instance;
    Transform transEffect;
    Button btnSelect;
    Button btnCloseSub;

    GameObject ball;
    Image sprEarnType;

    Currency EarnType;
    int EarnId;

    public void Init(Currency earnType, int earnId)
	{
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        UISupport.Instance.header.gameObject.SetActive(false);

        EarnType = earnType;
        EarnId = earnId;
        // The window's Image must be in aniFade.listImage. Otherwise RemoveAt(-1) throws.
        int index = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);
        transEffect = window.Find("Effect");
        transEffect.SetScale(0);
        sprEarnType = transEffect.Find("EarnType").gameObject.GetComponent<Image>();

        btnSelect = window.Find("BtnSelect").gameObject.GetComponent<Button>();
        btnSelect.onClick.AddListener(BtnSelect_Click);

        btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);
        // The coroutine first waits moveTime, so the effect stays at scale 0 until then, even
        // after ShowPopup.
        Load();
        switch (earnType)
        {
            case Currency.BALL:
                // Balls use no sprite. In the home scene, when the premium shop is open at the
                // origin, the earned ball is loaded into the 3D view. In that case, and when the
                // home view is on the ball shop, the 3D camera depth is set to 11 and its circle
                // animation is hidden.
                sprEarnType.gameObject.SetActive(false);
                btnSelect.transform.Find("Lb").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("SELECT");

                if(HomeController.Instance)
                {
                    if(PremiumShop.Instance.window.gameObject.activeSelf && PremiumShop.Instance.window.localPosition == Vector3.zero)
                    {
                        View3DBall.Instance.LoadBall(earnId);
                        View3DBall.Instance.Show3DBall();
                        View3DBall.Instance.camera.depth = 11;
                        View3DBall.Instance.circleAnimation.gameObject.SetActive(false);
                    }

                    if (HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.ballShopTrans)
                    {
                        View3DBall.Instance.camera.depth = 11;
                        View3DBall.Instance.circleAnimation.gameObject.SetActive(false);
                    }
                }
                break;
            case Currency.ROAD:
                sprEarnType.gameObject.SetActive(true);
                btnSelect.transform.Find("Lb").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("SELECT");
                // Road sprites are numbered from 0 while ids start at 1, so earnId 3 loads
                // "road_buy_2".
                sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("road_buy_" + (earnId - 1).ToString());
                break;
            case Currency.SONG:
                sprEarnType.gameObject.SetActive(true);
                btnSelect.transform.Find("Lb").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("PLAY");
                sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_earn_song");
                break;
        }
        ShowPopup();
    }

    void BtnSelect_Click()
    {
        btnSelect.gameObject.SetActive(false);

        switch (EarnType)
        {
            case Currency.BALL:
                // The ball becomes the current ball. If the ball shop page is showing, its select
                // button gives way to the selected marker and the 3D view returns to depth 0 with
                // its circle animation. If the premium shop is open at the origin, the 3D ball is
                // hidden and the same settings are restored.
                PlayerData.Instance.SetCurrBall(EarnId);
                if (HomeController.Instance)
                {
                    if (HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.ballShopTrans)
                    {
                        ShopManager.Instance.btnBallSelect.gameObject.SetActive(false);
                        ShopManager.Instance.objBallSelected.SetActive(true);

                        View3DBall.Instance.camera.depth = 0;
                        View3DBall.Instance.circleAnimation.gameObject.SetActive(true);
                    }

                    if (PremiumShop.Instance.window.gameObject.activeSelf && PremiumShop.Instance.window.localPosition == Vector3.zero)
                    {
                        View3DBall.Instance.Hide3DBall();
                        View3DBall.Instance.camera.depth = 0;
                        View3DBall.Instance.circleAnimation.gameObject.SetActive(true);
                    }
                }
                break;
            case Currency.ROAD:
                // The road becomes the current road, and the road shop's select button is swapped
                // for the selected marker when that page is showing.
                PlayerData.Instance.SetCurrRoad(EarnId);
                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.roadShopTrans)
                {
                    ShopManager.Instance.btnRoadSelect.gameObject.SetActive(false);
                    ShopManager.Instance.objRoadSelected.SetActive(true);
                }
                break;
            case Currency.SONG:
                // Every entry in GSetting.ListSong whose Level equals EarnId is passed to
                // PlaySong, so for songs the earn id is a level number, not a list index.
                for(int i = 0; i < GSetting.ListSong.Count; i++)
                {
                    if(GSetting.ListSong[i].Level == EarnId)
                    {
                        HomeController.Instance.PlaySong(GSetting.ListSong[i].Path, true);
                    }
                }
                break;
            default:
                break;
        }

        UISupport.Instance.header.gameObject.SetActive(true);

        Close();
    }

    void BtnCloseSub_Click()
    {
        // Closing without selecting a ball still undoes Init's view changes: depth goes back to 0,
        // the circle animation comes back on, and the 3D ball is hidden if the premium shop is
        // showing.
        if(EarnType == Currency.BALL)
        {
            View3DBall.Instance.camera.depth = 0;
            View3DBall.Instance.circleAnimation.gameObject.SetActive(true);
            if (PremiumShop.Instance.window.gameObject.activeSelf && PremiumShop.Instance.window.localPosition == Vector3.zero)
            {
                View3DBall.Instance.Hide3DBall();
            }
        }

        UISupport.Instance.header.gameObject.SetActive(true);

        Close();
    }

    System.Collections.IEnumerator _DelayClose(float delay)
    {
        yield return new WaitForSeconds(delay);
        Close();
    }

    void Load()
    {
        StartCoroutine(_Load());
    }

    System.Collections.IEnumerator _Load()
    {
        yield return new WaitForSeconds(moveTime);

        float timer = 0.3f;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / timer;
            transEffect.SetScale(Mathf.Lerp(0, 1, t));
            yield return null;
        }

        transEffect.SetScale(1);
    }

    /// <summary>
    /// Replaces any earlier ball with a new instance of prefab Id - 1 (Id 1 uses index 0). The ball
    /// is parented under the effect transform at its local origin, tilted, scaled by 100, put on
    /// layer 8 and given a leftward X-axis spin at speed 300.
    /// </summary>
    public void LoadBall(int Id)
    {
        if (ball != null)
        {
            Destroy(ball);
        }

        ball = Instantiate(PrefabSupport.Instance.ballPrefabs[Id - 1], Vector3.zero, Quaternion.identity);
        ball.transform.SetParent(transEffect);
        ball.transform.SetRotation(new Vector3(30, 55, 0), Space.Self);
        ball.transform.SetLocalPosition(Vector3.zero);
        ball.transform.SetScale(100);

        ball.layer = 8;
        RotateObject rotateObject = ball.AddComponent<RotateObject>();
        rotateObject.rotateSpeed = 300;
        rotateObject.axisType = AxisType.X;
        rotateObject.rotateType = RotateType.LEFT;
    }

    public void LoadRoad(int Id)
    {

    }
}
