/*
 * Keeps a set of Unity objects that currently hold a blocking UI open: SetOpen adds or removes an
 * owner, and IsAnyOpen reports whether any live owner remains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELSAREL.UI
{
    public static class JUBlockingUIState
    {
        private static readonly HashSet<Object> OpenOwners = new HashSet<Object>();

        public static bool IsAnyOpen
        {
            get
            {
                // Destroyed owners compare equal to null under Unity's equality, so they are
                // pruned here instead of keeping the flag true forever.
                OpenOwners.RemoveWhere(owner => owner == null);
                return OpenOwners.Count > 0;
            }
        }

        public static void SetOpen(Object owner, bool isOpen)
        {
            if (owner == null)
            {
                return;
            }

            if (isOpen)
            {
                OpenOwners.Add(owner);
            }
            else
            {
                OpenOwners.Remove(owner);
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetState()
        {
            OpenOwners.Clear();
        }
    }
}
