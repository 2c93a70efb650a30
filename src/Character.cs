/*
 * Runs one on-screen character. Start reads the saved settings, sizes the model, fades the window
 * opacity in during a startup motion, and launches separate coroutines for idle motions, random
 * voices, random videos, random neck turns and hourly signal voices. Each frame, Update handles
 * hover, clicks and dragging, keeps the camera height on its target and closes overdue videos.
 * LateUpdate runs after the Animator and overrides the neck rotation and the mouth, blink and
 * facial blend shapes. Shared flags gate most of this work: isShutdown, isDragging, and IsBusy's
 * check for audio already playing. Menu, video and timer widgets are instantiated under one lazily
 * built overlay canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TorteDor.AppWindowUtility;

/// <summary>
/// キャラクター情報
/// </summary>
public class Character : MonoBehaviour
{
	#region // VARIABLE //

	[Header("インスタンス側で設定")]
	[SerializeField] private Transform cameraTarget = null;
	/// <summary>
	/// Despite its type, only its transform is used: UpdateCameraPos copies cameraTarget's height
	/// into it every frame.
	/// </summary>
	[SerializeField] private Camera cameraTransform = null;
	/// <summary>
	/// Rotated to standLightDir or sitLightDir by ChangeMotionState, either snapped or eased over
	/// 0.2 s.
	/// </summary>
	[SerializeField] private Transform directionalLight = null;
	/// <summary>
	/// Moved and scaled per posture by ChangeMotionState; EnableShadow toggles its GameObject.
	/// </summary>
	[SerializeField] private Transform shadowPlane = null;

	[Header("参照設定")]
	[SerializeField] private Transform neckTransform = null;
	[SerializeField] private GameObject mainMenuPrefab = null;
	[SerializeField] private GameObject randomVideoPrefab = null;
	[SerializeField] private GameObject timerWidgetPrefab = null;
	/// <summary>
	/// Startup, shutdown, idle and reaction states are looked up as
	/// "&lt;animationState&gt;_&lt;name&gt;", for example "Stand_" plus the name. Posture states
	/// use the bare enum name.
	/// </summary>
	[SerializeField] private Animator animator = null;

	[Header("アニメーション")]
	[SerializeField] private SkinnedMeshRenderer skinnedMesh = null;
	[SerializeField] private string[] reactionAnimationNames = null;
	[SerializeField] private string[] idleAnimationNames = null;
	[SerializeField] private string startupAnimationName;
	[SerializeField] private string shutdownAnimationName;
	/// <summary>
	/// Played without the posture prefix when a drag starts; an empty value skips the drag motion.
	/// </summary>
	[SerializeField] private string dragAnimationName;
	
	[Header("ボイス")]
	[SerializeField] private AudioClip[] signalVoiceClips = null;
	[SerializeField] private AudioClip[] randomVoices = null;
	/// <summary>
	/// These dated lists only add extra candidates to the random-voice pool in PlayRandomVoice when
	/// today matches an entry.
	/// </summary>
	[SerializeField] private VoiceDayOfWeek[] voiceDayOfWeeks = null;
	[SerializeField] private VoiceHour[] voiceHours = null;
	[SerializeField] private VoiceDay[] voiceDays = null;
	[SerializeField] private VoiceMonth[] voiceMonths = null;
	[SerializeField] private VoiceDate[] voiceDates = null;
	[SerializeField] private VoiceBirthday[] voiceBirthdays = null;
	[SerializeField] private AudioClip[] shutdownVoices = null;
	/// <summary>
	/// Startup, shutdown, video and timer clips are each picked uniformly at random from their own
	/// array.
	/// </summary>
	[SerializeField] private AudioClip[] startUpVoices = null;
	[SerializeField] private AudioClip[] videoVoices = null;
	[SerializeField] private AudioClip[] timerVoices = null;

	[Header("口パク")]
	[SerializeField] private string talkBlendShapeName;
	/// <summary>
	/// Multiplied by deltaTime to form the Lerp factor that smooths the mouth weight toward the
	/// current loudness.
	/// </summary>
	[SerializeField] private float talkBlendShapeSpeed = 20.0f;
	/// <summary>
	/// Scales the mean absolute sample value into the 0–100 blend shape range before clamping.
	/// </summary>
	[SerializeField] private float talkBlendShapeSensitivity = 2000.0f;

	[Header("瞬き")]
	[SerializeField] private string blinkBlendShapeName;
	/// <summary>
	/// Weight units per second, and its sign encodes direction: positive closes, negative opens. At
	/// 2000, going from 0 to 100 takes 0.05 s.
	/// </summary>
	[SerializeField] private float blinkSpeed = 2000.0f;
	[SerializeField] private float blinkIntervalMin = 0.5f;
	[SerializeField] private float blinkIntervalMax = 10.0f;

	[Header("表情変更")]
	[SerializeField] private string[] facialBlendShapeName = null;
	/// <summary>
	/// Weight units per second; 500 fades a facial shape fully in or out in 0.2 s. The sign is
	/// flipped to fade out.
	/// </summary>
	[SerializeField] private float facialSpeed = 500.0f;
	/// <summary>
	/// How long a facial shape is held at full weight once faded in.
	/// </summary>
	[SerializeField] private float facialTimeMin = 3.0f;
	[SerializeField] private float facialTimeMax = 10.0f;
	/// <summary>
	/// Delay between the end of one facial expression and the start of the next.
	/// </summary>
	[SerializeField] private float randomFacialIntervalMin = 20.0f;
	[SerializeField] private float randomFacialIntervalMax = 50.0f;

	/// <summary>
	/// Seconds over which DoStartUp raises window opacity from 0 to full; used as a divisor.
	/// </summary>
	[SerializeField] private float satrtupFadeTime = 1.0f;
	/// <summary>
	/// Seconds between starting the shutdown motion and calling Application.Quit.
	/// </summary>
	[SerializeField] private float shutdownWaitTime = 5.0f;

	[Header("待機モーション間隔")]
	[SerializeField] private float idoleAnimationIntervalMin = 30.0f;
	[SerializeField] private float idoleAnimationIntervalMax = 120.0f;

	[Header("待機ボイス間隔")]
	[SerializeField] private float randomVoiceIntervalMin = 30.0f;
	[SerializeField] private float randomVoiceIntervalMax = 120.0f;

	[Header("ランダム動画間隔")]
	[SerializeField] private float randomVideoIntervalMin = 300.0f;
	[SerializeField] private float randomVideoIntervalMax = 600.0f;
	/// <summary>
	/// Seconds after creation at which AutoCloseRandomVideo closes the video widget.
	/// </summary>
	[SerializeField] private float randomVideoAutoCloseTime = 30.0f;
	
	[Header("ランダム首振り間隔")]
	[SerializeField] private float randomDirectionNeckIntervalMin = 30.0f;
	[SerializeField] private float randomDirectionNeckIntervalMax = 120.0f;
	/// <summary>
	/// How long each random glance is held before the next glance or the end of the sequence.
	/// </summary>
	[SerializeField] private float randomDirectionNeckTimeMin = 1.0f;
	[SerializeField] private float randomDirectionNeckTimeMax = 3.0f;

	[Header("影")]
	[SerializeField] private Vector3 sitShadowPosition = new Vector3(0, 0.05f, 0);
	[SerializeField] private Vector3 sitShadowScale = new Vector3(0.9f, 0.9f, 0.9f);
	[SerializeField] private Vector3 standLightDir = new Vector3(0, 0, 0);
	[SerializeField] private Vector3 sitLightDir = new Vector3(0, 0, 0);

	[Header("首の回転速度")]
	[SerializeField] private float neckRotationSpeed = 8.0f;
	/// <summary>
	/// The rotation applied to the neck last frame. UpdateNeck eases from this rather than from the
	/// Animator's freshly written pose.
	/// </summary>
	private Quaternion lastNeckRotation = Quaternion.identity;

	[Header("マウスオーバーカ—ソル")]
	[SerializeField] private Texture2D mouseOverCursorTexture = null;
	[SerializeField] private Vector2 mouseOverCursorHotspot = Vector2.zero;
	[SerializeField] private CursorMode mouseOverCursorMode = CursorMode.Auto;
	/// <summary>
	/// A null texture passed to Cursor.SetCursor restores the system cursor.
	/// </summary>
	private Texture2D defaultCursorTexture = null;
	private Vector2 defaultCursorHotspot = Vector2.zero;
	private CursorMode defaultCursorMode = CursorMode.Auto;
	/// <summary>
	/// Quaternion.identity acts as "no target": UpdateNeck replaces it with the neck's current
	/// animated rotation, so the head follows the animation.
	/// </summary>
	private Quaternion neckTarget = Quaternion.identity;
	/// <summary>
	/// Remembers the previous frame's hover result, so cursor changes happen only on entering or
	/// leaving the character.
	/// </summary>
	private bool isMouseOverCharacter = false;
	/// <summary>
	/// -1 when the named shape does not exist (GetBlendShapeIndex returns -1), which makes
	/// UpdateMouth skip.
	/// </summary>
	private int talkBlendShapeIndex = -1;
	/// <summary>
	/// Current eyelid weight in the 0–100 range.
	/// </summary>
	float blinkWeight = 0;
	float nextBlinkTime = 0;
	private int blinkBlendShapeIndex = -1;
	float facialWeight = 0;
	float nextRandomFacialTime = 0;
	/// <summary>
	/// Blend shape indexes matching facialBlendShapeName, in the same order; facialBlendShapeIndex
	/// holds the one in use.
	/// </summary>
	int[] facialBlendShapeIndexes = null;
	int facialBlendShapeIndex = -1;
	/// <summary>
	/// True from the start of a facial fade-in until its fade-out ends. It keeps the eyes open and
	/// blocks ChageFacial.
	/// </summary>
	bool isFacial = false;
	/// <summary>
	/// True during the hold and fade-out phases of a facial expression.
	/// </summary>
	bool isFacialWait = false;
	/// <summary>
	/// Set while DoRandomDirectionNeck runs a glance sequence. Mouse following pauses, and the neck
	/// turns at a quarter of the normal speed.
	/// </summary>
	bool isRandomDirectionNeck = false;
	/// <summary>
	/// Read by IsBusy and the neck routines; when true, it blocks new voices, neck following and
	/// random glances.
	/// </summary>
	private bool isProcessConversation = false;
	/// <summary>
	/// Start seeds it with the current hour, so no signal voice plays at launch; the next one comes
	/// at the next hour change.
	/// </summary>
	private int lastSignaledHour = -1;
	/// <summary>
	/// Updated only by UpdateDragMotion. Clicks, idle motions and neck turning are suppressed while
	/// it is set.
	/// </summary>
	private bool isDragging = false;
	/// <summary>
	/// Once set, mouse handling, dragging and every looping coroutine stop at their next check.
	/// </summary>
	private bool isShutdown = false;
	private AudioSource audioSource = null;

	/// <summary>
	/// Live widget instances, or null. Each is created on demand under the shared canvas.
	/// </summary>
	private GameObject mainMenu = null;
	private GameObject randomVideo = null;
	private GameObject timerWidget = null;
	private Canvas canvas = null;
	/// <summary>
	/// Cursor position from WinApi at left-button down, compared with later WinApi readings to tell
	/// a tap from a drag.
	/// </summary>
	private Vector2 mouseDownPos = Vector2.zero;
	/// <summary>
	/// True while a left press on the character is still a candidate tap; UpdateDragMotion does
	/// nothing during that time.
	/// </summary>
	private bool isMouseDown = false;
	/// <summary>
	/// Time.time at which the current random video should close.
	/// </summary>
	private float randomVideoTime = 0;

	/// <summary>
	/// Inspector-editable voice entries; each one whose condition matches today adds its clip once
	/// to the candidate pool.
	/// </summary>
	[Serializable]
	public class VoiceDayOfWeek
	{
		public AudioClip clip = null;
		/// <summary>
		/// A single day; list the clip again to cover several days.
		/// </summary>
		public DayOfWeek daysOfWeek;
	}

	[Serializable]
	public class VoiceHour
	{
		public AudioClip clip = null;
		/// <summary>
		/// Both values become DateTime hours, so they must be 0–23. The entry is used only when
		/// startHour ≥ 0 and endHour &gt; 0. An end earlier than the start wraps past midnight.
		/// </summary>
		public int startHour;
		public int endHour;
	}

	[Serializable]
	public class VoiceDay
	{
		public AudioClip clip = null;
		/// <summary>
		/// Day of the month; 0 or less disables the entry.
		/// </summary>
		public int Day;
	}

	[Serializable]
	public class VoiceDate
	{
		public AudioClip clip = null;
		/// <summary>
		/// EndMonth or EndDay of 0 or less makes the range a single day. An end before the start
		/// wraps over the new year.
		/// </summary>
		public int StartMonth;
		public int StartDay;
		public int EndMonth;
		public int EndDay;
	}

	[Serializable]
	public class VoiceBirthday
	{
		public AudioClip clip = null;
		/// <summary>
		/// Matches only when both month and day equal today's; either value at 0 or less disables
		/// the entry.
		/// </summary>
		public int Month;
		public int Day;
	}

	[Serializable]
	public class VoiceMonth
	{
		public AudioClip clip = null;
		/// <summary>
		/// Inclusive month numbers; a start above the end wraps over the new year.
		/// </summary>
		public int StartMonth;
		public int EndMonth;
	}

	/// <summary>
	/// Current posture. It also serves as the prefix for most Animator state names.
	/// </summary>
	public AnimationState animationState { get; private set; }
	#endregion

	#region // PROPERTY //
	/// <summary>
	/// 動作中か
	/// </summary>
	public bool isPlayingAnimation
	{
		// True during any layer-0 transition, or whenever the current state is not the bare
		// posture state. In Stand, "Stand_Wave" counts as playing and "Stand" does not.
		get
		{
			if (animator.IsInTransition(0))
			{
				return true;
			}

			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			return !stateInfo.IsName(animationState.ToString());
		}
	}
	#endregion


	/// <summary>
	/// 初期化
	/// </summary>
	private void Start()
	{
		// Settings are read once here; later changes to scale or volume are not picked up by this
		// method.
		AppSettings appSettings = SaveManager.instance.settings;
		transform.localScale = Vector3.one * appSettings.scale;

		// AudioSource取得.
		audioSource = gameObject.GetComponent<AudioSource>();
		// Reuses an AudioSource already on the object and adds one only when none exists.
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}

		// 音量.
		audioSource.volume = appSettings.volume;

		// 口パクBlendShapeのIndex取得.
		talkBlendShapeIndex = skinnedMesh.sharedMesh.GetBlendShapeIndex(talkBlendShapeName);

		// 瞬きBlendShapeのIndex取得.
		blinkBlendShapeIndex = skinnedMesh.sharedMesh.GetBlendShapeIndex(blinkBlendShapeName);

		// 表情BlendShapeのnIndex取得
		if (facialBlendShapeName != null && facialBlendShapeName.Length > 0)
		{
			// Maps names to indexes in order; a missing name yields -1 in its slot.
			facialBlendShapeIndexes = new int[facialBlendShapeName.Length];
			for (int n = 0; n < facialBlendShapeName.Length; n++)
			{
				facialBlendShapeIndexes[n] = skinnedMesh.sharedMesh.GetBlendShapeIndex(facialBlendShapeName[n]);
			}
			// Chooses the first facial shape, so UpdateRandomFacial has a target before its first
			// fade-in.
			facialBlendShapeIndex = facialBlendShapeIndexes[UnityEngine.Random.Range(0, facialBlendShapeIndexes.Length)];
		}
		
		// 次の表情変更までの時間計算
		nextRandomFacialTime = Time.time + UnityEngine.Random.Range(randomFacialIntervalMin, randomFacialIntervalMax);

		// 次の瞬きまでの時間計算.
		nextBlinkTime = Time.time + UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax);

		// 起動ボイス
		if (startUpVoices != null && startUpVoices.Length > 0)
		{
			// While this plays, IsBusy is true, so random, video and signal voices wait or are
			// skipped.
			AudioClip voice = startUpVoices[UnityEngine.Random.Range(0, startUpVoices.Length)];
			audioSource.clip = voice;
			audioSource.Play();
		}

		// モーション初期化
		ChangeMotionState(appSettings.animationState, false);
		// The posture call just above sets animationState without fading, and DoStartUp next uses
		// it as the startup state prefix, so the order matters.
		EnableShadow(appSettings.shadowEnabled);

		// スタンド起動アニメーション
		StartCoroutine(DoStartUp());

		// 首の初期化
		if (neckTransform != null)
		{
			// Seeds the Slerp start, so the first UpdateNeck eases from the real pose instead of
			// identity.
			lastNeckRotation = neckTransform.rotation;
		}

		// ランダムボイス再生処理
		StartCoroutine(DoPlayRandomVoiceCoroutine());

		// ランダム待機アニメーション処理開始
		StartCoroutine(DoPlayRandomIdleAnimation());

		// ランダム動画.
		StartCoroutine(DoRandomVideo());

		// ランダム首振り.
		StartCoroutine(DoRandomDirectionNeck());

		// 時報初期化.
		DateTime now = DateTime.Now;
		// Matching the current hour makes DoTimeSignal wait for the next hour change.
		lastSignaledHour = now.Hour;
		StartCoroutine(DoTimeSignal());

		// A null texture means SetDefaultCursor restores the system cursor.
		defaultCursorTexture = null;
		defaultCursorHotspot = Vector2.zero;
		defaultCursorMode = CursorMode.Auto;
	}


	/// <summary>
	/// CheckMouseOver runs first: a left press it records sets isMouseDown, and UpdateDragMotion
	/// then returns until that press becomes a drag or a tap.
	/// </summary>
	private void Update()
	{
		CheckMouseOver();
		UpdateCameraPos();
		AutoCloseRandomVideo();
		UpdateDragMotion();
	}


	/// <summary>
	/// The neck and blend shapes are written after the Animator has posed the model, so these
	/// overrides are not overwritten in the same frame.
	/// </summary>
	private void LateUpdate()
	{
		UpdateNeckDirection();
		UpdateNeck();
		UpdateMouth();
		UpdateBlink();
		UpdateRandomFacial();
	}


	/// <summary>
	/// 他の動作中であるか
	/// </summary>
	/// <returns></returns>
	private bool IsBusy()
	{
		// アニメーション再生中は完了するまで再生するべきだと思うため，isPlayingAnimationのチェックは行わない
		return audioSource.isPlaying || isProcessConversation;
	}


	/// <summary>
	/// モーション変更
	/// </summary>
	/// <returns></returns>
	private IEnumerator DoStartUp()
	{
		// 起動開始
		animator.CrossFade(animationState + "_" + startupAnimationName, 0);

		// 起動開始
		float alpha = 0; // 現在のアルファ値
		// Real time ignores Time.timeScale, so the fade length does not depend on it.
		float start_time = Time.realtimeSinceStartup; // 開始時刻
		while (alpha < 1)
		{
			// 時間経過取得
			float now_time = Time.realtimeSinceStartup; // 現在時刻
			float diff = now_time - start_time; // 差分
			// With the default 1 s fade, 0.5 s in gives alpha 0.5 and a window opacity byte of
			// 127.
			alpha = diff / satrtupFadeTime;

			// アルファ値反映
			SetAlpha(Mathf.Clamp01(alpha));	// アルファ値

			yield return null;
		}
		// Guarantees full opacity once the loop has exited.
		SetAlpha(1.0f);
	}

	// アルファ値の変更
	private void SetAlpha(float alpha)
	{
		// Maps 0–1 to a 0–255 byte; the cast truncates, so 0.5 becomes 127.
		AppWindowUtility.SetWindowOpacity((byte)(alpha * 255));
	}

	// シャットダウンアニメーション再生
	public void PlayShutdownAnimation()
	{
		// Video and timer close first; DoPlayShutdownAnimation closes the menu after setting
		// isShutdown.
		CloseRandomVideo();
		CloseTimerWidget();
		StartCoroutine(DoPlayShutdownAnimation());
	}


	/// <summary>
	/// シャットダウンアニメーション再生
	/// </summary>
	/// <returns></returns>
	private IEnumerator DoPlayShutdownAnimation()
	{
		// シャットダウン中
		isShutdown = true;
		// isShutdown is already set, so CheckMouseOver stops reopening or reacting to clicks from
		// this point.
		CloseMainMenu(); // メニューを先に破棄してしまう

		// シャットダウンアニメーション再生でゆっくりと消える
		animator.CrossFade(animationState + "_" + shutdownAnimationName, 0.25f);

		// シャットダウンボイスの再生
		if (shutdownVoices != null && shutdownVoices.Length > 0)
		{
			int index = UnityEngine.Random.Range(0, shutdownVoices.Length);
			audioSource.clip = shutdownVoices[index];
			audioSource.Play();
		}

		// Scaled time, so the delay stretches if Time.timeScale is lowered.
		yield return new WaitForSeconds(shutdownWaitTime);

		// ゆっくりと消したあとアプリを終了
		Application.Quit();
	}


	/// <summary>
	/// キャラクター状態変更.
	/// </summary>
	/// <param name="state">変更する状態</param>
	/// <param name="is_fade">モーション変更にフェードを入れるか</param>
	public void ChangeMotionState(AnimationState state, bool is_fade)
	{
		// 状態ごとに分ける.
		animationState = state;
		// Both branches pick the Animator state by the bare enum name and then either ease the
		// shadow and light over 0.2 s or snap them. Any other value only updates animationState.
		switch (state)
		{
			// スタンド.
			case AnimationState.Stand:
				if (is_fade)
				{
					animator.CrossFade(AnimationState.Stand.ToString(), 0.1f);
				}
				else
				{
					animator.Play(AnimationState.Stand.ToString());
				}

				if (is_fade)
				{
					StartCoroutine(DoChangePlanePosition(new Vector3(0, 0, 0), Vector3.one, standLightDir, 0.2f));
				}
				else
				{
					shadowPlane.localPosition = new Vector3(0, 0, 0);
					shadowPlane.localScale = Vector3.one;
					directionalLight.eulerAngles = standLightDir;
				}
				break;

			// シット.
			case AnimationState.Sit:
				if (is_fade)
				{
					animator.CrossFade(AnimationState.Sit.ToString(), 0.1f);
				}
				else
				{
					animator.Play(AnimationState.Sit.ToString());
				}

				if (is_fade)
				{
					StartCoroutine(DoChangePlanePosition(sitShadowPosition, sitShadowScale, sitLightDir, 0.2f));
				}
				else
				{
					shadowPlane.localPosition = sitShadowPosition;
					shadowPlane.localScale = sitShadowScale;
					directionalLight.eulerAngles = sitLightDir;
				}
				break;
		}
	}


	/// <summary>
	/// 影位置と大きさを指定スケールまで徐々に変更する.
	/// </summary>
	IEnumerator DoChangePlanePosition(Vector3 position, Vector3 scale, Vector3 light_dir, float duration)
	{
		// Captures starting values, so the ease runs from wherever the shadow and light currently
		// are.
		Vector3 start_pos = shadowPlane.localPosition;
		Vector3 start_scale = shadowPlane.localScale;
		Quaternion start_light_rot = Quaternion.Euler(directionalLight.eulerAngles);
		Quaternion to_light_rot = Quaternion.Euler(light_dir);

		float time = 0.0f;
		while (time < duration)
		{
			time += Time.deltaTime;

			// The weight can pass 1 on the last frame; Vector3.Lerp and Quaternion.Lerp clamp it
			// to 1.
			float weight = time / duration;

			shadowPlane.localPosition = Vector3.Lerp(start_pos, position, weight);
			shadowPlane.localScale = Vector3.Lerp(start_scale, scale, weight);
			directionalLight.localRotation = Quaternion.Lerp(start_light_rot, to_light_rot, weight);

			yield return null;
		}

		// フレーム処理回数の都合で時間が持った場合，処理を繰り返さないように．
		shadowPlane.localPosition = position;
		// The end values are assigned exactly, since the loop's last frame may stop just short of
		// or past the target.
		shadowPlane.localScale = scale;
		directionalLight.eulerAngles = light_dir;
	}

	/// <summary>
	/// 影の有効化.
	/// </summary>
	public void EnableShadow(bool enable)
	{
		// A missing shadow plane is tolerated here, although ChangeMotionState assigns it
		// directly.
		if (shadowPlane != null)
		{
			shadowPlane.gameObject.SetActive(enable);
		}
	}

	/// <summary>
	/// タイマーを再生成.
	/// </summary>
	public void CreateTimerWidget()
	{
		// Does nothing while a timer exists or when no prefab is assigned.
		if (timerWidget == null &&
			timerWidgetPrefab != null)
		{
			timerWidget = Instantiate(timerWidgetPrefab);

			// The canvas must exist before the widget is parented to it.
			CreateCanvas();

			// Passing false keeps the prefab's local layout instead of preserving its world
			// position.
			timerWidget.transform.SetParent(canvas.transform, false);

			TimerWindow timerWindow = timerWidget.GetComponent<TimerWindow>();
			// A prefab without TimerWindow is still parented but receives no Initialize call.
			timerWindow?.Initialize(this);
		}
	}

	/// <summary>
	/// タイマーを終了.
	/// </summary>
	private void CloseTimerWidget()
	{
		if (timerWidget != null)
		{
			Destroy(timerWidget);
			timerWidget = null;
		}
	}

	public void PlayTimerVoice()
	{
		// Runs as a coroutine, so the caller returns at once while the voice waits for silence.
		StartCoroutine(DoPlayTimerVoice());
	}

	private IEnumerator DoPlayTimerVoice()
	{
		// 会話が終わるまで待機
		while (IsBusy())
		{
			yield return null;
		}

		// The wait above can span a shutdown, so the flag is checked afterwards.
		if (isShutdown)
		{
			yield break;
		}

		if (timerVoices != null && timerVoices.Length > 0)
		{
			int index = UnityEngine.Random.Range(0, timerVoices.Length);
			audioSource.clip = timerVoices[index];
			audioSource.Play();
		}

		// A reaction motion is added only when the character is in its bare posture state.
		if (!isPlayingAnimation &&
			reactionAnimationNames != null && reactionAnimationNames.Length > 0)
		{
			int index = UnityEngine.Random.Range(0, reactionAnimationNames.Length);
			PlayAnimation(animationState + "_" + reactionAnimationNames[index]);
		}
	}

	/// <summary>
	/// キャラクターのマウスオーバー.
	/// </summary>
	private void CheckMouseOver()
	{
		// Checks run in order: shutdown, then widgets, then the character raycast. Each path ends
		// with ClickThrough set for this frame.
		if (isShutdown)
		{
			// シャットダウン中はマウスクリック判定しない.
			AppWindowUtility.ClickThrough = true;
			SetDefaultCursor();
			return;
		}            

		// ウィジェットのマウスオーバー確認.
		if (CheckMouseOverWidget())
		{
			// The widget check has already set ClickThrough to false, and hovering a widget ends
			// any character hover.
			SetDefaultCursor();
			isMouseOverCharacter = false;
			return;
		}

		// キャラクターのマウスオーバー確認.
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// Only the nearest collider is tested; if it is not tagged Character, the click falls
		// through.
		if (Physics.Raycast(ray, out hit))
		{
			// Tag判定.
			// @note GetComponentはIsなら重いけど，Tag比較ならそこまで重くないため．
			if (hit.collider.gameObject.CompareTag("Character"))
			{
				// マウスカーソル設定.
				AppWindowUtility.ClickThrough = false;
				// This call must come before isMouseOverCharacter becomes true, because it changes
				// the cursor only on entry.
				SetMouseOverCursor();
				isMouseOverCharacter = true;

				// While dragging, taps, menu and video clicks are all ignored.
				if (!isDragging)
				{
					// 左クリックダウン.
					if (!isMouseDown && Input.GetMouseButtonDown(0))
					{
						CloseMainMenu();

						// 左クリック開始座標設定.
						mouseDownPos = WinApi.GetWindowsMousePosition();
						isMouseDown = true;
					}

					// 左クリックアップ.
					if (isMouseDown)
					{
						// ドラック中.
						Vector2 mousePos = WinApi.GetWindowsMousePosition();
						float moveDistance = Vector2.Distance(mouseDownPos, mousePos);
						// Moving more than 5 units cancels the tap and lets UpdateDragMotion take
						// over. From (100,100), (104,103) is exactly 5 and stays a tap; (104,104)
						// is about 5.66 and cancels.
						if (moveDistance > 5f)
						{
							isMouseDown = false; // キャンセル
						}

						// タップ処理.
						else if (Input.GetMouseButtonUp(0))
						{
							CloseMainMenu();
							CloseRandomVideo();
							PlayTouchReaction();

							isMouseDown = false;
						}
					}

					// 右クリックダウン.
					if (Input.GetMouseButtonDown(1))
					{
						// メニュー開く.
						if (mainMenu == null)
						{
							CreateMainMenu();
						}

						// メニュー閉じる.
						else
						{
							CloseMainMenu();
						}
					}

					// 中クリックアップ.
					if (Input.GetMouseButtonUp(2))
					{
						CreateRandomVideo();
					}
				}
				// Skips the default-cursor reset below while the character is hovered.
				return;
			}

			// キャラクターがレイにヒットしなかった場合はクリック透過を有効化.
			AppWindowUtility.ClickThrough = true;
		}
		else
		{
			// オブジェクトがレイにヒットしなかった場合はクリック透過を有効化.
			AppWindowUtility.ClickThrough = true;
		}

		// マウスカーソル設定.
		SetDefaultCursor();
		isMouseOverCharacter = false;
	}

	/// <summary>
	/// マウスオーバー処理
	/// </summary>
	/// <param name="is_update_click_through"></param>
	private bool CheckMouseOver(GameObject obj, bool is_update_click_through = true)
	{
		// A null widget returns false and leaves ClickThrough untouched.
		if (obj != null)
		{
			RectTransform rectTransform = obj.GetComponent<RectTransform>();
			if (rectTransform != null &&
				canvas != null)
			{
				Vector2 screenPoint = Input.mousePosition;

				//直接スクリーン座標はとらずカメラを通して rect 上の screenPoint をとっている
				if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, canvas.worldCamera))
				{
					if (is_update_click_through)
					{
						AppWindowUtility.ClickThrough = false;
					}
					return true;
				}
				else
				{
					if (is_update_click_through)
					{
						AppWindowUtility.ClickThrough = true;
					}
				}
			}
			else
			{
				if (is_update_click_through)
				{
					AppWindowUtility.ClickThrough = true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// マウスオーバー処理
	/// </summary>
	private bool CheckMouseOverWidget()
	{
		// Short-circuits at the first hovered widget. If mainMenu is not hovered it sets
		// ClickThrough to true; if randomVideo is then hovered it sets it to false and timerWidget
		// is never checked.
		return CheckMouseOver(mainMenu) || CheckMouseOver(randomVideo) || CheckMouseOver(timerWidget);
	}

	/// <summary>
	/// 首が回せるか
	/// </summary>
	/// <returns></returns>
	private bool IsCanRotationNeck()
	{
		// 首があるか
		if (neckTransform == null)
		{
			return false;
		}

		// ドラッグ中か
		if (isDragging)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// 首の回転向き更新.
	/// </summary>
	private void UpdateNeckDirection()
	{
		// During a random glance or conversation the existing target is kept, so mouse following
		// pauses.
		if (!IsCanRotationNeck() || isRandomDirectionNeck || isProcessConversation)
		{
			return;
		}

		if (SaveManager.instance.settings.mouseFollowEnabled)
		{
			Vector3 screenPos = Input.mousePosition;
			// Uses the camera-to-neck depth along z, so the mouse maps to a point in the neck's
			// plane.
			screenPos.z = Mathf.Abs(Camera.main.transform.position.z - neckTransform.position.z);
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);

			// Clamps and stores the direction as neckTarget; UpdateNeck applies it.
			RotationNeck(worldPos);
		}
		else
		{
			// 前を向く
			neckTarget = Quaternion.identity;
		}
	}

	/// <summary>
	/// 首の回転更新.
	/// </summary>
	private void UpdateNeck()
	{
		// 首がなければ処理しない.
		if (IsCanRotationNeck())
		{
			// マウスオーバー未設定.
			if (neckTarget == Quaternion.identity)
			{
				// With no target, the neck eases toward the Animator's own pose.
				neckTarget = neckTransform.rotation;
			}

			// Random glances turn at a quarter speed: 8 becomes 2.
			float speed_adj = isRandomDirectionNeck ? neckRotationSpeed * 0.25f : neckRotationSpeed;
			// With t = deltaTime × speed, a 60 fps frame at speed 8 covers about 13% of the
			// remaining angle, giving an exponential ease-in toward the target.
			neckTransform.rotation = Quaternion.Slerp(lastNeckRotation, neckTarget, Time.deltaTime * speed_adj);
		}

		// 首の角度の記録.
		if (neckTransform != null)
		{
			// Recorded even when rotation is disabled, so turning resumes from the current pose
			// rather than from a stale one.
			lastNeckRotation = neckTransform.rotation;
		}
	}

	private IEnumerator DoRandomDirectionNeck()
	{
		while (true)
		{
			// 次の実行まで待機
			float wait_time = UnityEngine.Random.Range(randomDirectionNeckIntervalMin, randomDirectionNeckIntervalMax);
			// Scaled-time wait of 30–120 s with the defaults.
			yield return new WaitForSeconds(wait_time);

			// 首振り中
			isRandomDirectionNeck = true;

			// この間はマウス追従しない
			int count = UnityEngine.Random.Range(1, 3);
			// Random.Range with integer bounds excludes the maximum, so count is 1 or 2 glances.
			for (int n = 0; n < count; n++)
			{
				// A shutdown, a drag or a conversation ends the sequence early.
				if (isShutdown || isDragging || isProcessConversation)
				{
					break;
				}

				// 座標を決めて首の向き設定.
				float x = UnityEngine.Random.Range(-1.0f, 1.0f);
				float y = UnityEngine.Random.Range(-0.5f, 0.5f);
				// x and y are random offsets at unit depth. After normalizing, they give
				// directions up to 45° sideways and about 27° up or down.
				Vector3 worldPos = new Vector3(x, y, 1.0f);

				// A distance of 3 exceeds the 2.0 threshold, so glances get the full 20° limit.
				RotationNeck(worldPos.normalized, 3.0f);

				float next_time = UnityEngine.Random.Range(randomDirectionNeckTimeMin, randomDirectionNeckTimeMax);

				// しばらく首を振る
				yield return new WaitForSeconds(next_time);
			}

			// 首振り終わる
			isRandomDirectionNeck = false;
		}
	}

	/// <summary>
	/// 向きを指定して首を向き設定.
	/// </summary>
	/// <param name="direction">向きベクトル.</param>
	/// <param name="distance">対象距離 制限角度算出に使用.</param>
	private void RotationNeck(Vector3 direction, float distance)
	{
		// 体の向きを取得
		Vector3 forward = this.transform.forward;

		// 距離に応じて制限角度を変更
		float min_neck_angle = 1;
		// The limit grows with distance: neck_angle = Lerp(1, 20, clamp01(d / 2)), so d = 1 gives
		// 10.5° and d ≥ 2 gives 20°.
		float max_neck_angle = 20;
		float distance_threshold = 2.0f; // 閾値を調整
		float neck_angle = Mathf.Lerp(min_neck_angle, max_neck_angle, Mathf.Clamp01(distance / distance_threshold));

		// 体の向きから左右に制限角度内に収める
		float angle = Vector3.Angle(forward, direction);
		// A nearly straight-ahead direction clears the target, so the animation's own pose is
		// used.
		if (angle < 0.01f)
		{
			neckTarget = Quaternion.identity;
			return;
		}
		if (angle > neck_angle)
		{
			// Turns forward by the limit angle toward the target, about the axis perpendicular to
			// both. A target 45° off with a 20° limit becomes 20° toward it.
			direction = Quaternion.AngleAxis(neck_angle, Vector3.Cross(forward, direction)) * forward;
		}

		// 首の向きを記録
		neckTarget = Quaternion.LookRotation(direction, Vector3.up);
	}


	/// <summary>
	/// マウス座標を指定して首を向き設定.
	/// </summary>
	/// <param name="world_position">マウスのワールド位置.</param>
	private void RotationNeck(Vector3 world_position)
	{
		// Distance is measured from the neck, so pointing near the head gives a small turning
		// limit.
		Vector3 direction = (world_position - neckTransform.position).normalized;
		float distance = Vector3.Distance(neckTransform.position, world_position);
		RotationNeck(direction, distance);
	}

	/// <summary>
	/// アプリケーションの有効化.
	/// </summary>
	/// <param name="hasFocus">フォーカスを得たか</param>
	private void OnApplicationFocus(bool hasFocus)
	{
		// 非アクティブになった場合
		if (!hasFocus)
		{
			// メニューを閉じる.
			if (mainMenu != null)
			{
				// Losing focus closes an open menu and restores ClickThrough, since the menu no
				// longer holds the pointer.
				CloseMainMenu();
				AppWindowUtility.ClickThrough = true;
			}
		}
	}


	/// <summary>
	/// ランダムアイドルモーション処理.
	/// </summary>
	private IEnumerator DoPlayRandomIdleAnimation()
	{
		while (true)
		{
			// インターバル時間後にアニメーション再生.
			float next_time = UnityEngine.Random.Range(idoleAnimationIntervalMin, idoleAnimationIntervalMax);

			// Each cycle waits 30–120 s with the defaults before trying a motion.
			yield return new WaitForSeconds(next_time);

			if (isShutdown)
			{
				yield break;
			}

			// ドラッグ中はモーション再生しない.
			if (isDragging)
			{
				// Skipped cycles still wait a full interval before the next attempt.
				continue;
			}

			// アニメーションが含まれている場合は処理をスキップ.
			if (isPlayingAnimation)
			{
				// Motions and transitions already under way are never interrupted.
				continue;
			}

			// 未設定はスキップ.
			if (idleAnimationNames == null)
			{
				continue;
			}
			else if (idleAnimationNames.Length == 0)
			{
				continue;
			}

			// 表情ランダム変更
			if (UnityEngine.Random.Range(0f, 1.0f) < 0.5f)
			{
				// Half of the idle motions also trigger an expression, unless one is already
				// showing.
				ChageFacial();
			}

			// ランダムにモーションを再生.
			int index = UnityEngine.Random.Range(0, idleAnimationNames.Length);
			// The posture prefix picks the matching variant, for example "Sit_" plus the name.
			PlayAnimation(animationState + "_" + idleAnimationNames[index]);
		}
	}


	/// <summary>
	/// ランダムで音声を再生する.
	/// </summary>
	private IEnumerator DoPlayRandomVoiceCoroutine()
	{
		while (true)
		{
			if (!SaveManager.instance.settings.idleVoiceEnabled)
			{
				// When disabled, the setting is rechecked every 100 s, so enabling it can take
				// that long plus one interval to take effect.
				yield return new WaitForSeconds(100f);
				continue;
			}

			// インターバル時間後にボイス再生.
			float next_time = UnityEngine.Random.Range(randomVoiceIntervalMin, randomVoiceIntervalMax);

			// After the wait, PlayRandomVoice skips silently if a clip is already playing.
			yield return new WaitForSeconds(next_time);

			if (isShutdown)
			{
				yield break;
			}

			// ボイス再生.
			PlayRandomVoice();
		}
	}

	/// <summary>
	/// ランダム動画.
	/// </summary>
	private IEnumerator DoRandomVideo()
	{
		while (true)
		{
			// インターバル時間後に動画表示.
			float next_time = UnityEngine.Random.Range(randomVideoIntervalMin, randomVideoIntervalMax);

			// Waits 300–600 s with the defaults.
			yield return new WaitForSeconds(next_time);

			if (isShutdown)
			{
				yield break;
			}

			// 設定が無効な場合はスキップ.
			if (!SaveManager.instance.settings.randomVideoEnabled)
			{
				// The setting is checked after the wait, so turning it off stops the next video.
				continue;
			}

			// Does nothing while a video is tracked.
			CreateRandomVideo();
		}
	}

	/// <summary>
	/// 時報.
	/// </summary>
	private IEnumerator DoTimeSignal()
	{
		while (true)
		{
			if (!SaveManager.instance.settings.signalVoiceEnabled)
			{
				// When disabled, the setting is rechecked every second.
				yield return new WaitForSeconds(1);
				continue;
			}

			if (isShutdown)
			{
				yield break;
			}

			DateTime now = DateTime.Now;
			// Checked every 10 s, so a signal can start up to 10 s after the hour, plus any time
			// spent waiting for silence.
			if (now.Hour != lastSignaledHour)
			{
				// Updated before waiting, so the same hour cannot trigger twice.
				lastSignaledHour = now.Hour;

				// 会話が終わるまで待機
				while (IsBusy())
				{
					yield return null;
				}

				// At 15:00 this plays signalVoiceClips[15], which needs at least 16 entries.
				if (signalVoiceClips != null && signalVoiceClips.Length > lastSignaledHour)
				{
					audioSource.clip = signalVoiceClips[lastSignaledHour];
					audioSource.Play();
				}
			}

			yield return new WaitForSeconds(10);
		}
	}

	/// <summary>
	/// モーション再生.
	/// </summary>
	private void PlayAnimation(string name)
	{
		// Ensures a motion or transition already under way finishes first.
		if (isPlayingAnimation)
		{
			return;
		}

		// A 0.25 s cross-fade from the current state.
		animator.CrossFade(name, 0.25f);
	}

	/// <summary>
	/// タッチリアクション再生.
	/// </summary>
	private void PlayTouchReaction()
	{
		// The voice comes first and is skipped if one is playing; the facial change and motion are
		// decided separately.
		PlayRandomVoice();

		// リアクション時に表情変更
		if (UnityEngine.Random.Range(0f, 1.0f) < 0.5f)
		{
			ChageFacial();
		}

		if (isPlayingAnimation)
		{
			return;
		}

		// 未設定はスキップ.
		if (reactionAnimationNames == null || reactionAnimationNames.Length == 0)
		{
			return;
		}

		// ランダムにリアクションアニメーション再生.
		int index = UnityEngine.Random.Range(0, reactionAnimationNames.Length);
		PlayAnimation(animationState + "_" + reactionAnimationNames[index]);
	}

	/// <summary>
	/// UIレイヤー更新.
	/// </summary>
	private void CreateCanvas()
	{
		// Created once and shared by the menu, video and timer widgets.
		if (canvas == null)
		{
			GameObject canvasObj = new GameObject("CharacterCanvas");
			canvas = canvasObj.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;

			// Scale
			canvasObj.AddComponent<CanvasScaler>();

			// Raycast
			canvasObj.AddComponent<GraphicRaycaster>();
		}
	}

	/// <summary>
	/// メインメニューを開く
	/// </summary>
	private void CreateMainMenu()
	{
		// The menu and video never show together: this closes the video, and CreateRandomVideo
		// closes the menu.
		if (mainMenu == null)
		{
			CloseRandomVideo();

			// Instantiated at the root, then reparented to the canvas below.
			mainMenu = Instantiate(mainMenuPrefab);

			CreateCanvas();

			mainMenu.transform.SetParent(canvas.transform, false);

			// A prefab without MainMenu still opens but receives no Initialize call.
			MainMenu mainMenuWidget = mainMenu.GetComponent<MainMenu>();
			if (mainMenuWidget != null)
			{
				mainMenuWidget.Initialize(this);
			}
		}
	}

	/// <summary>
	/// メインメニューを閉じる
	/// </summary>
	private void CloseMainMenu()
	{
		if (mainMenu != null)
		{
			Destroy(mainMenu);
			mainMenu = null;
		}
	}

	/// <summary>
	/// ランダムな動画を再生
	/// </summary>
	private void CreateRandomVideo()
	{
		// Does nothing while a video is tracked or when no prefab is assigned.
		if (randomVideo == null &&
			randomVideoPrefab != null)
		{
			CloseMainMenu();

			randomVideo = Instantiate(randomVideoPrefab);

			CreateCanvas();

			randomVideo.transform.SetParent(canvas.transform, false);

			// サムネイル表示後にセリフを再生.
			RandomVideo randomVideoWidget = randomVideo.GetComponent<RandomVideo>();
			// PlayVideoVoice is passed as the callback. Without a RandomVideo component, no
			// thumbnail loads and no voice plays.
			randomVideoWidget?.LoadThumbnail(PlayVideoVoice);

			// Sets the auto-close deadline: creation time plus 30 s with the default.
			randomVideoTime = Time.time + randomVideoAutoCloseTime;
		}
	}

	/// <summary>
	/// ランダムな動画を閉じる
	/// </summary>
	private void CloseRandomVideo()
	{
		// Destroys immediately, with no close animation, unlike AutoCloseRandomVideo.
		if (randomVideo != null)
		{
			Destroy(randomVideo);
			randomVideo = null;
		}
	}

	/// <summary>
	/// ランダムな動画を自動で閉じる
	/// </summary>
	private void AutoCloseRandomVideo()
	{
		// まだランダム動画生成してない.
		if (randomVideo == null)
		{
			// Returns early when there is nothing to close.
			return;
		}

		// クローズ判定に達してなければ終了.
		if (Time.time < randomVideoTime)
		{
			// Time.time is scaled time, matching the deadline set in CreateRandomVideo.
			return;
		}

		// ランダム動画再生中のクローズアニメ再生.
		RandomVideo randomVideo_widget = randomVideo.GetComponent<RandomVideo>();
		// Asks the widget to play its close animation.
		randomVideo_widget?.PlayCloseAnimation();

		// 再生が閉じられたので，生成した動画はもういらない.
		randomVideo = null;
	}

	/// <summary>
	/// 動画に対するセリフの再生.
	/// </summary>
	private void PlayVideoVoice()
	{
		// 会話中は再生しない
		if (IsBusy())
		{
			// The video voice is dropped rather than queued when audio is busy.
			return;
		}

		// ボイス再生.
		if (videoVoices != null && videoVoices.Length > 0)
		{
			int voice_index = UnityEngine.Random.Range(0, videoVoices.Length);
			audioSource.clip = videoVoices[voice_index];
			audioSource.Play();
		}
	}

	/// <summary>
	/// ランダム音声再生.
	/// </summary>
	private void PlayRandomVoice()
	{
		// Dropped rather than queued while a clip plays, so taps during speech produce no voice.
		if (IsBusy())
		{
			return; // 会話中は再生しない
		}

		// Every matching dated entry adds one candidate, and the final pick is uniform. With 10
		// random voices and a matching birthday clip, the birthday clip has a 1 in 11 chance.
		List<AudioClip> voices = new List<AudioClip>();
		DateTime nowTime = DateTime.Now;

		// ランダムボイス設定.
		voices.AddRange(randomVoices);

		// 曜日別ボイス設定.
		foreach (VoiceDayOfWeek voiceDayOfWeek in voiceDayOfWeeks)
		{
			// Entries without a clip are ignored in every list below.
			if (voiceDayOfWeek.clip == null)
			{
				continue;
			}

			// 曜日が一致する場合は候補に追加
			if (nowTime.DayOfWeek == voiceDayOfWeek.daysOfWeek)
			{
				voices.Add(voiceDayOfWeek.clip);
			}
		}

		// 時刻別ボイス抽選.
		foreach (VoiceHour voiceHour in voiceHours)
		{
			if (voiceHour.clip == null)
			{
				continue;
			}

			// An endHour of 0 disables the entry, so a range cannot end exactly at midnight.
			if (voiceHour.startHour >= 0 && voiceHour.endHour > 0)
			{
				// 開始と終了時間
				DateTime start = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, voiceHour.startHour, 0, 0);
				DateTime end = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, voiceHour.endHour, 0, 0);

				// 終了時間が開始時間より前の場合、日をまたぐ範囲とする（たとえば「22:00 ～ 01:00」）
				if (end < start)
				{
					// 日付が変わった後なら開始を前日に、それ以外は終了を翌日にする
					if (nowTime <= end)
					{
						// For 22–1 at 00:30, the end (01:00 today) precedes the start and now ≤
						// end, so the start moves to 22:00 yesterday and the time matches. At
						// 23:00, the end moves to 01:00 tomorrow instead.
						start = start.AddDays(-1);
					}
					else
					{
						end = end.AddDays(1);
					}
				}

				// 指定日の範囲内にあるかを確認
				if (nowTime >= start && nowTime <= end)
				{
					// The end is inclusive, so exactly endHour:00 still matches.
					voices.Add(voiceHour.clip);
				}
			}
		}

		// 指定した日のボイス抽選.
		foreach (VoiceDay voiceDay in voiceDays)
		{
			if (voiceDay.clip == null)
			{
				continue;
			}

			// Compared with today's day of the month in any month.
			if (voiceDay.Day > 0)
			{
				// 指定日と現在日付を比較
				if (nowTime.Day == voiceDay.Day)
				{
					voices.Add(voiceDay.clip);
				}
			}
		}

		// 指定した月の範囲.
		foreach (VoiceMonth voiceMonth in voiceMonths)
		{
			if (voiceMonth.clip == null)
			{
				continue;
			}

			// 年を越す場合の処理 (例: 12月 ～ 2月)
			if (voiceMonth.StartMonth <= voiceMonth.EndMonth)
			{
				// 同じ年内の範囲
				if (nowTime.Month >= voiceMonth.StartMonth && nowTime.Month <= voiceMonth.EndMonth)
				{
					// Inclusive on both ends: 3–5 covers March, April and May.
					voices.Add(voiceMonth.clip);
				}
			}
			else
			{
				// 年が変わる範囲 (例: 12月 ～ 2月)
				if (nowTime.Month >= voiceMonth.StartMonth || nowTime.Month <= voiceMonth.EndMonth)
				{
					// Start 12, end 2 covers December, January and February.
					voices.Add(voiceMonth.clip);
				}
			}
		}

		// 指定した月日の範囲.
		foreach (VoiceDate voiceDate in voiceDates)
		{
			if (voiceDate.clip == null)
			{
				continue;
			}

			// Entries need a positive start month and day; DateTime throws if a month is outside
			// 1–12.
			if (voiceDate.StartMonth > 0 && voiceDate.StartDay > 0)
			{
				// 開始と終了日を今年の日付に設定
				// A day this year lacks, as 29 February outside leap years, becomes the month's last day.
				DateTime voiceStart = new DateTime(nowTime.Year, voiceDate.StartMonth, Math.Min(voiceDate.StartDay, DateTime.DaysInMonth(nowTime.Year, voiceDate.StartMonth)));
				DateTime voiceEnd = (voiceDate.EndMonth > 0 && voiceDate.EndDay > 0)
					? new DateTime(nowTime.Year, voiceDate.EndMonth, Math.Min(voiceDate.EndDay, DateTime.DaysInMonth(nowTime.Year, voiceDate.EndMonth)))
					: voiceStart; // 終了日が設定されていない場合、開始日と同じ

				// 終了日付が開始日付より前の場合、年を越える範囲として処理
				if (voiceEnd < voiceStart)
				{
					// 年が明けた後なら開始日を前年に、それ以外は終了日を翌年に変更
					if (nowTime.Date <= voiceEnd)
					{
						// For 20 December to 5 January, on 3 January the start moves to last
						// year's 20 December, so today falls inside the range.
						voiceStart = voiceStart.AddYears(-1);
					}
					else
					{
						// On 25 December, the end moves to next year's 5 January instead.
						voiceEnd = voiceEnd.AddYears(1);
					}
				}

				// 今日が範囲内（終了日の終わりまで）にあるか確認
				if (nowTime.Date >= voiceStart && nowTime.Date <= voiceEnd)
				{
					// Compares dates only, so the whole end day counts.
					voices.Add(voiceDate.clip);
				}
			}
		}

		// 誕生日ボイス抽選
		foreach (VoiceBirthday voiceBirthday in voiceBirthdays)
		{
			if (voiceBirthday.clip == null)
			{
				continue;
			}

			if (voiceBirthday.Month > 0 && voiceBirthday.Day > 0)
			{
				// 現在の月と日が一致するか確認
				if (nowTime.Month == voiceBirthday.Month && nowTime.Day == voiceBirthday.Day)
				{
					// Matches every year on that month and day.
					voices.Add(voiceBirthday.clip);
				}
			}
		}

		// 指定の音声をランダム再生.
		if (voices.Count > 0)
		{
			// Uniform pick over the whole pool, including duplicate clips.
			int index = UnityEngine.Random.Range(0, voices.Count);
			audioSource.clip = voices[index];
			audioSource.Play();
		}
	}

	#region // LIPSYNC //

	/// <summary>
	/// カメラの座標更新.
	/// </summary>
	private void UpdateCameraPos()
	{
		// カメラの座標を取得し、高さのみ変更
		Vector3 cameraPos = cameraTransform.transform.position;
		// Only the height follows the target; x and z stay where they are.
		cameraPos.y = cameraTarget.position.y;

		// 高さを変更したポジションに設定
		cameraTransform.transform.position = cameraPos;
	}

	/// <summary>
	/// 口パク処理.
	/// </summary>
	private void UpdateMouth()
	{
		// No mouth shape means no lip sync.
		if (talkBlendShapeIndex < 0)
		{
			return;
		}

		// The volume > 0 check also guards the division below.
		if (audioSource.isPlaying && audioSource.volume > 0)
		{
			// 音声の出力を配列に取得
			float[] samples = new float[256];
			// 256 samples from channel 0 of the current output, taken each frame.
			audioSource.GetOutputData(samples, 0);

			// 平均音量を計算
			float sum = 0f;
			for (int n = 0; n < samples.Length; n++)
			{
				sum += Mathf.Abs(samples[n]);
			}
			// A mean absolute sample of 0.02 at sensitivity 2000 gives 40. At volume 0.5, the next
			// line raises it to 80 before clamping to 100.
			float averageVolume = (sum / samples.Length) * talkBlendShapeSensitivity;

			// 音量感度を現在のボリュームで調整
			averageVolume /= audioSource.volume;

			// 平均音量を基にブレンドシェイプのウェイトを更新
			currentMouthWeight = Mathf.Lerp(currentMouthWeight, Mathf.Clamp(averageVolume, 0, 100), Time.deltaTime * talkBlendShapeSpeed);

			// ブレンドシェイプのウェイトを設定
			skinnedMesh.SetBlendShapeWeight(talkBlendShapeIndex, currentMouthWeight);
		}
		else
		{
			// 音声が再生されていない場合はウェイトを0に戻す
			skinnedMesh.SetBlendShapeWeight(talkBlendShapeIndex, 0f);
		}
	}

	/// <summary>
	/// Smoothed mouth weight kept between frames, so the mouth eases instead of flickering.
	/// </summary>
	private float currentMouthWeight = 0f;

	/// <summary>
	/// 瞬き処理.
	/// </summary>
	private void UpdateBlink()
	{
		// While an expression shows, the eyes are forced open and the blink is reset to its
		// closing direction.
		if (isFacial)
		{
			blinkWeight = 0;
			blinkSpeed = MathF.Abs(blinkSpeed);
			skinnedMesh.SetBlendShapeWeight(blinkBlendShapeIndex, 0);
			return;
		}

		// 瞬き制御.
		if (Time.time >= nextBlinkTime)
		{
			// At 2000 per second and 60 fps, each frame adds about 33, so the eyes close in 3
			// frames and reopen in 3.
			blinkWeight += blinkSpeed * Time.deltaTime;
			blinkWeight = Mathf.Clamp(blinkWeight, 0f, 100f);

			// 目を閉じた後
			if (blinkWeight >= 100f)
			{
				// Reverses direction at full close. Time.time stays past nextBlinkTime, so the
				// next frames open the eyes.
				blinkSpeed *= -1;
			}

			// 目を開けた後
			if (blinkWeight <= 0f)
			{
				// Fully open again: this resets the direction and schedules the next blink 0.5–10
				// s ahead.
				blinkWeight = 0;
				blinkSpeed = MathF.Abs(blinkSpeed);
				nextBlinkTime = Time.time + UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax);
			}
		}

		// Written every frame so the Animator cannot leave a stale eyelid weight.
		skinnedMesh.SetBlendShapeWeight(blinkBlendShapeIndex, blinkWeight);
	}

	/// <summary>
	/// 表情BlendShape.
	/// </summary>
	private void UpdateRandomFacial()
	{
		// Without facial shapes, expressions and ChageFacial do nothing.
		if (facialBlendShapeIndexes == null || facialBlendShapeIndexes.Length == 0)
		{
			return;
		}

		// The waiting branch holds the shape until nextRandomFacialTime, then fades it out;
		// facialSpeed is negative here.
		if (isFacialWait)
		{
			if (Time.time >= nextRandomFacialTime)
			{
				facialWeight += facialSpeed * Time.deltaTime;
				facialWeight = Mathf.Clamp(facialWeight, 0f, 100f);

				// 表情フェードアウト後にフラグをリセット.
				if (facialWeight <= 0)
				{
					facialWeight = 0;
					facialSpeed = MathF.Abs(facialSpeed);

					// 瞬きを再開.
					isFacial = false;
					isFacialWait = false;
					nextRandomFacialTime = Time.time + UnityEngine.Random.Range(randomFacialIntervalMin, randomFacialIntervalMax);
					// A new shape is chosen only once the weight reaches 0, so the switch never
					// shows.
					facialBlendShapeIndex = facialBlendShapeIndexes[UnityEngine.Random.Range(0, facialBlendShapeIndexes.Length)];
				}
			}
		}
		else
		{
			// 表情が出る時間.
			if (Time.time >= nextRandomFacialTime)
			{
				// 表情フェードイン.
				isFacial = true;
				// The fade-in phase starts at nextRandomFacialTime; isFacial now pauses blinking.
				facialWeight += facialSpeed * Time.deltaTime;
				facialWeight = Mathf.Clamp(facialWeight, 0f, 100f);

				// 表情フェードイン.
				if (facialWeight >= 100f)
				{
					// 表情継続.
					isFacialWait = true;
					// Reaching 100 flips the speed and schedules the fade-out start 3–10 s ahead
					// with the defaults.
					facialSpeed *= -1;
					float waitFacialTime = UnityEngine.Random.Range(facialTimeMin, facialTimeMax);
					nextRandomFacialTime = Time.time + waitFacialTime;
				}
			}
		}

		// Written every frame, including the hold, to keep the Animator from resetting it.
		skinnedMesh.SetBlendShapeWeight(facialBlendShapeIndex, facialWeight);
	}

	/// <summary>
	/// 表情変更.
	/// </summary>
	/// <param name="shape_index">変更したいindex. 指定がなければランダム.</param>
	private void ChageFacial(int shape_index = -1)
	{
		// Does nothing without facial shapes.
		if (facialBlendShapeIndexes == null || facialBlendShapeIndexes.Length == 0)
		{
			return;
		}

		// 表情変更中はランダム変更をキャンセル.
		if (isFacial)
		{
			// An expression already under way is left to finish.
			return;
		}

		// A given shape_index is used directly as a blend shape index. Setting the next time to
		// now makes UpdateRandomFacial begin the fade-in on its next run.
		if (shape_index >= 0)
		{
			facialBlendShapeIndex = shape_index;
		}

		// 次の表情変更.
		nextRandomFacialTime = Time.time;
	}

	#endregion

	/// <summary>
	/// ドラッグ処理の更新.
	/// </summary>
	private void UpdateDragMotion()
	{
		if (animationState == AnimationState.Sit)
		{
			// Dragging is only possible in the Stand posture.
			return; // シット状態ではさわれない
		}

		if (isShutdown)
		{
			return;
		}

		if (!SaveManager.instance.settings.moveAnimationEnabled)
		{
			return;
		}
		
		// クリック判定中はドラッグしない.
		if (isMouseDown)
		{
			// A pending tap blocks dragging until CheckMouseOver cancels it by movement or
			// completes it on release.
			return;
		}

		// メニュー操作中はドラッグしない.
		if (mainMenu)
		{
			// Unity's object-to-bool conversion is false for a destroyed menu as well as a null
			// one.
			return;
		}

		// タッチ判定.
		bool isHit = false;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// Same Character-tag raycast as CheckMouseOver.
		if (Physics.Raycast(ray, out hit))
		{
			// Tag判定.
			// @note GetComponentはIsなら重いけど，Tag比較ならそこまで重くないため．
			if (hit.collider.gameObject.CompareTag("Character"))
			{
				isHit = true;
			}
		}

		// 更新前記録.
		bool is_dragging_last = isDragging;

		// タイマーウィジェット上の場合はドラックしない.
		bool is_mouse_over_widget = CheckMouseOver(timerWidget, false);

		// キャラクターに接触しているか.
		bool is_dragging;
		// A drag continues while the left button is held, even if the pointer leaves the
		// character. Starting a drag requires a hit on the character and no hover over the timer
		// widget. On release, the state is reapplied with a fade to return to the posture.
		if ((isDragging || isHit) && Input.GetMouseButton(0))
		{
			// キャラクターに触れて，マウス左クリックで移動.
			is_dragging = is_mouse_over_widget == false || isDragging == true;
		}
		else
		{
			is_dragging = false;
		}

		// ドラッグ開始（またはドラッグ中）
		if (is_dragging && !is_dragging_last)
		{
			if (!string.IsNullOrEmpty(dragAnimationName))
			{
				// Cross-faded without the posture prefix.
				animator.CrossFade(dragAnimationName, 0.1f);
			}
		}

		// ドラッグ終了
		if (!is_dragging && is_dragging_last)
		{
			// 状態を再反映し，ドラック前の状態に戻す.
			ChangeMotionState(animationState, true);
		}

		// ドラッグ状態記録.
		isDragging = is_dragging;
	}

#region // CURSOR //

	/// <summary>
	/// マウスカーソル更新.
	/// </summary>
	private void SetMouseOverCursor()
	{
		// マウスカーソル設定.
		if (mouseOverCursorTexture != null)
		{
			// マウスオーバー開始時のみ設定する.
			if (!isMouseOverCharacter)
			{
				// Set only on entry, because CheckMouseOver sets isMouseOverCharacter right after
				// this call.
				Cursor.SetCursor(mouseOverCursorTexture, mouseOverCursorHotspot, mouseOverCursorMode);
			}
		}
	}

	/// <summary>
	/// マウスカーソルリセット.
	/// </summary>
	private void SetDefaultCursor()
	{
		// マウスカーソル設定.
		if (isMouseOverCharacter)
		{
			// Restored only when leaving the character, so widget hovers do not reset the cursor
			// every frame.
			Cursor.SetCursor(defaultCursorTexture, defaultCursorHotspot, defaultCursorMode);
		}
	}

#endregion
}
