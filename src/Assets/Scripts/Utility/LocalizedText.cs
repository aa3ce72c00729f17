using UnityEngine;
using UnityEngine.UI;

// A label that shows the localized text of its key: when it is enabled and whenever the key changes.
public class LocalizedText : MonoBehaviour
{
    public string key;

    void OnEnable()
    {
        Localize();
    }

    public void ChangeKey(string newKey)
    {
        key = newKey;
        Localize();
    }

    void Localize()
    {
        if (string.IsNullOrEmpty(key) || LocalizationManager.instance == null)
        {
            return;
        }
        GetComponent<Text>().text = LocalizationManager.instance.GetString(key);
    }
}
