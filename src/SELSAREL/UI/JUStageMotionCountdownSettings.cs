/*
 * Holds the tunable data for a stage countdown feature as a Unity ScriptableObject asset. It
 * covers the scenes it applies to, how the starting count and the motion length are picked, and
 * the motion clips with their audio and facial blend shapes. It also covers the damage bonus
 * levels, the reward buffs with their per-level tiers, a key-press option for shortening a motion,
 * and the layout, fonts, colours and animation curves of each UI piece. Nested serializable
 * classes describe a single motion, a single blend shape override, a single damage level and a
 * single buff. The only logic is CreateDefaultRewardBuffs, which builds the buff list that the
 * rewardBuffs field starts with.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELSAREL.UI
{
    /// <summary>
    /// The attribute adds an entry under the Create menu so designers can make asset files of this
    /// type. Unity serializes every public field into that file, so the initial values below apply
    /// only to newly created assets; editing an initializer does not change assets that already
    /// exist.
    /// </summary>
    [CreateAssetMenu(fileName = "JUStageMotionCountdownSettings", menuName = "JU TPS/UI/Stage Motion Countdown Settings")]
    public class JUStageMotionCountdownSettings : ScriptableObject
    {
        /// <summary>
        /// Unity stores enum fields by their integer value, so inserting or reordering members
        /// would silently change the buff type saved in existing assets.
        /// </summary>
        public enum RewardBuffType
        {
            GunDamageUp,
            DamageReduction,
            AutoRecovery
        }

        /// <summary>
        /// One blend shape override: a renderer object name, plus either a shape name or an index,
        /// plus a weight.
        /// </summary>
        [System.Serializable]
        public class MotionBlendShapeSetting
        {
            [Tooltip("対象RendererのGameObject名です。空欄の場合は、プレイヤー配下からBlendShape名が一致するRendererを自動検索します。")]
            public string rendererObjectName;

            [Tooltip("適用するBlendShape名です。名前が設定されている場合はIndexより優先します。")]
            public string blendShapeName;

            [Tooltip("BlendShape名を使わない場合のIndexです。名前で指定する場合は-1のままで構いません。")]
            [Min(-1)] public int blendShapeIndex = -1;

            [Tooltip("モーション再生中に維持するBlendShapeのWeightです。")]
            [Range(0f, 100f)] public float weight = 100f;
        }

        /// <summary>
        /// One candidate for the random motion: a clip, optional voice audio, optional facial data,
        /// and timing values.
        /// </summary>
        [System.Serializable]
        public class MotionEntry
        {
            [Tooltip("カウントが0になったときに再生するモーションです。")]
            public AnimationClip motion;

            [Tooltip("モーション開始と同時に再生する音声です。未設定なら音声を再生しません。")]
            public AudioClip audioClip;

            [InspectorName("表情 Animation Clip")]
            [Tooltip("このモーションの再生中に適用する表情AnimationClipです。Ahe1～16などのBlendShapeクリップを設定できます。")]
            public AnimationClip facialExpressionClip;

            /// <summary>
            /// Public but hidden, so it is still serialized into the asset and can only be set from
            /// code, not by hand.
            /// </summary>
            [HideInInspector]
            public AnimationClip bakedFacialExpressionSource;

            [Tooltip("このモーションの再生中に適用する表情BlendShapeです。複数登録できます。")]
            public List<MotionBlendShapeSetting> facialBlendShapes = new List<MotionBlendShapeSetting>();

            [HideInInspector]
            public List<MotionBlendShapeSetting> bakedFacialExpressionBlendShapes = new List<MotionBlendShapeSetting>();

            [Tooltip("モーションを再生して操作を禁止する時間（秒）です。")]
            [Min(0.01f)] public float playbackDuration = 3f;

            [Tooltip("モーションの再生速度です。1で等速、2で2倍速です。")]
            [Min(0.01f)] public float playbackSpeed = 1f;

            [Tooltip("このモーションで再生する音声の音量です。")]
            [Range(0f, 1f)] public float audioVolume = 1f;
        }

        /// <summary>
        /// One step of the damage bonus display: the damage threshold plus the sprite, text and
        /// outline styling shown at that step.
        /// </summary>
        [System.Serializable]
        public class DamageBonusLevel
        {
            [Tooltip("このレベルへ切り替わる、モーション中の累積被ダメージ量です。")]
            [Min(0f)] public float requiredDamage;
            [Tooltip("このレベルで表示する画像です。未設定時は内蔵のLv1～3画像を使用します。")]
            public Sprite image;

            [Tooltip("画面に表示する文言です。")]
            public string message = "被ダメージボーナスLv1";
            [Min(1)] public int fontSize = 26;
            public FontStyle fontStyle = FontStyle.Bold;
            public Color textColor = Color.white;
            [Tooltip("レベルごとの表示倍率です。")]
            [Min(0.1f)] public float scale = 1f;
            public bool useOutline = true;
            public Color outlineColor = new Color(0f, 0f, 0f, 0.9f);
            [Range(0f, 8f)] public float outlineDistance = 2f;
        }

        /// <summary>
        /// One level of a buff. Whether effectValue is a percentage or HP per second depends on the
        /// owning definition's type, not on the tier itself.
        /// </summary>
        [System.Serializable]
        public class RewardBuffTier
        {
            [Tooltip("画面に表示するバフ名です。")]
            public string message = "バフLv1";
            [Min(0f)]
            [Tooltip("銃撃・軽減では割合（%）、自動回復では1秒あたりの回復HPとして扱います。")]
            public float effectValue;
        }

        /// <summary>
        /// One buff that can be drawn at random. The definition holds its type, a draw weight, its
        /// colours and icon, and a tier list indexed by damage level.
        /// </summary>
        [System.Serializable]
        public class RewardBuffDefinition
        {
            public RewardBuffType type;
            public bool enabled = true;
            /// <summary>
            /// With all three defaults at weight 1, a weight-proportional draw gives each buff a
            /// one-in-three chance. Raising one buff to 2 gives it 2 / 4 = 50 % while the other two
            /// get 25 % each.
            /// </summary>
            [Tooltip("ランダム抽選の重みです。3種類を同率にする場合はすべて1にします。")]
            [Min(0f)] public float selectionWeight = 1f;
            [Tooltip("バフ名の左側に表示するアイコンです。")]
            public Sprite icon;
            [Tooltip("このバフ用の文字色です。")]
            public Color textColor = Color.white;
            [Tooltip("このバフ用の背景色です。")]
            public Color backgroundColor = new Color(0f, 0f, 0f, 0.72f);
            [Tooltip("被ダメージボーナスLv1、Lv2、Lv3に対応する設定です。")]
            public List<RewardBuffTier> tiers = new List<RewardBuffTier>();
        }

        /// <summary>
        /// Builds a new list with new objects on every call, so each asset gets its own buff
        /// definitions instead of sharing instances with other assets.
        /// </summary>
        public static List<RewardBuffDefinition> CreateDefaultRewardBuffs()
        {
            return new List<RewardBuffDefinition>
            {
                new RewardBuffDefinition
                {
                    // The defaults scale steeply by level. Gun damage goes 30, 60, 100 percent,
                    // damage reduction goes 15, 30, 50 percent, and auto recovery goes 1, 2, 4 HP
                    // per second.
                    type = RewardBuffType.GunDamageUp,
                    selectionWeight = 1f,
                    textColor = new Color(1f, 0.82f, 0.22f, 1f),
                    backgroundColor = new Color(0.14f, 0.1f, 0.02f, 0.82f),
                    tiers = new List<RewardBuffTier>
                    {
                        new RewardBuffTier { message = "銃撃ダメージアップLv1", effectValue = 30f },
                        new RewardBuffTier { message = "銃撃ダメージアップLv2", effectValue = 60f },
                        new RewardBuffTier { message = "銃撃ダメージアップLv3", effectValue = 100f }
                    }
                },
                new RewardBuffDefinition
                {
                    type = RewardBuffType.DamageReduction,
                    selectionWeight = 1f,
                    textColor = new Color(0.45f, 0.82f, 1f, 1f),
                    backgroundColor = new Color(0.02f, 0.12f, 0.2f, 0.82f),
                    tiers = new List<RewardBuffTier>
                    {
                        new RewardBuffTier { message = "被ダメージ軽減Lv1", effectValue = 15f },
                        new RewardBuffTier { message = "被ダメージ軽減Lv2", effectValue = 30f },
                        new RewardBuffTier { message = "被ダメージ軽減Lv3", effectValue = 50f }
                    }
                },
                new RewardBuffDefinition
                {
                    type = RewardBuffType.AutoRecovery,
                    selectionWeight = 1f,
                    textColor = new Color(1f, 0.55f, 0.68f, 1f),
                    backgroundColor = new Color(0.2f, 0.03f, 0.08f, 0.82f),
                    tiers = new List<RewardBuffTier>
                    {
                        new RewardBuffTier { message = "自動回復Lv1", effectValue = 1f },
                        new RewardBuffTier { message = "自動回復Lv2", effectValue = 2f },
                        new RewardBuffTier { message = "自動回復Lv3", effectValue = 4f }
                    }
                }
            };
        }

        /// <summary>
        /// Scene names are plain strings with no link to the scene assets, so renaming a scene does
        /// not update this list.
        /// </summary>
        [Header("ステージ判定")]
        [Tooltip("この一覧に登録したシーンでのみ、UIとカウント機能が有効になります。")]
        public List<string> sortieSceneNames = new List<string>
        {
            "Shin_Stage001", "Stagever01", "Stage01", "Stage02_S", "Stage03_c", "Stage04_c"
        };

        [Header("タイマー")]
        [Tooltip("カウントを開始・再開するときの数値です。")]
        [Min(1)] public int initialCount = 20;
        [Tooltip("有効な場合、固定値ではなく候補リストから開始秒数をランダムに選びます。")]
        public bool useRandomInitialCount = true;
        [Tooltip("ランダム選択する開始秒数の候補です。1未満の値は無視されます。")]
        public List<int> randomInitialCountValues = new List<int> { 8, 10, 13, 15, 18, 20, 23 };
        [Tooltip("候補が複数ある場合、直前と同じ秒数が連続するのを避けます。")]
        public bool avoidImmediateRandomCountRepeat = true;
        [Tooltip("ポーズ中やショップ画面など、プレイヤーが動けない間はカウントを停止します。")]
        public bool pauseWhilePlayerCannotMove = true;

        [Header("ランダムモーション")]
        [Tooltip("0到達時に、この中から有効なモーションをランダムに1つ再生します。")]
        public List<MotionEntry> motions = new List<MotionEntry>
        {
            new MotionEntry(),
            new MotionEntry(),
            new MotionEntry()
        };
        [Tooltip("候補が2つ以上ある場合、直前と同じモーションを連続再生しません。")]
        public bool avoidImmediateRepeat = true;

        [Header("モーション再生時間")]
        [Tooltip("有効な場合、各モーションの固定Playback Durationではなく候補リストから再生時間をランダムに選びます。")]
        public bool useRandomMotionPlaybackDuration = true;
        [Tooltip("ランダム選択するモーション再生時間（秒）の候補です。0以下の値は無視されます。")]
        public List<float> randomMotionPlaybackDurations = new List<float> { 7f, 8f, 9f, 10f, 11f };
        [Tooltip("候補が複数ある場合、直前と同じ再生時間が連続するのを避けます。")]
        public bool avoidImmediateRandomMotionDurationRepeat = true;

        [Header("UI：文字")]
        [Tooltip("戦闘カウントの円形タイマーと数字を表示します。OFFでもカウント処理とモーション開始処理は継続します。")]
        public bool showCountdownTimerUI = true;
        public string title = "カウント";
        public Font font;
        [Tooltip("タイマー数字専用のフォントです。未設定の場合は共通Fontを使用します。")]
        public Font timerFont;
        [Min(1)] public int titleFontSize = 28;
        [Min(1)] public int timerFontSize = 44;
        public FontStyle titleFontStyle = FontStyle.Bold;
        public FontStyle timerFontStyle = FontStyle.Bold;
        public Color titleColor = Color.white;
        public Color timerColor = Color.white;

        [Header("UI：レイアウト")]
        [Tooltip("画面中央上を基準にしたUI全体の位置です。")]
        public Vector2 anchoredPosition = new Vector2(0f, -24f);
        public Vector2 panelSize = new Vector2(300f, 116f);
        public Vector2 titlePosition = new Vector2(0f, -8f);
        public Vector2 titleSize = new Vector2(280f, 38f);
        public Vector2 timerPosition = new Vector2(0f, -44f);
        public Vector2 timerSize = new Vector2(280f, 64f);

        [Header("Circular Timer UI")]
        [Tooltip("数字の背面に円形のカウントダウンタイマーを表示します。")]
        public bool useCircularTimer = true;
        [Tooltip("カウントUI全体を基準にした円の中心位置です。")]
        public Vector2 circularTimerPosition = new Vector2(0f, -76f);
        /// <summary>
        /// The 128 default gives a 64-unit radius; Min(40) keeps the ring from shrinking below a
        /// 20-unit radius in the Inspector.
        /// </summary>
        [Min(40f)] public float circularTimerDiameter = 128f;
        [Min(1f)] public float circularTimerThickness = 8f;
        [Min(1f)] public float circularTimerTrackThickness = 8f;
        /// <summary>
        /// Segments set how smoothly the ring is drawn; the range limits the count to between 48
        /// and 360.
        /// </summary>
        [Range(48, 360)] public int circularTimerSegments = 180;
        [Range(0f, 3f)] public float circularTimerEdgeSoftness = 1f;
        [Tooltip("12時方向は90です。")]
        public float circularTimerStartAngle = 90f;
        public Color circularTimerColor = new Color(0.2f, 0.85f, 1f, 1f);
        public Color circularTimerTrackColor = new Color(0.08f, 0.14f, 0.18f, 0.9f);
        public bool circularTimerUseBackground = true;
        public Color circularTimerBackgroundColor = new Color(0.015f, 0.03f, 0.045f, 0.72f);

        [Header("Tactical Timer Decoration")]
        [Tooltip("円形タイマーに目盛りと12時方向のマーカーを追加します。")]
        public bool useTacticalTimerDecoration = true;
        /// <summary>
        /// At the defaults, 52 ticks and a major interval of 6 do not divide evenly, so the major
        /// ticks cannot be spaced evenly around the whole ring.
        /// </summary>
        [Range(12, 120)] public int tacticalTickCount = 52;
        [Range(1, 20)] public int tacticalMajorTickInterval = 6;
        [Range(0.5f, 8f)] public float tacticalTickWidth = 2.4f;
        [Range(1f, 24f)] public float tacticalMinorTickLength = 7f;
        [Range(1f, 32f)] public float tacticalMajorTickLength = 13f;
        /// <summary>
        /// A negative offset moves the ticks toward the centre, relative to the ring radius.
        /// </summary>
        [Range(-20f, 20f)] public float tacticalTickRadiusOffset = -2f;
        public Color tacticalMinorTickColor = new Color(0.2f, 0.85f, 1f, 0.85f);
        public Color tacticalMajorTickColor = new Color(0.9f, 0.98f, 1f, 1f);
        [Range(0f, 24f)]
        [Tooltip("12時方向に表示する三角マーカーの大きさです。0で非表示になります。")]
        public float tacticalTopMarkerSize = 10f;
        public Color tacticalTopMarkerColor = new Color(0.2f, 0.95f, 1f, 1f);

        [Header("Timer Number Pulse")]
        [Tooltip("数字が切り替わるたびに、数字を軽く拡大して元の大きさへ戻します。")]
        public bool enableTimerNumberPulse = true;
        [Min(1f)] public float timerNumberPulseScale = 1.18f;
        [Min(0.01f)] public float timerNumberPulseDuration = 0.18f;
        /// <summary>
        /// The keys span 0 to 1, so the curve is read over normalized pulse time. It peaks at 1 at
        /// 22 % of the duration, about 0.04 s at the 0.18 s default, and falls back to 0 at the
        /// end.
        /// </summary>
        public AnimationCurve timerNumberPulseCurve = new AnimationCurve(
            new Keyframe(0f, 0f),
            new Keyframe(0.22f, 1f),
            new Keyframe(1f, 0f));

        [Header("被ダメージボーナス")]
        [Tooltip("タイマー終了時のモーション中に、被ダメージレベルを表示します。")]
        public bool showDamageBonus = true;
        [Tooltip("被ダメージボーナス文字専用のフォントです。未設定の場合は共通Fontを使用します。")]
        public Font damageBonusFont;
        [Min(1)]
        [Tooltip("被ダメージボーナス全レベル共通の文字サイズです。再生中の変更も反映されます。")]
        public int damageBonusFontSize = 26;
        [Tooltip("タイマーUIを基準にした被ダメージ表示の位置です。")]
        public Vector2 damageBonusPosition = new Vector2(0f, -104f);
        public Vector2 damageBonusSize = new Vector2(520f, 60f);

        [Header("被ダメージボーナス：画像表示")]
        [Tooltip("ONでLv別画像を表示します。OFFにすると従来のテキスト表示へ戻ります。")]
        public bool useDamageBonusImages = true;
        [Tooltip("ONでLv別画像の代わりに、細いラインとひし形を使ったシンプルA案を表示します。画像と従来テキストのデータは保持されます。")]
        public bool useSimpleDamageBonusDesignA = true;
        [Tooltip("タイマーUIを基準にした画像の位置です。")]
        public Vector2 damageBonusImagePosition = new Vector2(0f, -210f);
        public Vector2 damageBonusImageSize = new Vector2(520f, 173f);
        public bool damageBonusImagePreserveAspect = true;
        /// <summary>
        /// The three level strings are separate from the messages in damageBonusLevels, so edits to
        /// one set do not carry over to the other.
        /// </summary>
        [Tooltip("シンプルA案でLv1のときに表示する文言です。再生中の変更も反映されます。")]
        public string damageBonusSimpleLevel1Text = "被ダメージボーナス  |  LV.1";
        [Tooltip("シンプルA案でLv2のときに表示する文言です。再生中の変更も反映されます。")]
        public string damageBonusSimpleLevel2Text = "被ダメージボーナス  |  LV.2";
        [Tooltip("シンプルA案でLv3のときに表示する文言です。再生中の変更も反映されます。")]
        public string damageBonusSimpleLevel3Text = "被ダメージボーナス  |  LV.3";
        [Min(1)] public int damageBonusSimpleFontSize = 32;
        [Min(1f)] public float damageBonusSimpleLineThickness = 2f;
        [Min(1f)] public float damageBonusSimpleDiamondSize = 10f;
        public Color damageBonusSimpleLevel1Color = Color.white;
        public Color damageBonusSimpleLevel2Color = new Color(0.345f, 0.902f, 0.824f, 1f);
        public Color damageBonusSimpleLevel3Color = new Color(1f, 0.333f, 0.471f, 1f);
        [Min(0.01f)]
        [Tooltip("レベルアップ時に旧画像から新画像へ切り替える時間です。")]
        public float damageBonusImageTransitionDuration = 0.3f;
        /// <summary>
        /// An outgoing scale of 1 or below and an incoming scale of 1 or above make the old image
        /// shrink away while the new one starts enlarged.
        /// </summary>
        [Range(0.1f, 1f)] public float damageBonusImageOutgoingScale = 0.82f;
        [Min(1f)] public float damageBonusImageIncomingScale = 1.16f;
        [Tooltip("必要ダメージ以下のうち最も高いレベルが表示されます。")]
        public List<DamageBonusLevel> damageBonusLevels = new List<DamageBonusLevel>
        {
            new DamageBonusLevel
            {
                requiredDamage = 0f,
                message = "被ダメージボーナスLv1",
                fontSize = 26,
                fontStyle = FontStyle.Bold,
                textColor = Color.white,
                scale = 1f,
                useOutline = true,
                outlineColor = new Color(0f, 0f, 0f, 0.9f),
                outlineDistance = 2f
            },
            new DamageBonusLevel
            {
                requiredDamage = 20f,
                message = "被ダメージLv2",
                fontSize = 31,
                fontStyle = FontStyle.Bold,
                textColor = new Color(1f, 0.82f, 0.2f, 1f),
                scale = 1.08f,
                useOutline = true,
                outlineColor = new Color(0.65f, 0.18f, 0f, 1f),
                outlineDistance = 2.5f
            },
            new DamageBonusLevel
            {
                requiredDamage = 50f,
                message = "被ダメージLv3",
                fontSize = 38,
                fontStyle = FontStyle.BoldAndItalic,
                textColor = new Color(1f, 0.3f, 0.12f, 1f),
                scale = 1.18f,
                useOutline = true,
                outlineColor = new Color(0.45f, 0f, 0f, 1f),
                outlineDistance = 3.5f
            }
        };

        [Header("被ダメージレベルアップ音")]
        [Tooltip("被ダメージレベルがLv1からLv2へ上がったときに再生する音です。")]
        public AudioClip damageBonusLevel2Sound;
        [Range(0f, 1f)]
        [Tooltip("Lv1からLv2へ上がる音の音量です。")]
        public float damageBonusLevel2SoundVolume = 1f;
        [Tooltip("被ダメージレベルがLv2からLv3へ上がったときに再生する音です。")]
        public AudioClip damageBonusLevel3Sound;
        [Tooltip("Lv2からLv3へ上がる音の音量です。")]
        [Range(0f, 1f)] public float damageBonusLevel3SoundVolume = 1f;

        [Header("モーション完走バフ")]
        [Tooltip("モーションを死亡せず最後まで再生したとき、到達レベルに応じたバフをランダム付与します。")]
        public bool enableRewardBuffs = true;
        [Tooltip("抽選対象、表示名、アイコン、レベル別効果量を設定します。")]
        public List<RewardBuffDefinition> rewardBuffs = CreateDefaultRewardBuffs();
        [Range(0.1f, 5f)]
        [Tooltip("自動回復を何秒ごとにまとめて加算するかを指定します。効果量自体は1秒あたりのHPです。")]
        public float autoRecoveryTickInterval = 0.5f;

        [Header("バフ付与音")]
        [Tooltip("モーション完走後、バフの付与に成功した瞬間に1回再生する音です。未設定なら再生しません。")]
        public AudioClip rewardBuffSound;
        [Range(0f, 1f)]
        [Tooltip("バフ付与音の音量です。")]
        public float rewardBuffSoundVolume = 1f;

        [Header("付与バフUI")]
        public bool showRewardBuffUI = true;
        [Tooltip("画面左中央を基準にしたバフ表示位置です。")]
        public Vector2 rewardBuffAnchoredPosition = new Vector2(72f, 0f);
        public Vector2 rewardBuffPanelSize = new Vector2(520f, 96f);
        public bool rewardBuffUseBackground = true;
        public Vector2 rewardBuffIconPosition = new Vector2(50f, 0f);
        public Vector2 rewardBuffIconSize = new Vector2(72f, 72f);
        public Vector2 rewardBuffTextPosition = new Vector2(100f, 0f);
        public Vector2 rewardBuffTextSize = new Vector2(400f, 72f);
        public Font rewardBuffFont;
        [Min(1)] public int rewardBuffFontSize = 30;
        public FontStyle rewardBuffFontStyle = FontStyle.Bold;
        public bool rewardBuffUseOutline = true;
        public Color rewardBuffOutlineColor = new Color(0f, 0f, 0f, 0.95f);
        [Range(0f, 8f)] public float rewardBuffOutlineDistance = 2f;
        [Header("付与バフUIアニメーション")]
        [Min(0.01f)] public float rewardBuffAppearDuration = 0.45f;
        [Tooltip("表示開始位置を完成位置からどれだけずらすか指定します。")]
        public Vector2 rewardBuffAppearOffset = new Vector2(-90f, 0f);
        [Range(0.05f, 1f)] public float rewardBuffStartScale = 0.72f;
        [Tooltip("0から1までの表示アニメーション進行カーブです。1を少し超えると軽く弾む演出になります。")]
        public AnimationCurve rewardBuffAppearCurve = new AnimationCurve(
            new Keyframe(0f, 0f),
            new Keyframe(0.72f, 1.08f),
            new Keyframe(1f, 1f));

        [Header("モーション時間短縮")]
        [Tooltip("モーション再生中に指定キーを連打して、終了時刻を前倒しできるようにします。")]
        public bool enableMotionShortening = true;
        [Tooltip("モーション時間を短縮するキーです。")]
        public UnityEngine.InputSystem.Key motionShortenKey = UnityEngine.InputSystem.Key.G;
        [Tooltip("キーを1回押すごとに短縮する秒数です。")]
        [Min(0.01f)] public float motionShortenSecondsPerPress = 0.1f;

        [Tooltip("モーション再生中に時間短縮の案内を表示します。")]
        public bool showMotionShortenPrompt = true;
        [Tooltip("画面中央下に表示する案内文です。")]
        public string motionShortenPromptText = "Gキー連打で時間短縮";
        [Header("モーション時間短縮UI")]
        [Tooltip("画面下中央を基準にした案内の位置です。")]
        public Vector2 motionShortenPromptPosition = new Vector2(0f, 80f);
        public Vector2 motionShortenPromptSize = new Vector2(700f, 72f);
        public bool motionShortenPromptUseBackground = true;
        public Color motionShortenPromptBackgroundColor = new Color(0f, 0f, 0f, 0.620f);
        public Font motionShortenPromptFont;
        [Min(1)] public int motionShortenPromptFontSize = 32;
        public FontStyle motionShortenPromptFontStyle = FontStyle.Bold;
        public Color motionShortenPromptTextColor = Color.white;
        public bool motionShortenPromptUseOutline = true;
        public Color motionShortenPromptOutlineColor = new Color(0f, 0f, 0f, 0.95f);
        [Range(0f, 8f)] public float motionShortenPromptOutlineDistance = 2f;
        [Header("モーション時間短縮UIアニメーション")]
        [Min(0.01f)] public float motionShortenPromptAppearDuration = 0.35f;
        [Tooltip("表示開始位置を完成位置からどれだけずらすか指定します。")]
        public Vector2 motionShortenPromptAppearOffset = new Vector2(0f, -35f);
        [Range(0.05f, 1f)] public float motionShortenPromptStartScale = 0.75f;
        [Tooltip("0から1までの表示アニメーション進行カーブです。")]
        public AnimationCurve motionShortenPromptAppearCurve = new AnimationCurve(
            new Keyframe(0f, 0f),
            new Keyframe(0.72f, 1.08f),
            new Keyframe(1f, 1f));
        [Header("Motion Shorten Prompt - Breathing Pulse")]
        [Tooltip("案内文全体を表示中にゆっくり拡大・縮小させます。")]
        public bool motionShortenPromptUseBreathingPulse = true;
        [Tooltip("呼吸パルスで最も大きくなったときの倍率です。")]
        [Range(1f, 1.3f)] public float motionShortenPromptPulseScale = 1.08f;
        [Tooltip("拡大して元の大きさへ戻るまでの秒数です。")]
        [Min(0.1f)] public float motionShortenPromptPulseDuration = 1.4f;

        [Header("General UI Design")]
        public bool useBackground = true;
        public Color backgroundColor = new Color(0f, 0f, 0f, 0.45f);
        public bool useOutline = true;
        public Color outlineColor = new Color(0f, 0f, 0f, 0.8f);
        [Range(0f, 5f)] public float outlineDistance = 2f;
        /// <summary>
        /// A higher sorting order draws the canvas above overlay canvases with lower values.
        /// </summary>
        public int canvasSortingOrder = 80;
        /// <summary>
        /// These match Unity CanvasScaler settings: a 1920 × 1080 reference, where a match of 0
        /// follows width, 1 follows height and 0.5 weighs both equally.
        /// </summary>
        public Vector2 referenceResolution = new Vector2(1920f, 1080f);
        [Range(0f, 1f)] public float screenMatch = 0.5f;
    }
}
