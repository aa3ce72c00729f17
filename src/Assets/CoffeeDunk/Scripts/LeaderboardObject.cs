/*
 * Fills one leaderboard row from itemInfor, using Id as the zero-based rank and boardId as the key
 * of the score to show. It then asks LeaderboardUI to load the avatar into the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardObject : MonoBehaviour
{
    public UserEntry itemInfor;

    Text lbId;
    Image sprTop;
    RawImage sprAvatar;
    Text lbName;
    Text lbScore;

    

    public void Init(int Id, string boardId)
    {
        lbId = transform.Find("Id").gameObject.GetComponent<Text>();
        sprTop = transform.Find("Top").gameObject.GetComponent<Image>();
        sprAvatar = transform.Find("Avatar").Find("Mask").Find("Pic").gameObject.GetComponent<RawImage>();
        lbName = transform.Find("Name").gameObject.GetComponent<Text>();
        lbScore = transform.Find("Score").gameObject.GetComponent<Text>();

        sprAvatar.texture = UISupport.Instance.avatarHolderTex;

        // Ranks 0 to 2 show gold, silver and bronze medals instead of a number. Other ranks show
        // the one-based position, e.g. Id 4 shows "5.".
        if (Id < 3)
        {
            if(Id == 0)
            {
                sprTop.sprite = UISupport.Instance.uiAtlas.GetSprite("medal_gold");
            }
            else if(Id == 1)
            {
                sprTop.sprite = UISupport.Instance.uiAtlas.GetSprite("medal_silver");
            }
            else if (Id == 2)
            {
                sprTop.sprite = UISupport.Instance.uiAtlas.GetSprite("medal_bronze");
            }
            sprTop.gameObject.SetActive(true);
            lbId.gameObject.SetActive(false);
            
        }
        else
        {
            lbId.text = (Id + 1).ToString() + ".";
            sprTop.gameObject.SetActive(false);
            lbId.gameObject.SetActive(true);
        }
        lbName.text = itemInfor.name;
        lbScore.text = "Score: " + itemInfor.scores[boardId];

        LeaderboardUI.Instance.LoadAvatar(sprAvatar, itemInfor.photoUrl, Id);
    }
}
