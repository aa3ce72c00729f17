/*
 * Drives the player's ball: it builds the selected skin under this object, colors it, spins it
 * while running, bounces it at gates and reacts to everything it touches. Start builds the skin
 * and caches the child effects before the first SetColor, because SetColor writes to the shadow
 * and trail that Start finds. OnTriggerEnter is the hub. A ColorBall whose texture matches the
 * ball's is collected through Earn, and a mismatch calls Die and ends the run. Gates, gold,
 * trackers, boxes and notes each update GameController or InfiniteRun. Revive can start a timed
 * undead spell, during which Update flickers the ball and mismatches do not kill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallController : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later instances leave it as it is.
	/// </summary>
	public static BallController Instance;
	private bool isLoaded = false;
	/// <summary>
	/// Skin id read from PlayerData; ids start at 1, so id 3 picks ballPrefabs[2] in CreateBall.
	/// </summary>
	private int currBall = 0;
	public Color currColor;
	public Color flickerColor;
	/// <summary>
	/// ball is the instantiated skin; body is its first child, the part that flickers and whose
	/// material texture encodes the current color.
	/// </summary>
	private GameObject ball;
	private GameObject body;
	private ParticleSystem dieEffect;
	private SpriteRenderer shadow;
	private Collider collider;
	private RotateObject rotateObj;

	/// <summary>
	/// Local heights for a gate bounce: the ball rests at blockJumpMin and peaks at blockJumpMax.
	/// </summary>
	private const float blockJumpMin = 1.0f;
	private const float blockJumpMax = 4.0f;

	private TextMesh lbScore;
	private Gradient gradient;
	private TrailRenderer trail;
	private ParticleSystem earnEffect;
	private ParticleSystem earnEffect1;
	private ParticleSystem earnEffect20;
	private ParticleSystem earnEffect21;
	private ParticleSystem earnEffect22;
	/// <summary>
	/// Cached module handles; assigning color on them in Earn recolors the matching particle
	/// system.
	/// </summary>
	private ParticleSystem.ColorOverLifetimeModule earnEffectModule;
	private ParticleSystem.ColorOverLifetimeModule earnEffect1Module;
	private ParticleSystem.ColorOverLifetimeModule earnEffect20Module;
	private ParticleSystem.ColorOverLifetimeModule earnEffect21Module;
	private ParticleSystem.ColorOverLifetimeModule earnEffect22Module;
	private ParticleSystem hitEffect;
	private ParticleSystem.ColorOverLifetimeModule hitEffectModule;
	private ParticleSystem earnGoldEffect;

	/// <summary>
	/// Marker handed to GameCam.SetUVPos. Start replaces any inspector value with the child named
	/// UVFake, and the marker is hidden whenever the ball is dead or flickered off.
	/// </summary>
	public Transform tranUVFake;

	/// <summary>
	/// Undead spell after a continue: undeadTimer counts toward its end, and flickerTimer counts
	/// toward the next visibility toggle.
	/// </summary>
	private bool isUndead = false;
	private float undeadTimer = 0.0f;
	private float flickerTimer = 0.0f;
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}

	void Start()
	{
		tranUVFake = transform.Find("UVFake");
		// The first pass builds the skin; a later pass rebuilds it only if the selected ball has
		// changed since it was built.
		if (!isLoaded)
		{
			isLoaded = true;
			currBall = PlayerData.Instance.CurrBall;
			CreateBall();
		}
		else
		{
			if (currBall != PlayerData.Instance.CurrBall)
			{
				Destroy(ball.gameObject);
				currBall = PlayerData.Instance.CurrBall;
				CreateBall();
			}
		}
		// These lookups must come before SetColor below, which writes to shadow and trail.
		trail = transform.Find("Trail").gameObject.GetComponent<TrailRenderer>();
		dieEffect = transform.Find("Die").gameObject.GetComponent<ParticleSystem>();
		collider = gameObject.GetComponent<BoxCollider>();
		shadow = transform.Find("Shadow").gameObject.GetComponent<SpriteRenderer>();
		lbScore = transform.Find("Score").gameObject.GetComponent<TextMesh>();
		earnEffect = transform.Find("Earn").gameObject.GetComponent<ParticleSystem>();
		earnEffect1 = earnEffect.transform.GetChild(0).gameObject.GetComponent<ParticleSystem>();
		earnEffect20 = earnEffect.transform.GetChild(1).gameObject.GetComponent<ParticleSystem>();
		earnEffect21 = earnEffect20.transform.GetChild(0).gameObject.GetComponent<ParticleSystem>();
		earnEffect22 = earnEffect20.transform.GetChild(1).gameObject.GetComponent<ParticleSystem>();
		earnEffectModule = earnEffect.colorOverLifetime;
		earnEffect1Module = earnEffect1.colorOverLifetime;
		earnEffect20Module = earnEffect20.colorOverLifetime;
		earnEffect21Module = earnEffect21.colorOverLifetime;
		earnEffect22Module = earnEffect22.colorOverLifetime;
		hitEffect = transform.Find("Hit").gameObject.GetComponent<ParticleSystem>();
		hitEffectModule = hitEffect.colorOverLifetime;
		earnGoldEffect = transform.Find("EarnGold").gameObject.GetComponent<ParticleSystem>();
		SetColor(GSetting.Colors[0]);
	}

	void Update()
	{
		// Keeps the camera's UV marker on the ball each frame while a run is playing.
		if (ball && GameController.Instance.isPlaying && GameCam.Instance)
		{
			GameCam.Instance.SetUVPos(tranUVFake, transform.position);
		}
		if (isUndead)
		{
			flickerTimer += Time.deltaTime;
			// Toggles body, marker and shadow every 0.15 s, so one full blink takes 0.3 s.
			if (flickerTimer >= 0.15f)
			{
				flickerTimer = 0.0f;
				if (body.gameObject.activeSelf)
				{
					HideBall();
				}
				else
				{
					ShowBall();
				}
			}
			// The spell's clock only advances during play, so time spent not playing does not use
			// it up. When it reaches the remotely configured length, the ball is left visible.
			if (GameController.Instance.isPlaying)
			{
				undeadTimer += Time.deltaTime;
				if (undeadTimer >= RemoteCfg.GetFloat(RemoteKey.TimeUndeadDirectContinue))
				{
					undeadTimer = 0.0f;
					isUndead = false;
					ShowBall();
				}
			}
		}
	}

	private void CreateBall()
	{
		// Places the skin at this object's origin, turned 90° about Y, with the skin's own
		// BoxCollider off so that only this object's collider raises triggers.
		ball = Instantiate(PrefabSupport.Instance.ballPrefabs[currBall - 1], Vector3.zero, Quaternion.identity);
		body = ball.transform.GetChild(0).gameObject;
		ball.gameObject.name = "Body";
		ball.transform.SetParent(transform);
		ball.transform.SetRotation(new Vector3(0.0f, 90.0f, 0.0f), Space.Self);
		ball.transform.SetLocalPosition(Vector3.zero);
		ball.GetComponent<BoxCollider>().enabled = false;
		// Balls listed in SpecialBalls get no RotateObject, which is why Run and StopRun skip
		// them. Other balls get a spinner that stays disabled until Run.
		if (!GSetting.SpecialBalls.Contains(currBall))
		{
			rotateObj = ball.gameObject.AddComponent<RotateObject>();
			rotateObj.axisType = AxisType.X;
			rotateObj.rotateType = RotateType.LEFT;
			UpdateSpeed();
			rotateObj.enabled = false;
		}
		else
		{
		}
		GameCam.Instance.SetUVPos(tranUVFake, transform.position);
	}

	public void UpdateSpeed()
	{
		// Spin scales with the run's speed step: with step 2 and speedIncrease 0.1, the speed is
		// 700 × 1.2 = 840.
		rotateObj.rotateSpeed = 700.0f * (1.0f + InfiniteRun.Instance.GetSpeedStep() * InfiniteRun.speedIncrease);
	}

	public void SetColor(Color color, float delay)
	{
		// Deferred variant that applies the color after delay seconds.
		StartCoroutine(_SetColor(color, delay));
	}
	private IEnumerator _SetColor(Color color, float delay)
	{
		yield return new WaitForSeconds(delay);
		SetColor(color);
	}

	public void SetColor(Color color)
	{
		currColor = color;
		// The color must be in ListColor, because its index picks the skin texture; if IndexOf
		// returns -1, the lookup fails. This texture is what OnTriggerEnter compares to decide
		// whether a ball matches.
		int id = GSetting.ListColor.IndexOf(color);
		ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].SetTexture("_MainTex", PrefabSupport.Instance.ballTextures[id]);
		Color shadowColor = color;
		// The shadow takes the ball's hue with the shared shadow alpha.
		shadowColor.a = GSetting.ShadownAlpha;
		shadow.color = shadowColor;

		// The trail keeps one hue; its alpha fades in from almost clear to 0.8 a quarter of the
		// way along, then out to clear at the end.
		gradient = new Gradient();
		gradient.SetKeys(
			new GradientColorKey[] {
				new GradientColorKey(color, 0.0f),
                new GradientColorKey(color, 1.0f)
			},
			new GradientAlphaKey[] {
				new GradientAlphaKey(0.04f, 0.0f),
				new GradientAlphaKey(0.8f, 0.25f),
                new GradientAlphaKey(0.0f, 1.0f)
			}
		);
		trail.colorGradient = gradient;
	}

	public void Run()
	{
		if (!GSetting.SpecialBalls.Contains(currBall))
		{
			rotateObj.enabled = true;
		}
	}

	public void StopRun()
	{
		if (!GSetting.SpecialBalls.Contains(currBall))
		{
			rotateObj.enabled = false;
		}
	}

	public void Jump()
	{
		// The shadow stays hidden while the ball is airborne; StopJump restores it and plays the
		// landing effect.
		shadow.gameObject.SetActive(false);
	}

	public void StopJump()
	{
		shadow.gameObject.SetActive(true);
		HitEffect();
	}

	public void HitEffect()
	{
		hitEffect.Play();
	}

	public void Die(GameObject target)
	{
		SoundManager.instance.Play(SoundKey.DIE);
		tranUVFake.gameObject.SetActive(false);
		// The collider goes off at once so that no more triggers arrive while the death finishes.
		collider.enabled = false;
		StartCoroutine(_Die(target));
	}

	private IEnumerator _Die(GameObject target)
	{
		// A zero wait still resumes on a later frame, so the hiding below happens after Die has
		// returned.
		yield return new WaitForSeconds(0.0f);
		target.SetActive(false);
		// Static and moving obstacles keep their shadow on the parent, so the shadow is hidden
		// along with them.
		if (target.transform.parent.name.Contains("staticball"))
		{
			StaticBall st = target.transform.parent.gameObject.GetComponent<StaticBall>();
			st.shadow.gameObject.SetActive(false);
		}
		else if (target.transform.parent.name.Contains("moveball"))
		{
			MoveBall mb = target.transform.parent.gameObject.GetComponent<MoveBall>();
			mb.shadow.gameObject.SetActive(false);
		}
		// Only the skin and shadow are hidden; this object stays active, so its collider and
		// marker can be restored by Revive.
		ball.gameObject.SetActive(false);
		shadow.gameObject.SetActive(false);
		dieEffect.Play();
	}

	public void Revive(bool isContinue = false)
	{
		ball.gameObject.SetActive(true);
		tranUVFake.gameObject.SetActive(true);
		collider.enabled = true;
		shadow.gameObject.SetActive(true);
		GameCam.Instance.SetUVPos(tranUVFake, transform.position);
		// Only a continue with the remote flag on grants the undead spell; a plain revive restores
		// the ball without it.
		if (isContinue && RemoteCfg.GetBool(RemoteKey.ActiveDirectContinue))
		{
			undeadTimer = 0.0f;
			isUndead = true;
		}
	}

	private void HideBall()
	{
		body.SetActive(false);
		tranUVFake.gameObject.SetActive(false);
		shadow.gameObject.SetActive(false);
	}

	private void ShowBall()
	{
		body.SetActive(true);
		tranUVFake.gameObject.SetActive(true);
		shadow.gameObject.SetActive(true);
	}

	/// <summary>
	/// Scores one point and recolors the five-layer collect burst to the ball's color, with alpha
	/// fading from full to clear over each particle's life.
	/// </summary>
	private void Earn()
	{
		GameController.Instance.AddScore(1);
		gradient = new Gradient();
		gradient.SetKeys(
			new GradientColorKey[] {
				new GradientColorKey(currColor, 0.0f),
				new GradientColorKey(currColor, 1.0f)
			},
			new GradientAlphaKey[] {
				new GradientAlphaKey(1.0f, 0.0f),
				new GradientAlphaKey(0.0f, 1.0f)
			}
		);
		earnEffectModule.color = gradient;
		earnEffect1Module.color = gradient;
		earnEffect20Module.color = gradient;
		earnEffect21Module.color = gradient;
		earnEffect22Module.color = gradient;
		earnEffect.Play();
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "ColorBall")
		{
			// Colors are compared by the _MainTex texture on each object's first child, which
			// SetColor sets from the color's index.
			if (ball.transform.GetChild(0).GetComponent<Renderer>().materials[0].GetTexture("_MainTex") == other.transform.GetChild(0).gameObject.GetComponent<Renderer>().materials[0].GetTexture("_MainTex"))
			{
				other.gameObject.SetActive(false);
				// The parent's name gives the obstacle kind. Static and moving balls are flagged
				// as earned so that their miss trackers leave the combo alone; color-ball traps
				// sit one level deeper in the hierarchy.
				if (other.transform.parent.name.Contains("staticball"))
				{
					StaticBall st = other.transform.parent.gameObject.GetComponent<StaticBall>();
					st.isEarn = true;
					st.shadow.gameObject.SetActive(false);
					InfiniteRun.Instance.CreateBallExplore(st.point, other.transform.localPosition, currColor);
				}
				else if (other.transform.parent.name.Contains("moveball"))
				{
					MoveBall mb = other.transform.parent.gameObject.GetComponent<MoveBall>();
					mb.isEarn = true;
					mb.shadow.gameObject.SetActive(false);
					InfiniteRun.Instance.CreateBallExplore(mb.point, other.transform.localPosition, currColor);
				}
				else if (other.transform.parent.parent.name.Contains("colorball"))
				{
					ColorBallTrap cb = other.transform.parent.parent.gameObject.GetComponent<ColorBallTrap>();
					InfiniteRun.Instance.CreateBallExplore(cb.point, other.transform.localPosition, currColor);
				}
				Earn();
			}
			else if (!GSetting.IsGodMode && !isUndead)
			{
				// A mismatch kills only outside god mode and the undead spell. The analytics
				// reason then names the obstacle kind, and traps are split into three-ball and
				// four-ball rows.
				Die(other.gameObject);
				GameController.Instance.ShowEndGame();
				if (other.transform.parent.name.Contains("staticball"))
				{
					AnalyticHelper.Song_Fail(GSetting.ListSong[GSetting.SelectedId],
						GameController.Instance.GetComboMax(), GameController.Instance.GetMistery(),
						InfiniteRun.Instance.GetProgress(), GameController.Instance.GetScore(), GameController.Instance.GetStar(),
						GameController.Instance.GetGold(), "static-fake-ball");
				}
				else if (other.transform.parent.name.Contains("moveball"))
				{
					AnalyticHelper.Song_Fail(GSetting.ListSong[GSetting.SelectedId],
						GameController.Instance.GetComboMax(), GameController.Instance.GetMistery(),
						InfiniteRun.Instance.GetProgress(), GameController.Instance.GetScore(), GameController.Instance.GetStar(),
						GameController.Instance.GetGold(), "move-fake-ball");
				}
				else if (other.transform.parent.parent.name.Contains("colorball"))
				{
					ColorBallTrap cb = other.transform.parent.parent.gameObject.GetComponent<ColorBallTrap>();
					if (!cb.point.isFourBall)
					{
						AnalyticHelper.Song_Fail(GSetting.ListSong[GSetting.SelectedId],
							GameController.Instance.GetComboMax(), GameController.Instance.GetMistery(),
							InfiniteRun.Instance.GetProgress(), GameController.Instance.GetScore(), GameController.Instance.GetStar(),
							GameController.Instance.GetGold(), "three-ball");
					}
					else
					{
						AnalyticHelper.Song_Fail(GSetting.ListSong[GSetting.SelectedId],
							GameController.Instance.GetComboMax(), GameController.Instance.GetMistery(),
							InfiniteRun.Instance.GetProgress(), GameController.Instance.GetScore(), GameController.Instance.GetStar(),
							GameController.Instance.GetGold(), "four-ball");
					}
				}
			}
		}
		else if (other.tag == "ColorGate")
		{
			// Any gate bounces the ball; a ColorGate also hands over the first color of its point.
			BlockJump();
			ColorGate gate = other.GetComponent<ColorGate>();
			if (gate)
			{
				SetColor(gate.point.listColor[0]);
			}
		}
		else if (other.tag == "WhiteGate")
		{
			BlockJump();
		}
		else if (other.tag == "Gold")
		{
			// The sparkle plays on any Gold trigger, but gold is counted and the item hidden only
			// when its parent has a GoldItem.
			earnGoldEffect.Play();
			GoldItem item = other.transform.parent.gameObject.GetComponent<GoldItem>();
			if (item)
			{
				GameController.Instance.AddGold(1);
				other.gameObject.SetActive(false);
			}
		}
		else if (other.tag == "MissStaticTracker")
		{
			StaticBall sb = other.transform.parent.gameObject.GetComponent<StaticBall>();
			// A tracker resets the combo only for a real ball that went past uncollected.
			if (sb && !sb.isFakeBall && !sb.isEarn)
			{
				GameController.Instance.combo = 0;
				GameController.Instance.ShowScoreStatus(0);
			}
		}
		else if (other.tag == "MissMoveTracker")
		{
			MoveBall mb = other.transform.parent.gameObject.GetComponent<MoveBall>();
			if (mb && !mb.isFakeBall && !mb.isEarn)
			{
				GameController.Instance.combo = 0;
				GameController.Instance.ShowScoreStatus(0);
			}
		}
		else if (other.tag == "Mistery")
		{
			MisteryBox mb = other.transform.parent.gameObject.GetComponent<MisteryBox>();
			if (mb)
			{
				mb.explore.Play();
				mb.boxTrans.gameObject.SetActive(false);
				// Marks this box id as taken in GameController's table before counting the box.
				GameController.Instance.misteryBox[mb.boxId] = false;
				GameController.Instance.AddMistery(1);
			}
		}
		else if (other.tag == "EndGameObj")
		{
			GameController.Instance.PlayEndGameEffect();
			GameController.Instance.FadeEndGame(0.0f, 1.0f);
		}
		else if (other.tag == "NoteEvent")
		{
			// The note leaves InfiniteRun's list now but is destroyed one second later, which
			// gives its Explore particles time to play.
			if (InfiniteRun.Instance.allNotes.Contains(other.gameObject))
			{
				InfiniteRun.Instance.allNotes.Remove(other.gameObject);
			}
			other.transform.Find("Explore").gameObject.GetComponent<ParticleSystem>().Play();
			StartCoroutine(AutoRemoveNoteEvent(other.gameObject));
			GameController.Instance.AddNote();
		}
		else if (other.name == "EndGameEffectCollider")
		{
			// Matched by object name rather than by tag.
			GameController.Instance.objEndGameEffect_1.SetActive(true);
			GameController.Instance.objEndGameEffect_2.SetActive(true);
		}
	}

	private IEnumerator AutoRemoveNoteEvent(GameObject go)
	{
		yield return new WaitForSeconds(1.0f);
		Destroy(go);
	}

	private void BlockJump()
	{
		// The bounce length shrinks by the same speed factor as the spin: 0.08 s per main leg at
		// step 0, and 0.08 / 1.2 ≈ 0.067 s with a factor of 1.2.
		StartCoroutine(_BlockJump(0.08f / (1.0f + InfiniteRun.Instance.GetSpeedStep() * InfiniteRun.speedIncrease)));
	}
	private IEnumerator _BlockJump(float timer)
	{
		// Each phase re-reads x so that sideways moves are kept, while z is held at 0. Lerp clamps
		// t above 1, so the last frame of each phase lands on its end height.
		Vector3 pos = Vector3.zero;
		if (timer > 0.0f)
		{
			float t = 0.0f;
			// The phases go up from 1 to 4 and back down, each over timer, then play the landing
			// effect. Next come a rebound to 1.75 at double rate and a rebound to 1.3 at four
			// times the rate. With timer 0.08, the whole bounce takes 3.5 × 0.08 = 0.28 s.
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMin, blockJumpMax, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMax, blockJumpMin, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
			HitEffect();
			float scale = 3.0f;
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer * 2.0f;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMin, blockJumpMin + scale / 4, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer * 2.0f;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMin + scale / 4, blockJumpMin, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer * 4.0f;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMin, blockJumpMin + scale / 10, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer * 4.0f;
				pos.x = transform.localPosition.x;
				pos.y = Mathf.Lerp(blockJumpMin + scale / 10, blockJumpMin, t);
				transform.SetLocalPosition(pos);
				yield return null;
			}
		}
		// Ends exactly at rest height; when timer is not positive, this is the only step.
		pos.x = transform.localPosition.x;
		pos.y = blockJumpMin;
		transform.SetLocalPosition(pos);
	}

	public void ShowScore(int value)
	{
		// For value 5 the label reads +5.
		lbScore.text = "+" + value.ToString();
		StartCoroutine(_ShowScore(0.4f));
	}

	private IEnumerator _ShowScore(float timer)
	{
		// The pop rises from 1 to 2 while growing from zero and fading in over timer, then drifts
		// to 2.5 while fading out in half that time. With 0.4, that is 0.4 s plus 0.2 s.
		lbScore.transform.SetLocalPosition(new Vector3(0.0f, 1.0f, 0.0f));
		lbScore.transform.SetScale(0.0f);
		Color color = Color.white;
		color.a = 0.0f;
		lbScore.color = color;
		if (timer > 0.0f)
		{
			float t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer;
				lbScore.transform.SetLocalPosition(new Vector3(0.0f, Mathf.Lerp(1.0f, 2.0f, t), 0.0f));
				lbScore.transform.SetScale(Mathf.Lerp(0.0f, 1.0f, t));
				color.a = Mathf.Lerp(0.0f, 1.0f, t);
				lbScore.color = color;
				yield return null;
			}
			t = 0.0f;
			while (t < 1.0f)
			{
				t += Time.deltaTime / timer * 2.0f;
				lbScore.transform.SetLocalPosition(new Vector3(0.0f, Mathf.Lerp(2.0f, 2.5f, t), 0.0f));
				color.a = Mathf.Lerp(1.0f, 0.0f, t);
				lbScore.color = color;
				yield return null;
			}
		}
		// Leaves the label fully clear at the end.
		color.a = 0.0f;
		lbScore.color = color;
	}
}
