using System.Collections.Generic;
using UnityEngine;

// The scene's shared assets: ball models, the current ball's textures, road materials and the ball's shadow.
public class PrefabSupport : MonoBehaviour
{
    public static PrefabSupport Instance;

    public GameObject[] ballPrefabs;
    public Texture2D[] ballTextures;
    public List<Material> roadMaterials;
    public GameObject shadowPrefab;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
}
