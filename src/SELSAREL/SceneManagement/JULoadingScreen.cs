using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SELSAREL.SceneManagement
{
    /// <summary>
    /// Loads scenes behind a full-screen loading overlay that survives the load. One load runs at a
    /// time; a request is accepted or refused at once, and a failure after acceptance is reported
    /// only through the request's onFailed callback.
    /// </summary>
    [AddComponentMenu("JU TPS/Scene Management/JU Loading Screen")]
    public class JULoadingScreen : MonoBehaviour
    {
        private const string ScreenObjectName = "JU Loading Screen";

        private static JULoadingScreen instance;

        private GameObject overlay;
        private bool loading;

        /// <summary>True from an accepted request until the new scene is in and its predicate holds.</summary>
        public static bool IsLoading => instance != null && instance.loading;

        /// <summary>Whether a scene of that name is registered for loading.</summary>
        public static bool CanLoadScene(string sceneName)
        {
            return !string.IsNullOrEmpty(sceneName) && Application.CanStreamedLevelBeLoaded(sceneName);
        }

        /// <summary>
        /// Starts loading the scene over the next frames. Returns false, and does nothing, while
        /// another load runs or when the scene can't be loaded. After acceptance a failure is
        /// reported only through onFailed. The load counts as finished (IsLoading false, overlay
        /// hidden) once the scene is in and isLoadFinished, when given, returns true; it is asked
        /// once per frame from then on.
        /// </summary>
        public static bool LoadScene(string sceneName, LoadSceneMode mode, Action onFailed, Func<bool> isLoadFinished)
        {
            if (IsLoading || !CanLoadScene(sceneName))
            {
                return false;
            }

            JULoadingScreen screen = GetOrCreate();
            screen.loading = true;
            screen.StartCoroutine(screen.LoadRoutine(sceneName, mode, onFailed, isLoadFinished));
            return true;
        }

        private static JULoadingScreen GetOrCreate()
        {
            if (instance == null)
            {
                GameObject screenObject = new GameObject(ScreenObjectName);
                DontDestroyOnLoad(screenObject);
                instance = screenObject.AddComponent<JULoadingScreen>();
            }

            return instance;
        }

        private void Awake()
        {
            BuildOverlay();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private IEnumerator LoadRoutine(string sceneName, LoadSceneMode mode, Action onFailed, Func<bool> isLoadFinished)
        {
            SetOverlayVisible(true);
            // One frame with the overlay up before the old scene goes away.
            yield return null;

            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, mode);
            if (operation == null)
            {
                Finish();
                onFailed?.Invoke();
                yield break;
            }

            while (!operation.isDone)
            {
                yield return null;
            }

            while (isLoadFinished != null && !isLoadFinished())
            {
                yield return null;
            }

            Finish();
        }

        private void Finish()
        {
            loading = false;
            SetOverlayVisible(false);
        }

        private void SetOverlayVisible(bool visible)
        {
            if (overlay != null)
            {
                overlay.SetActive(visible);
            }
        }

        private void BuildOverlay()
        {
            GameObject canvasObject = new GameObject("Loading Canvas", typeof(RectTransform));
            canvasObject.transform.SetParent(transform, false);
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 1000;

            overlay = new GameObject("Loading Overlay", typeof(RectTransform));
            overlay.transform.SetParent(canvasObject.transform, false);
            RectTransform overlayRect = (RectTransform)overlay.transform;
            overlayRect.anchorMin = Vector2.zero;
            overlayRect.anchorMax = Vector2.one;
            overlayRect.offsetMin = Vector2.zero;
            overlayRect.offsetMax = Vector2.zero;
            overlay.AddComponent<Image>().color = Color.black;

            GameObject label = new GameObject("Loading Text", typeof(RectTransform));
            label.transform.SetParent(overlay.transform, false);
            Text text = label.AddComponent<Text>();
            text.text = "Now Loading...";
            text.alignment = TextAnchor.LowerRight;
            text.color = Color.white;

            overlay.SetActive(false);
        }
    }
}
