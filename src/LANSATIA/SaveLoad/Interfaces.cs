/*
 * Defines a two-value mode enum and a contract with one parameterless Save method.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LANSATIA.SaveLoad
{
    public enum SaveLoadModes
    {
        Scene, Global
    }
    public interface ISave
    {
        public void Save();
    }
}
