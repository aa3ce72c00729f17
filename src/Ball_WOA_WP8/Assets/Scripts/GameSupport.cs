/*
 * Keeps one persistent object that swaps skybox textures on a shared material: the first instance
 * survives scene loads, and LoadSkybox loads six face textures from Resources by numeric id,
 * skipping the reload when that id is already applied.
 */
using UnityEngine;

public class GameSupport : MonoBehaviour {

	public static GameSupport Instance;
	public Material	matSkyBox;
	private Texture2D skyFront;
	private Texture2D skyBack;
	private Texture2D skyLeft;
	private Texture2D skyRight;
	private Texture2D skyUp;
	private Texture2D skyDown;
	/// <summary>
	/// -1 marks no skybox applied yet; because Start passes this same value, its call finds the ids
	/// equal and loads nothing.
	/// </summary>
	private int currSkyId = -1;
	void Awake()
	{
		// A later copy does not replace Instance and is not made persistent.
		if(Instance==null)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
	
	// Use this for initialization
	void Start () {
		LoadSkybox(currSkyId);
	}
	
	public	Material	LoadSkybox(int id)
	{
		if(id != currSkyId)
		{		
			// Paths follow Textures/SkyBox/{id}_{face}, so id 2 loads "Textures/SkyBox/2_front"
			// and so on for each face.
			skyFront = Resources.Load("Textures/SkyBox/"+id+"_front", typeof(Texture2D)) as Texture2D;
			skyBack = Resources.Load("Textures/SkyBox/"+id+"_back", typeof(Texture2D)) as Texture2D;
			skyLeft = Resources.Load("Textures/SkyBox/"+id+"_left", typeof(Texture2D)) as Texture2D;
			skyRight = Resources.Load("Textures/SkyBox/"+id+"_right", typeof(Texture2D)) as Texture2D;
			skyUp = Resources.Load("Textures/SkyBox/"+id+"_up", typeof(Texture2D)) as Texture2D;
			skyDown = Resources.Load("Textures/SkyBox/"+id+"_down", typeof(Texture2D)) as Texture2D;
			
			matSkyBox.SetTexture("_FrontTex", skyFront);
			matSkyBox.SetTexture("_BackTex", skyBack);
			matSkyBox.SetTexture("_LeftTex", skyLeft);
			matSkyBox.SetTexture("_RightTex", skyRight);
			matSkyBox.SetTexture("_UpTex", skyUp);
			matSkyBox.SetTexture("_DownTex", skyDown);
			currSkyId = id;
			return matSkyBox;
		}
		else
		{
			return matSkyBox;
		}
		
	}
}
