/*
 * Plays registered AnimationClips on a character Animator through a PlayableGraph that holds one
 * clip, and builds a simple preview background around it. Public methods called from a scene UI
 * change shared state such as graph, clipPlayable, currentClip and isPaused, then report the
 * result through the C# events. Every PlayClip call first tears down the previous graph, restores
 * the blend-shape weights it overrode and turns back on the pose components it had switched off.
 * It then switches those components off again on the current target and builds a new graph; Stop,
 * OnDisable and character switches run the same restore steps. Update polls the background fields
 * and handles the clip's end, and LateUpdate writes the baked facial blend shapes again after the
 * animation output has set the pose. The background is either a floor plane with a line grid or an
 * instance of a dome prefab that uses its own material copies, which OnDestroy destroys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using SELSAREL;
using SELSAREL.FX;


/// <summary>
/// Scene UI に表示するプレビューモーションです。
/// このリストに登録したAnimationClipのみをボタン表示します。
/// </summary>
[DisallowMultipleComponent]
public class AnimationPreviewManager : MonoBehaviour
{
    /// <summary>
    /// Only entries with a non-null Motion count toward ValidMotionCount; entries with
    /// DisableSelection still count there but are skipped by PlayClip(int) and
    /// FindFirstValidMotionIndex.
    /// </summary>
    [Header("Preview Motions")]
    [Tooltip("Only motions registered here are shown in the scene UI.")]
    public PreviewMotion[] previewMotions = Array.Empty<PreviewMotion>();

    /// <summary>
    /// When targetAnimator is left empty, ResolveAnimator fills it from characterRoot's children
    /// or, failing that, from any Animator in the scene.
    /// </summary>
    [Header("Animator")]
    public Animator targetAnimator;
    /// <summary>
    /// When left empty, ResolveAnimator looks it up by the GameObject name "CharacterRoot"; its
    /// rotation is the one CacheInitialRotation stores and ResetCharacterRotation restores.
    /// </summary>
    public Transform characterRoot;
    public bool playFirstClipOnStart = false;

    /// <summary>
    /// SetPlaybackSpeed clamps this to at least 0.01, so pausing is done through isPaused and a
    /// playable speed of 0, never through this field.
    /// </summary>
    [Header("Playback")]
    public float playbackSpeed = 1f;
    /// <summary>
    /// Read by Update only when the playable time reaches the clip length, so changing it mid-clip
    /// takes effect at the clip's end.
    /// </summary>
    public bool loopPlayback = true;
    /// <summary>
    /// Written only by UpdateStatus, which raises StatusChanged with the same text; an empty string
    /// means there is nothing to report.
    /// </summary>
    public string StatusMessage { get; private set; } = "";

    [Header("Environment")]
    public bool createDefaultEnvironment = true;
    /// <summary>
    /// Besides the initial build, this also decides whether the grid may reappear when the dome
    /// background is switched off.
    /// </summary>
    public bool createGridOnStart = true;
    public bool createFloorOnStart = true;
    public Color floorColor = new Color(0.42f, 0.44f, 0.47f, 1f);
    public Color gridColor = new Color(0.82f, 0.86f, 0.90f, 0.45f);
    /// <summary>
    /// Half of this value, but at least 1, is the number of lines on each side of the origin per
    /// axis; see CreateGrid.
    /// </summary>
    public int gridLineCount = 24;
    public float gridSpacing = 1f;

    [Header("RifleGirl Dome Background")]
    [Tooltip("ONでRifleGirl_Scene風のドーム背景、OFFで現在の床＋グリッド背景を使用します。")]
    [InspectorName("ドーム背景を使用")]
    public bool useRifleGirlDomeBackground = true;
    /// <summary>
    /// Instantiated at most once at a time; the instance's renderers get copied materials, so color
    /// changes are written only to those copies.
    /// </summary>
    [Tooltip("CombatGirlsCharacterPack/RifleGirlで使用されているDome Prefabです。元Prefabは変更しません。")]
    [InspectorName("RifleGirl Dome Prefab")]
    public GameObject rifleGirlDomePrefab;
    [Tooltip("ドームのグラデーションテクスチャへ乗算する色です。Play中の変更にも反映されます。")]
    [InspectorName("ドーム背景色")]
    public Color rifleGirlDomeColor = new Color(0.5783197f, 0.6448772f, 0.7169812f, 1f);

    /// <summary>
    /// Carries the text built by RaiseClipChanged: CurrentClipName, with " (Paused)" appended while
    /// a clip is paused.
    /// </summary>
    public event Action<string> CurrentClipChanged;
    public event Action<float> PlaybackSpeedChanged;
    public event Action<bool> LoopPlaybackChanged;
    public event Action<bool> GridVisibilityChanged;
    public event Action<string> StatusChanged;
    /// <summary>
    /// Material copies made for the dome instance; ApplyRifleGirlDomeColor writes to them and
    /// OnDestroy destroys them.
    /// </summary>
    private readonly List<Material> rifleGirlDomeMaterials = new List<Material>();
    /// <summary>
    /// The grid visibility last requested; it is kept while the dome hides the grid, so
    /// IsGridVisible can report it and switching the dome off can restore it.
    /// </summary>
    private bool gridVisibleBeforeDome = true;

    private Quaternion initialCharacterRotation = Quaternion.identity;
    /// <summary>
    /// A default PlayableGraph is invalid until PlayClip creates one, so every method here checks
    /// IsValid before touching graph or clipPlayable.
    /// </summary>
    private PlayableGraph graph;
    private AnimationClipPlayable clipPlayable;
    private AnimationClip currentClip;
    private PreviewMotion currentMotionEntry;
    private string currentMotionDisplayName;
    /// <summary>
    /// Set both by Pause and by Update when a non-looping clip reaches its end; the playable's
    /// speed is 0 while it is true.
    /// </summary>
    private bool isPaused;
    private GameObject floorObject;
    private GameObject gridRoot;
    private GameObject rifleGirlDomeObject;
    /// <summary>
    /// These three fields let RefreshEnvironmentStyle act only on its first call and when the dome
    /// toggle or dome color actually changes.
    /// </summary>
    private bool environmentStyleInitialized;
    private bool previousUseRifleGirlDomeBackground;
    private Color previousRifleGirlDomeColor;
    /// <summary>
    /// Keeps the missing-prefab warning to one log line until a prefab is instantiated, which
    /// resets it.
    /// </summary>
    private bool warnedMissingRifleGirlDomePrefab;
    /// <summary>
    /// The objects changed by IsolatePreviewPoseModifiers and their earlier settings, kept so
    /// RestorePreviewPoseModifiers writes them back to the same objects even after targetAnimator
    /// has been replaced.
    /// </summary>
    private Animator isolatedAnimator;
    private AnimatorUpdateMode previousAnimatorUpdateMode;
    private bool previousAnimatorApplyRootMotion;
    private JUCharacterController isolatedCharacterController;
    private bool previousInverseKinematics;
    private JUFootPlacement isolatedFootPlacement;
    private bool previousFootPlacementEnabled;
    private BodyLeanInert isolatedBodyLean;
    private bool previousBodyLeanEnabled;
    /// <summary>
    /// Guards RestorePreviewPoseModifiers so the stored earlier values are written back only once
    /// for each isolation.
    /// </summary>
    private bool hasIsolatedPreviewPose;
    /// <summary>
    /// Blend-shape overrides for the current motion, filled by PrepareFacialExpression and emptied
    /// by RestoreActiveBlendShapes.
    /// </summary>
    private readonly List<ActiveBlendShape> activeBlendShapes = new List<ActiveBlendShape>();

    /// <summary>
    /// One baked blend-shape target: an empty RendererObjectName means every skinned renderer that
    /// has the shape, otherwise only the first renderer whose object name matches, ignoring case
    /// and surrounding spaces.
    /// </summary>
    [Serializable]
    public class PreviewBlendShapeSetting
    {
        public string RendererObjectName;
        public string BlendShapeName;
        [Range(0f, 100f)]
        public float Weight = 100f;
    }

    /// <summary>
    /// A registered preview entry; at play time only BakedFacialExpressionBlendShapes is applied,
    /// through PrepareFacialExpression, and the expression clip itself is not placed on the graph.
    /// </summary>
    [Serializable]
    public class PreviewMotion
    {
        [Tooltip("Name shown in the animation list.")]
        public string DisplayName;

        [Tooltip("Animation Clip played when this entry is selected.")]
        public AnimationClip Motion;

        [Tooltip("ONにすると、このモーションは一覧に表示されたままボタンを押せなくなります。体験版での機能制限に使用します。")]
        [InspectorName("体験版で選択不可")]
        public bool DisableSelection;
        [Tooltip("このモーションの再生中に適用する表情AnimationClipです。Ahe1～16などのBlendShapeクリップを設定できます。")]
        [InspectorName("表情 Animation Clip")]
        public AnimationClip FacialExpressionClip;
        [HideInInspector]
        public AnimationClip BakedFacialExpressionSource;
        [HideInInspector]
        public List<PreviewBlendShapeSetting> BakedFacialExpressionBlendShapes = new List<PreviewBlendShapeSetting>();

        public string GetDisplayName()
        {
            // Fallback order: DisplayName if it has any non-space character, then the clip's asset
            // name, then a fixed placeholder when no clip is set.
            if (!string.IsNullOrWhiteSpace(DisplayName)) return DisplayName;
            return Motion != null ? Motion.name : "Missing Motion";
        }
    }

    /// <summary>
    /// One overridden weight: ApplyActiveBlendShapes writes TargetWeight to Renderer at Index, and
    /// RestoreActiveBlendShapes writes OriginalWeight back.
    /// </summary>
    private struct ActiveBlendShape
    {
        public SkinnedMeshRenderer Renderer;
        public int Index;
        public float OriginalWeight;
        public float TargetWeight;
    }

    /// <summary>UIに公開する現在クリップ名</summary>
    public string CurrentClipName
    {
        // Uses the display name stored by PlayClip, falling back to the clip's asset name when
        // that is empty.
        get
        {
            if (currentClip == null) return "None";
            return string.IsNullOrEmpty(currentMotionDisplayName) ? currentClip.name : currentMotionDisplayName;
        }
    }

    /// <summary>現在再生中のAnimationClip。</summary>
    public AnimationClip CurrentClip => currentClip;

    /// <summary>現在Pause中かどうか</summary>
    public bool IsPaused => isPaused;

    /// <summary>Loop再生が有効かどうか</summary>
    public bool LoopPlayback => loopPlayback;

    /// <summary>Groundグリッドが表示されているかどうか</summary>
    public bool IsGridVisible => !useRifleGirlDomeBackground ? gridRoot != null && gridRoot.activeSelf : gridVisibleBeforeDome;

    /// <summary>
    /// ResolveAnimator runs before CacheInitialRotation because the rotation falls back to the
    /// Animator's transform when characterRoot is unset; floor and grid are built before
    /// RefreshEnvironmentStyle so it can hide them when the dome is on.
    /// </summary>
    private void Awake()
    {
        ResolveAnimator();
        CacheInitialRotation();

        if (createDefaultEnvironment)
        {
            CreateEnvironmentIfNeeded();
        }

        RefreshEnvironmentStyle();
        // Passes the inspector value through the 0.01 minimum and raises PlaybackSpeedChanged; no
        // graph exists yet, so nothing else changes.
        SetPlaybackSpeed(playbackSpeed);
        UpdateStatus();
    }

    private void Start()
    {
        int firstIndex = FindFirstValidMotionIndex();
        if (playFirstClipOnStart && firstIndex >= 0)
        {
            PlayClip(firstIndex);
        }
        else
        {
            // Without autoplay, listeners still receive the initial "None" clip name.
            RaiseClipChanged();
        }
    }

    private void Update()
    {
        // Runs before the playback checks so background changes apply even while paused or with no
        // clip.
        RefreshEnvironmentStyle();

        if (!graph.IsValid() || currentClip == null || isPaused) return;
        // A zero-length clip would pass the end check on every frame, so it is left running
        // without loop handling.
        if (currentClip.length <= 0f) return;

        // Example: a 2 s clip at speed 1.5 reaches GetTime 2.0 after about 1.33 s of game time at
        // time scale 1; until then this returns.
        if (clipPlayable.GetTime() < currentClip.length) return;

        if (loopPlayback)
        {
            // Graph再構築しない。PlayableのTimeだけ戻す。
            clipPlayable.SetTime(0.0);
            // Evaluate(0) writes the rewound pose in this frame instead of waiting for the next
            // graph update; any time past the clip end is dropped rather than carried into the
            // next loop.
            graph.Evaluate(0f);
        }
        else
        {
            // 終了フレームに留める。Graphは破棄しない。
            clipPlayable.SetTime(currentClip.length);
            // With speed 0 and isPaused set, a later Resume restores the speed, but the time
            // already equals the length, so with loop still off the next Update stops here again,
            // and with loop on it restarts at 0.
            clipPlayable.SetSpeed(0.0);
            isPaused = true;
            graph.Evaluate(0f);
            // Listeners now see the clip name with the paused suffix.
            RaiseClipChanged();
        }
    }

    private void LateUpdate()
    {
        if (currentClip == null) return;

        // Run after the playable output and before rendering. Baked expressions can include
        // head movement, blink frames, and eyelid clips, so applying only at Play time would freeze them.
        ApplyActiveBlendShapes();
    }

    /// <summary>
    /// The graph is destroyed first so it no longer drives the pose, then weights and components
    /// return to their earlier values; re-enabling does not rebuild the graph, which needs Resume
    /// or PlayClip.
    /// </summary>
    private void OnDisable()
    {
        DestroyGraph();
        RestoreActiveBlendShapes();
        RestorePreviewPoseModifiers();
    }

    /// <summary>
    /// Destroys the material copies made by EnsureRifleGirlDomeBackground.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < rifleGirlDomeMaterials.Count; i++)
        {
            if (rifleGirlDomeMaterials[i] != null)
            {
                Destroy(rifleGirlDomeMaterials[i]);
            }
        }
        rifleGirlDomeMaterials.Clear();
    }

    /// <summary>
    /// Animator/Root/current clipの解決をやり直します。
    /// Scene UIのRefreshボタンから呼びます。
    /// </summary>
    public void RefreshSetup()
    {
        // ResolveAnimator keeps an already assigned Animator, so this finds a new one only when
        // targetAnimator is null; the current rotation also becomes the new reset target.
        ResolveAnimator();
        CacheInitialRotation();
        UpdateStatus();
        RaiseClipChanged();
    }

    /// <summary>
    /// CharacterRoot配下から現在操作対象のAnimatorを取り直します。
    /// 複数のキャラクターPrefabが存在する場合は、有効かつHumanoid Rigを優先します。
    /// </summary>
    public void RefreshCharacterReferences(bool preferActiveAnimator = true)
    {
        // Stopping first restores blend shapes, pose components and the default pose on the old
        // Animator before targetAnimator is replaced.
        Stop();

        if (preferActiveAnimator)
        {
            // includeInactive false limits the search to Animators on active objects; if none is
            // found, an existing target is kept.
            Animator candidate = FindAnimatorInCharacterRoot(includeInactive: false);
            if (candidate != null)
            {
                targetAnimator = candidate;
            }
            else if (targetAnimator == null)
            {
                ResolveAnimator();
            }
        }
        else
        {
            // Clearing forces ResolveAnimator to search again, this time including inactive
            // children and then the whole scene.
            targetAnimator = null;
            ResolveAnimator();
        }

        CacheInitialRotation();
        UpdateStatus();
        RaiseClipChanged();
    }

    private void ResolveAnimator()
    {
        if (targetAnimator != null) return;

        if (characterRoot == null)
        {
            // GameObject.Find returns only active objects, so an inactive object named
            // CharacterRoot is not picked up.
            GameObject rootObject = GameObject.Find("CharacterRoot");
            if (rootObject != null) characterRoot = rootObject.transform;
        }

        if (characterRoot != null)
            targetAnimator = FindAnimatorInCharacterRoot(includeInactive: true);

        if (targetAnimator == null)
            targetAnimator = FindObjectOfType<Animator>();
    }

    private void CacheInitialRotation()
    {
        if (characterRoot != null)
        {
            // Also called by RefreshSetup, RefreshCharacterReferences and SetTargetAnimator, so
            // the rotation at that moment becomes what ResetCharacterRotation restores.
            initialCharacterRotation = characterRoot.rotation;
        }
        else if (targetAnimator != null)
        {
            initialCharacterRotation = targetAnimator.transform.rotation;
        }
    }

    /// <summary>
    /// Animatorを明示的に差し替える時に使います。
    /// </summary>
    public void SetTargetAnimator(Animator animator)
    {
        Stop();
        targetAnimator = animator;
        // characterRoot is only defaulted, never overwritten, so an existing root is kept even
        // when the new Animator lies outside it.
        if (targetAnimator != null && characterRoot == null)
        {
            characterRoot = targetAnimator.transform;
        }
        CacheInitialRotation();
        UpdateStatus();
        RaiseClipChanged();
    }


    /// <summary>
    /// Root配下にHumanoid AvatarのAnimatorがあれば最優先で再生対象にします。
    /// 無効化されているキャラクターを誤って選択しないように、有効なものを優先します。
    /// </summary>
    private Animator FindAnimatorInCharacterRoot(bool includeInactive)
    {
        if (characterRoot == null) return null;

        Animator[] animators = characterRoot.GetComponentsInChildren<Animator>(includeInactive);
        if (animators == null || animators.Length == 0) return null;

        // Priority: the first active Animator with a valid human avatar, then the first active one
        // without (held in activeHuman), then the first human one even if inactive, then the first
        // non-null one; example: [inactive human A, active generic B] returns B.
        Animator activeHuman = null;
        Animator firstHuman = null;
        Animator fallback = null;
        foreach (Animator candidate in animators)
        {
            if (candidate == null) continue;
            if (fallback == null) fallback = candidate;

            bool hasHumanRig = candidate.avatar != null && candidate.avatar.isValid && candidate.avatar.isHuman;
            if (hasHumanRig && firstHuman == null) firstHuman = candidate;
            // Inactive candidates can still become firstHuman or fallback because those are
            // assigned before this check.
            if (!candidate.gameObject.activeInHierarchy) continue;

            if (hasHumanRig) return candidate;
            if (activeHuman == null) activeHuman = candidate;
        }

        return activeHuman ?? firstHuman ?? fallback;
    }


    /// <summary>UIボタン個数に使う、有効な登録モーション数</summary>
    public int ValidMotionCount
    {
        // Counts entries with a clip whether or not DisableSelection is set, so disabled entries
        // still count toward the button total.
        get
        {
            if (previewMotions == null) return 0;
            int count = 0;
            for (int i = 0; i < previewMotions.Length; i++)
            {
                if (previewMotions[i] != null && previewMotions[i].Motion != null) count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Returns -1 when nothing is selectable; callers treat a negative index as nothing to play.
    /// </summary>
    private int FindFirstValidMotionIndex()
    {
        if (previewMotions == null) return -1;
        for (int i = 0; i < previewMotions.Length; i++)
        {
            PreviewMotion entry = previewMotions[i];
            if (entry != null && entry.Motion != null && !entry.DisableSelection) return i;
        }
        return -1;
    }

    private string GetConfiguredDisplayName(AnimationClip clip)
    {
        if (clip == null || previewMotions == null) return clip != null ? clip.name : "None";
        for (int i = 0; i < previewMotions.Length; i++)
        {
            PreviewMotion entry = previewMotions[i];
            // Matching is by clip reference and the first entry wins, so when one clip is
            // registered twice the earlier entry's name and settings apply; GetConfiguredMotion
            // matches the same way.
            if (entry != null && entry.Motion == clip) return entry.GetDisplayName();
        }
        return clip.name;
    }

    /// <summary>
    /// Lets the clip-only PlayClip overload find the DisableSelection flag and baked expression of
    /// a registered clip.
    /// </summary>
    private PreviewMotion GetConfiguredMotion(AnimationClip clip)
    {
        if (clip == null || previewMotions == null) return null;
        for (int i = 0; i < previewMotions.Length; i++)
        {
            PreviewMotion entry = previewMotions[i];
            if (entry != null && entry.Motion == clip) return entry;
        }
        return null;
    }

    /// <summary>
    /// Preview Config用: CharacterRootまたはAnimator配下Rendererから範囲を作成
    /// </summary>
    public Bounds GetPreviewBounds()
    {
        Transform baseTransform = characterRoot != null ? characterRoot : (targetAnimator != null ? targetAnimator.transform : null);
        if (baseTransform == null)
        {
            // With no base transform the result is a 2-unit cube centered at (0, 1, 0).
            return new Bounds(Vector3.up, Vector3.one * 2f);
        }

        // true also returns renderers on inactive children; only each renderer's own enabled flag
        // filters them.
        Renderer[] renderers = baseTransform.GetComponentsInChildren<Renderer>(true);
        bool hasBounds = false;
        // This starting value is replaced, not merged, by the first enabled renderer, so the
        // result is not forced to contain the base position.
        Bounds bounds = new Bounds(baseTransform.position + Vector3.up, Vector3.one);
        foreach (Renderer renderer in renderers)
        {
            if (renderer == null || !renderer.enabled) continue;
            if (!hasBounds)
            {
                bounds = renderer.bounds;
                hasBounds = true;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }

        if (!hasBounds)
        {
            // With no enabled renderer, a 1x2x1 box centered one unit above the base stands in for
            // the character.
            bounds = new Bounds(baseTransform.position + Vector3.up, new Vector3(1f, 2f, 1f));
        }

        return bounds;
    }

    /// <summary>
    /// AnimationClipを再生します。
    /// この時点でしかGraph作り直しは行いません。
    /// </summary>
    public void PlayClip(AnimationClip clip)
    {
        // Looks up the registered display name and entry for the clip, so a clip whose entry has
        // DisableSelection is refused here as well.
        PlayClip(clip, GetConfiguredDisplayName(clip), GetConfiguredMotion(clip));
    }

    /// <summary>
    /// 表示名付きでAnimationClipを再生します。
    /// Scene UIボタンから使用します。
    /// </summary>
    private void PlayClip(AnimationClip clip, string displayName, PreviewMotion motionEntry)
    {
        // Checked before the null-clip test, so a disabled entry always reports the status
        // message.
        if (motionEntry != null && motionEntry.DisableSelection)
        {
            UpdateStatus("このモーションは体験版では選択できません。");
            return;
        }

        if (clip == null)
        {
            Debug.LogWarning("AnimationPreviewManager: AnimationClip is null.", this);
            return;
        }

        ResolveAnimator();
        if (targetAnimator == null)
        {
            UpdateStatus("Target Animator is not assigned. Put a character under CharacterRoot or assign Target Animator.");
            Debug.LogWarning("AnimationPreviewManager: Target Animator is not assigned.", this);
            return;
        }

        // Teardown comes before IsolatePreviewPoseModifiers so the stored earlier values are the
        // character's own settings, not ones left switched off by the last preview.
        DestroyGraph();
        RestoreActiveBlendShapes();
        RestorePreviewPoseModifiers();
        IsolatePreviewPoseModifiers(targetAnimator);

        graph = PlayableGraph.Create("Animation Preview Graph");
        // In GameTime mode the graph advances with scaled game time, so Time.timeScale also
        // affects preview speed and the time that Update compares against the clip length.
        graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        AnimationPlayableOutput output = AnimationPlayableOutput.Create(graph, "Animation", targetAnimator);
        clipPlayable = AnimationClipPlayable.Create(graph, clip);
        // Foot IK and playable IK are turned off on the clip so its own pose is shown; the
        // character's IK components were switched off separately above.
        clipPlayable.SetApplyFootIK(false);
        clipPlayable.SetApplyPlayableIK(false);
        clipPlayable.SetSpeed(playbackSpeed);

        output.SetSourcePlayable(clipPlayable);

        currentClip = clip;
        currentMotionEntry = motionEntry;
        currentMotionDisplayName = string.IsNullOrWhiteSpace(displayName) ? clip.name : displayName;
        isPaused = false;
        graph.Play();
        // Runs after currentMotionEntry is set and the graph has started; it records each shape's
        // current weight as its original before applying the new targets.
        PrepareFacialExpression(currentMotionEntry);

        UpdateStatus();
        RaiseClipChanged();
    }

    /// <summary>
    /// 登録済みPreviewMotionの番号を指定して再生します。
    /// </summary>
    public void PlayClip(int index)
    {
        // Out-of-range, empty or disabled entries are ignored without a status message, unlike the
        // clip overload, which reports disabled entries.
        if (previewMotions == null || index < 0 || index >= previewMotions.Length) return;
        PreviewMotion entry = previewMotions[index];
        if (entry == null || entry.Motion == null || entry.DisableSelection) return;
        PlayClip(entry.Motion, entry.GetDisplayName(), entry);
    }

    /// <summary>
    /// Refresh後に、現在クリップがあれば再生。なければ先頭の有効モーションを再生します。
    /// </summary>
    public void PlayCurrentOrFirst()
    {
        RefreshSetup();
        // The current clip restarts from time 0, since PlayClip always builds a new graph.
        if (currentClip != null && (currentMotionEntry == null || !currentMotionEntry.DisableSelection))
            PlayClip(currentClip, currentMotionDisplayName, currentMotionEntry);
        else
        {
            int firstIndex = FindFirstValidMotionIndex();
            if (firstIndex >= 0) PlayClip(firstIndex);
        }
    }

    /// <summary>
    /// 再生速度を0にして停止状態にします。
    /// 破棄しないので、PauseからResumeできます。
    /// </summary>
    public void Pause()
    {
        // Without a graph there is nothing to pause, and isPaused stays false.
        if (!graph.IsValid()) return;

        isPaused = true;
        clipPlayable.SetSpeed(0.0);
        RaiseClipChanged();
    }

    /// <summary>
    /// Pauseで止めたモーションを同じGraphからResumeします。
    /// Graphが無い場合は先頭モーションをPlayします。
    /// </summary>
    public void Resume()
    {
        // After Stop or before any playback the graph is invalid, so Resume replays the current
        // clip or, when Stop has cleared it, the first selectable entry.
        if (!graph.IsValid())
        {
            PlayCurrentOrFirst();
            return;
        }

        isPaused = false;
        clipPlayable.SetSpeed(playbackSpeed);
        RaiseClipChanged();
    }

    /// <summary>
    /// Pause中ならResume、再生中ならPauseします。
    /// </summary>
    public void TogglePause()
    {
        if (isPaused) Resume();
        else Pause();
    }

    /// <summary>
    /// 再生を止めて、Animatorを初期状態へ戻します。
    /// </summary>
    public void Stop()
    {
        // Same teardown order as in PlayClip, after which the clip state is cleared so
        // CurrentClipName reports "None".
        DestroyGraph();
        RestoreActiveBlendShapes();
        RestorePreviewPoseModifiers();
        currentClip = null;
        currentMotionEntry = null;
        currentMotionDisplayName = null;
        isPaused = false;

        if (targetAnimator != null)
        {
            // Rebind returns the Animator to its bound default values and Update(0) evaluates that
            // state at once, so the character leaves the last preview pose in this frame.
            targetAnimator.Rebind();
            targetAnimator.Update(0f);
        }

        RaiseClipChanged();
    }

    /// <summary>
    /// 再生速度を変更します。
    /// Pause中は次のResume時に反映されます。
    /// </summary>
    public void SetPlaybackSpeed(float speed)
    {
        // Example: SetPlaybackSpeed(0) or SetPlaybackSpeed(-2) stores 0.01; SetPlaybackSpeed(2)
        // stores 2.
        playbackSpeed = Mathf.Max(0.01f, speed);

        // While paused the playable keeps speed 0 and Resume applies the stored value.
        if (graph.IsValid() && !isPaused)
        {
            clipPlayable.SetSpeed(playbackSpeed);
        }

        PlaybackSpeedChanged?.Invoke(playbackSpeed);
    }

    /// <summary>
    /// Loop再生のON/OFFを変更します。
    /// </summary>
    public void SetLoopPlayback(bool enabled)
    {
        // Only the flag changes; Update reads it the next time the clip reaches its end.
        loopPlayback = enabled;
        LoopPlaybackChanged?.Invoke(loopPlayback);
    }

    /// <summary>
    /// Loop再生のON/OFFを切り替えます。
    /// </summary>
    public void ToggleLoopPlayback()
    {
        SetLoopPlayback(!loopPlayback);
    }

    /// <summary>
    /// CharacterRootの向きを開始時の角度へ戻します。
    /// 既定のプレビュー向きに戻したい時に使用します。
    /// </summary>
    public void ResetCharacterRotation()
    {
        if (characterRoot != null)
        {
            characterRoot.rotation = initialCharacterRotation;
        }
        else if (targetAnimator != null)
        {
            targetAnimator.transform.rotation = initialCharacterRotation;
        }
    }

    /// <summary>
    /// Groundグリッドの表示状態を切り替えます。
    /// Scene UIのGridボタンから呼ばれます。
    /// </summary>
    public void SetGridVisible(bool visible)
    {
        // The request is stored even while the dome hides the grid, so switching the dome off
        // later can show it again.
        gridVisibleBeforeDome = visible;

        // The grid is built only on a show request; hiding a grid that was never built just
        // records the choice.
        if (gridRoot == null && visible)
        {
            CreateGrid();
        }

        if (gridRoot != null)
        {
            gridRoot.SetActive(visible && !useRifleGirlDomeBackground);
        }

        // Listeners get the requested value, which can differ from gridRoot.activeSelf while the
        // dome is on.
        GridVisibilityChanged?.Invoke(visible);
    }

    /// <summary>
    /// Groundグリッドの表示状態を反転します。
    /// </summary>
    public void ToggleGrid()
    {
        // While the dome is on, IsGridVisible reports the stored request, so this flips that
        // request rather than the hidden object.
        SetGridVisible(!IsGridVisible);
    }

    private void DestroyGraph()
    {
        if (graph.IsValid())
        {
            graph.Destroy();
        }
    }

    private void PrepareFacialExpression(PreviewMotion entry)
    {
        RestoreActiveBlendShapes();
        // An entry without baked shapes, or no entry, leaves the previous weights restored and
        // nothing new applied.
        if (entry == null ||
            entry.BakedFacialExpressionBlendShapes == null ||
            entry.BakedFacialExpressionBlendShapes.Count == 0)
        {
            return;
        }

        // The search starts at the Animator when both exist, so renderers outside the Animator's
        // hierarchy are not considered.
        Transform root = targetAnimator != null ? targetAnimator.transform : characterRoot;
        if (root == null) return;

        SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for (int i = 0; i < entry.BakedFacialExpressionBlendShapes.Count; i++)
        {
            PreviewBlendShapeSetting setting = entry.BakedFacialExpressionBlendShapes[i];
            if (setting == null || string.IsNullOrWhiteSpace(setting.BlendShapeName)) continue;

            for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
            {
                SkinnedMeshRenderer candidate = renderers[rendererIndex];
                if (candidate == null || candidate.sharedMesh == null) continue;
                if (!string.IsNullOrWhiteSpace(setting.RendererObjectName) &&
                    !string.Equals(candidate.gameObject.name, setting.RendererObjectName.Trim(), StringComparison.OrdinalIgnoreCase)) continue;

                // The shape name is trimmed before the lookup; a renderer without that shape is
                // skipped.
                int blendShapeIndex = candidate.sharedMesh.GetBlendShapeIndex(setting.BlendShapeName.Trim());
                if (blendShapeIndex < 0) continue;

                // OriginalWeight is read before ApplyActiveBlendShapes runs at the end, so two
                // settings on the same shape both record the untouched weight, and the later
                // setting's TargetWeight is the one left applied.
                activeBlendShapes.Add(new ActiveBlendShape
                {
                    Renderer = candidate,
                    Index = blendShapeIndex,
                    OriginalWeight = candidate.GetBlendShapeWeight(blendShapeIndex),
                    TargetWeight = Mathf.Clamp(setting.Weight, 0f, 100f),
                });

                // With a named renderer only the first match in hierarchy order is used; without a
                // name every renderer that has the shape is added.
                if (!string.IsNullOrWhiteSpace(setting.RendererObjectName)) break;
            }
        }

        // Applied once here so the expression shows in the frame playback starts; LateUpdate keeps
        // writing it on each frame after.
        ApplyActiveBlendShapes();
    }

    private void ApplyActiveBlendShapes()
    {
        for (int i = 0; i < activeBlendShapes.Count; i++)
        {
            ActiveBlendShape active = activeBlendShapes[i];
            // Renderers destroyed since they were recorded compare equal to null and are skipped.
            if (active.Renderer == null) continue;
            active.Renderer.SetBlendShapeWeight(active.Index, active.TargetWeight);
        }
    }

    private void RestoreActiveBlendShapes()
    {
        for (int i = 0; i < activeBlendShapes.Count; i++)
        {
            ActiveBlendShape active = activeBlendShapes[i];
            if (active.Renderer == null) continue;
            active.Renderer.SetBlendShapeWeight(active.Index, active.OriginalWeight);
        }
        // Clearing after the write-back means repeated calls from Stop, PlayClip and
        // PrepareFacialExpression restore each weight only once.
        activeBlendShapes.Clear();
    }

    private void IsolatePreviewPoseModifiers(Animator animator)
    {
        if (animator == null) return;

        // Any earlier isolation is undone first, so only one Animator at a time has its settings
        // changed.
        RestorePreviewPoseModifiers();
        isolatedAnimator = animator;
        previousAnimatorUpdateMode = animator.updateMode;
        previousAnimatorApplyRootMotion = animator.applyRootMotion;

        // Normal update mode and no root motion are forced for the preview, so the clip's root
        // movement is not applied to the transform; both are put back in
        // RestorePreviewPoseModifiers.
        animator.updateMode = AnimatorUpdateMode.Normal;
        animator.applyRootMotion = false;

        // Each component is looked up only on the Animator's own GameObject, and any that is
        // absent is skipped.
        isolatedCharacterController = animator.GetComponent<JUCharacterController>();
        if (isolatedCharacterController != null)
        {
            previousInverseKinematics = isolatedCharacterController.InverseKinematics;
            isolatedCharacterController.InverseKinematics = false;
        }

        isolatedFootPlacement = animator.GetComponent<JUFootPlacement>();
        if (isolatedFootPlacement != null)
        {
            previousFootPlacementEnabled = isolatedFootPlacement.enabled;
            isolatedFootPlacement.enabled = false;
        }

        isolatedBodyLean = animator.GetComponent<BodyLeanInert>();
        if (isolatedBodyLean != null)
        {
            previousBodyLeanEnabled = isolatedBodyLean.enabled;
            isolatedBodyLean.enabled = false;
        }

        hasIsolatedPreviewPose = true;
    }

    private void RestorePreviewPoseModifiers()
    {
        if (!hasIsolatedPreviewPose) return;

        if (isolatedCharacterController != null)
        {
            isolatedCharacterController.InverseKinematics = previousInverseKinematics;
        }

        if (isolatedFootPlacement != null)
        {
            isolatedFootPlacement.enabled = previousFootPlacementEnabled;
        }

        if (isolatedBodyLean != null)
        {
            isolatedBodyLean.enabled = previousBodyLeanEnabled;
        }

        // The Animator settings are restored last, after the components on its object get their
        // flags back.
        if (isolatedAnimator != null)
        {
            isolatedAnimator.updateMode = previousAnimatorUpdateMode;
            isolatedAnimator.applyRootMotion = previousAnimatorApplyRootMotion;
        }

        // The references are cleared so a later restore cannot touch objects from a previous
        // character.
        isolatedAnimator = null;
        isolatedCharacterController = null;
        isolatedFootPlacement = null;
        isolatedBodyLean = null;
        hasIsolatedPreviewPose = false;
    }

    private void RaiseClipChanged()
    {
        string clipName = CurrentClipName;
        if (isPaused && currentClip != null)
        {
            clipName += " (Paused)";
        }

        CurrentClipChanged?.Invoke(clipName);
    }

    private void UpdateStatus(string overrideMessage = null)
    {
        // Priority: an explicit message, then a missing Animator, then no motion with a clip,
        // otherwise empty; a passed message lasts only until the next call without one.
        if (!string.IsNullOrEmpty(overrideMessage))
        {
            StatusMessage = overrideMessage;
        }
        else if (targetAnimator == null)
        {
            StatusMessage = "No character Animator found. Put a character prefab under CharacterRoot, then press REFRESH.";
        }
        else if (ValidMotionCount == 0)
        {
            StatusMessage = "No preview motions configured. Add Display Name and Motion entries on Animation Preview Manager.";
        }
        else
        {
            StatusMessage = "";
        }

        StatusChanged?.Invoke(StatusMessage);
    }

    private void CreateEnvironmentIfNeeded()
    {
        if (createFloorOnStart && floorObject == null)
        {
            floorObject = GameObject.CreatePrimitive(PrimitiveType.Plane);
            floorObject.name = "Preview Floor";
            floorObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            // A Plane primitive is 10x10 units, so this scale gives a 30x30 floor centered at the
            // origin.
            floorObject.transform.localScale = new Vector3(3, 1, 3);

            Renderer renderer = floorObject.GetComponent<Renderer>();
            if (renderer != null)
            {
                // URP Lit is tried first, then the built-in Standard shader; if neither is found
                // the plane keeps its default material.
                Shader shader = Shader.Find("Universal Render Pipeline/Lit");
                if (shader == null) shader = Shader.Find("Standard");
                if (shader != null)
                {
                    Material material = new Material(shader);
                    material.color = floorColor;
                    renderer.sharedMaterial = material;
                }
            }
        }

        if (createGridOnStart)
        {
            CreateGrid();
        }
    }

    private void RefreshEnvironmentStyle()
    {
        // Runs on the first call and afterwards only when useRifleGirlDomeBackground changes,
        // since this method is called every frame from Update.
        if (!environmentStyleInitialized || previousUseRifleGirlDomeBackground != useRifleGirlDomeBackground)
        {
            if (useRifleGirlDomeBackground)
            {
                if (gridRoot != null)
                {
                    // The grid's current state is saved before hiding it, so switching back shows
                    // the grid only if it was visible.
                    gridVisibleBeforeDome = gridRoot.activeSelf;
                }

                EnsureRifleGirlDomeBackground();
                if (rifleGirlDomeObject != null) rifleGirlDomeObject.SetActive(true);
                SetPreviewFloorVisualVisible(false);
                if (gridRoot != null) gridRoot.SetActive(false);
            }
            else
            {
                if (rifleGirlDomeObject != null) rifleGirlDomeObject.SetActive(false);
                SetPreviewFloorVisualVisible(true);
                // Returning from the dome shows the grid only when createGridOnStart is on and the
                // saved request is visible.
                if (gridRoot != null) gridRoot.SetActive(createGridOnStart && gridVisibleBeforeDome);
            }

            previousUseRifleGirlDomeBackground = useRifleGirlDomeBackground;
            environmentStyleInitialized = true;
        }

        // Retries each frame while the prefab is unassigned or the instance has been destroyed;
        // the warning flag keeps the log to one line.
        if (useRifleGirlDomeBackground && rifleGirlDomeObject == null)
        {
            EnsureRifleGirlDomeBackground();
        }

        // The color is written again only when the field changes, for example when edited in the
        // inspector during Play.
        if (useRifleGirlDomeBackground && (!environmentStyleInitialized || previousRifleGirlDomeColor != rifleGirlDomeColor))
        {
            ApplyRifleGirlDomeColor();
        }
    }

    private void SetPreviewFloorVisualVisible(bool visible)
    {
        if (floorObject == null) return;

        // Keep a transform/collider owner available for underlying project scripts while hiding the visible gray Plane.
        floorObject.SetActive(createFloorOnStart);
        Renderer renderer = floorObject.GetComponent<Renderer>();
        // The renderer is shown only when asked and createFloorOnStart is on; with the dome active
        // the object stays active but its renderer is off.
        if (renderer != null) renderer.enabled = visible && createFloorOnStart;
    }

    private void EnsureRifleGirlDomeBackground()
    {
        if (rifleGirlDomeObject != null) return;
        if (rifleGirlDomePrefab == null)
        {
            if (!warnedMissingRifleGirlDomePrefab)
            {
                Debug.LogWarning("AnimationPreviewManager: RifleGirl Dome Prefab is not assigned.", this);
                warnedMissingRifleGirlDomePrefab = true;
            }
            return;
        }

        warnedMissingRifleGirlDomePrefab = false;
        rifleGirlDomeObject = Instantiate(rifleGirlDomePrefab);
        rifleGirlDomeObject.name = "[Preview] RifleGirl Dome Background";
        // Placed at the origin with no parent, independent of characterRoot.
        rifleGirlDomeObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

        // Use runtime material copies so changing this component field cannot alter the project asset.
        rifleGirlDomeMaterials.Clear();
        Renderer[] renderers = rifleGirlDomeObject.GetComponentsInChildren<Renderer>(true);
        for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
        {
            Material[] originalMaterials = renderers[rendererIndex].sharedMaterials;
            Material[] previewMaterials = new Material[originalMaterials.Length];
            for (int materialIndex = 0; materialIndex < originalMaterials.Length; materialIndex++)
            {
                Material original = originalMaterials[materialIndex];
                // Empty slots stay null in the new array, so slot indices stay aligned with the
                // prefab's.
                if (original == null) continue;

                Material copy = new Material(original);
                copy.name = original.name + " (Animation Preview)";
                previewMaterials[materialIndex] = copy;
                rifleGirlDomeMaterials.Add(copy);
            }
            // Assigning sharedMaterials here changes only this instance's renderers.
            renderers[rendererIndex].sharedMaterials = previewMaterials;
        }

        // NaN is unequal to every color, so any comparison made before ApplyRifleGirlDomeColor
        // would register a change; that call then records the real color.
        previousRifleGirlDomeColor = new Color(float.NaN, float.NaN, float.NaN, float.NaN);
        ApplyRifleGirlDomeColor();
    }

    private void ApplyRifleGirlDomeColor()
    {
        for (int i = 0; i < rifleGirlDomeMaterials.Count; i++)
        {
            Material material = rifleGirlDomeMaterials[i];
            if (material == null) continue;

            // _BaseColor is the URP Lit color property and _Color the built-in one; writing
            // whichever exists covers both shader families.
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", rifleGirlDomeColor);
            if (material.HasProperty("_Color")) material.SetColor("_Color", rifleGirlDomeColor);
        }
        previousRifleGirlDomeColor = rifleGirlDomeColor;
    }

    private void CreateGrid()
    {
        if (gridRoot != null) return;

        gridRoot = new GameObject("Preview Grid");
        // Raised 0.01 above the floor plane at y=0, so the lines do not lie in the floor's
        // surface.
        gridRoot.transform.SetPositionAndRotation(Vector3.up * 0.01f, Quaternion.identity);

        Shader shader = Shader.Find("Sprites/Default");
        if (shader == null) shader = Shader.Find("Unlit/Color");
        // If neither shader is found, the lines get a null material.
        Material material = shader != null ? new Material(shader) : null;
        if (material != null)
        {
            material.color = gridColor;
        }

        // Example: gridLineCount 24 and spacing 1 give half 12 and range 12, so i runs from -12 to
        // 12, making 25 lines per axis; a count of 0 or 1 still gives half 1, so three lines per
        // axis.
        int half = Mathf.Max(1, gridLineCount / 2);
        float range = half * gridSpacing;

        for (int i = -half; i <= half; i++)
        {
            float pos = i * gridSpacing;
            // X lines run along the X axis at a fixed z, and Z lines run along Z at a fixed x,
            // together forming a square of side 2 x range.
            CreateGridLine($"Grid X {i}", new Vector3(-range, 0f, pos), new Vector3(range, 0f, pos), material);
            CreateGridLine($"Grid Z {i}", new Vector3(pos, 0f, -range), new Vector3(pos, 0f, range), material);
        }
    }

    private void CreateGridLine(string lineName, Vector3 start, Vector3 end, Material material)
    {
        GameObject line = new GameObject(lineName);
        // Needs gridRoot to exist, which CreateGrid sets up before its loop.
        line.transform.SetParent(gridRoot.transform, false);

        LineRenderer lineRenderer = line.AddComponent<LineRenderer>();
        // Local positions make the lines follow gridRoot's transform, including its 0.01 lift.
        lineRenderer.useWorldSpace = false;
        lineRenderer.positionCount = 2;
        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);
        lineRenderer.startWidth = 0.012f;
        lineRenderer.endWidth = 0.012f;
        lineRenderer.sharedMaterial = material;
        lineRenderer.startColor = gridColor;
        lineRenderer.endColor = gridColor;
    }
}
