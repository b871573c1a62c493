// Stand-in for the Unity engine: playable graphs and animation clip playables (time keeping only; no poses are computed).
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }

    /// <summary>Shared state behind a playable: its local time and speed.</summary>
    internal sealed class PlayableState
    {
        public PlayableGraphState Graph;
        public double Time;
        public double Speed = 1.0;

        public static bool IsValid(PlayableState state) => state != null && state.Graph != null && !state.Graph.Destroyed;
    }

    /// <summary>Shared state behind a graph; playing graphs are advanced once per host frame.</summary>
    internal sealed class PlayableGraphState
    {
        private static readonly List<PlayableGraphState> liveGraphs = new List<PlayableGraphState>();

        public DirectorUpdateMode UpdateMode = DirectorUpdateMode.GameTime;
        public bool Playing;
        public bool Destroyed;
        public readonly List<PlayableState> Playables = new List<PlayableState>();

        public PlayableGraphState()
        {
            liveGraphs.Add(this);
        }

        internal static void Reset() => liveGraphs.Clear();

        public void Advance(float deltaTime)
        {
            foreach (PlayableState playable in Playables)
            {
                playable.Time += deltaTime * playable.Speed;
            }
        }

        public void Destroy()
        {
            Destroyed = true;
            Playing = false;
            liveGraphs.Remove(this);
        }

        internal static void AdvancePlayingGraphs()
        {
            foreach (PlayableGraphState graph in liveGraphs.ToArray())
            {
                if (!graph.Playing)
                {
                    continue;
                }
                if (graph.UpdateMode == DirectorUpdateMode.GameTime)
                {
                    // GameTime graphs advance by the scaled frame time. DSPClock graphs share the
                    // unscaled branch in this stub, while Unity drives them from the audio DSP
                    // clock. Manual graphs never advance here, as in Unity.
                    graph.Advance(Time.deltaTime);
                }
                else if (graph.UpdateMode == DirectorUpdateMode.UnscaledGameTime || graph.UpdateMode == DirectorUpdateMode.DSPClock)
                {
                    graph.Advance(Time.unscaledDeltaTime);
                }
            }
        }
    }

    public partial struct PlayableGraph
    {
        internal PlayableGraphState State;

        /// <summary>
        /// The name is ignored in this stub. Unity keeps it as the graph's name for debugging.
        /// </summary>
        public static PlayableGraph Create(string name)
        {
            return new PlayableGraph { State = new PlayableGraphState() };
        }

        public bool IsValid()
        {
            return State != null && !State.Destroyed;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (IsValid())
            {
                State.UpdateMode = value;
            }
        }

        public void Play()
        {
            if (IsValid())
            {
                State.Playing = true;
            }
        }

        /// <summary>Moves every playable of the graph on by deltaTime times its speed.</summary>
        public void Evaluate(float deltaTime = 0f)
        {
            if (IsValid())
            {
                State.Advance(deltaTime);
            }
        }

        public void Destroy()
        {
            if (IsValid())
            {
                State.Destroy();
            }
        }
    }

    public partial interface IPlayable
    {
        internal PlayableState State { get; }
    }

    public static partial class PlayableExtensions
    {
        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            PlayableState state = playable.State;
            return PlayableState.IsValid(state) ? state.Time : 0.0;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableState state = playable.State;
            if (PlayableState.IsValid(state))
            {
                state.Time = value;
            }
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableState state = playable.State;
            if (PlayableState.IsValid(state))
            {
                state.Speed = value;
            }
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public partial struct AnimationClipPlayable : IPlayable
    {
        private PlayableState state;

        PlayableState IPlayable.State
        {
            get { return state; }
        }

        /// <summary>
        /// The clip is ignored in this stub, so the playable only keeps time. In Unity it samples
        /// the clip into a pose.
        /// </summary>
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            if (!graph.IsValid())
            {
                return default;
            }
            PlayableState playable = new PlayableState { Graph = graph.State };
            graph.State.Playables.Add(playable);
            return new AnimationClipPlayable { state = playable };
        }

        // No poses are computed, so the IK switches have nothing to change.
        public void SetApplyFootIK(bool value)
        {
        }

        public void SetApplyPlayableIK(bool value)
        {
        }
    }

    /// <summary>Connects a graph to the Animator it would pose; no poses are computed, so it holds nothing.</summary>
    public partial struct AnimationPlayableOutput
    {
        /// <summary>
        /// Every argument is ignored in this stub, and SetSourcePlayable below does nothing. In
        /// Unity the output is added to the graph, bound to the Animator, and fed by its source
        /// playable.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput();
        }

        public void SetSourcePlayable<V>(V playable) where V : struct, IPlayable
        {
        }
    }
}
