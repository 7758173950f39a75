/*
 * Registers a plugin that keeps a static reference to itself, detaches and hides its own
 * GameObject, and applies every Harmony patch in its assembly under its GUID.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace DUckTextures
{
    [BepInPlugin("Belririx.DUckTextures", "DUckTextures", "1.0")]
    public class DUckTextures : BaseUnityPlugin
    {
        internal static DUckTextures Instance { get; private set; }
        /// <summary>
        /// Reads through Instance, so it fails if used before Awake sets Instance.
        /// </summary>
        internal static new BepInEx.Logging.ManualLogSource Logger => Instance._logger;
        private BepInEx.Logging.ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }

        private void Awake()
        {
            Instance = this;
            gameObject.transform.parent = null;
            // HideAndDontSave keeps the plugin object out of the hierarchy and out of saving.
            gameObject.hideFlags = HideFlags.HideAndDontSave;            
            Patch();            
            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");            
        }
        internal void Patch()
        {
            // The Harmony instance is created once; later calls to Patch reuse it.
            Harmony ??= new Harmony(Info.Metadata.GUID);
            Harmony.PatchAll();
        }
        
        internal void Unpatch()
        {
            Harmony?.UnpatchSelf();
        }
        private void Update()
        {
           
        }
    }
}
