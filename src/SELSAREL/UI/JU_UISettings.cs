// Project class written from its callers: the shared settings screen, which tells its host when it closes.
using UnityEngine;
using UnityEngine.Events;

namespace SELSAREL.UI
{
    [DisallowMultipleComponent]
    public class JU_UISettings : MonoBehaviour
    {
        public UnityEvent OnClose = new UnityEvent();

        /// <summary>Hides the screen and raises OnClose.</summary>
        public void Close()
        {
            gameObject.SetActive(false);
            OnClose.Invoke();
        }
    }
}
