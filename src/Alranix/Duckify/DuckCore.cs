/*
 * Swaps the materials of scene renderers for a single shared material. The plugin fills the static
 * flags and the material once at startup. Callers then clear the de-dupe set and recompute the
 * overlay mask for each scene, and run RunOneShotPass or DuckifyUnder on chosen roots. Each
 * renderer passes through type, player, overlay, UI and layer filters before its material slots
 * are replaced. Its instance ID is then recorded so later passes skip it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alranix.Duckify
{
    internal static class DuckCore
    {
        /// <summary>
        /// Stays null until the plugin assigns it, so every use goes through ?. and messages before
        /// then are dropped.
        /// </summary>
        public static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// While this is null, RunOneShotPass, DuckifyUnder and Apply all return at once, so
        /// nothing is changed.
        /// </summary>
        public static Material Duck;

        /// <summary>
        /// Type and player filters checked per renderer in Apply.
        /// </summary>
        public static bool IncludeParticles;
        public static bool IncludeSprites;
        public static bool ExcludePlayers;

        /// <summary>
        /// Target groups read by RunOneShotPass and by the Awake postfixes before they call
        /// DuckifyUnder.
        /// </summary>
        public static bool IncludeMap;
        public static bool IncludeEnemies;
        public static bool IncludeValuables;
        public static bool IncludePhysObjects;

        // de-dupe per object instanceID
        private static readonly HashSet<int> done = new HashSet<int>();

        // ---------- overlay-only layer mask (cached) ----------
        private static int overlayOnlyMask = 0;
        private static int baseMask = ~0; // default = Everything

        /// <summary>
        /// Called on each scene load so renderers of the new scene are not matched against IDs
        /// recorded in the previous one.
        /// </summary>
        public static void ResetProcessed() => done.Clear();

        public static void ComputeOverlayMasks()
        {
            // Reset first so that any early return below leaves a zero mask, which makes Apply
            // skip no layer.
            overlayOnlyMask = 0;
            baseMask = ~0;
            try
            {
                var cams = Camera.allCameras;
                if (cams == null || cams.Length == 0) return;

                // The base camera is the enabled camera with the lowest depth; on a tie the first
                // one seen is kept.
                Camera baseCam = null;
                var minDepth = float.PositiveInfinity;
                foreach (var c in cams)
                {
                    if (c == null || !c.enabled) continue;
                    if (c.depth < minDepth) { minDepth = c.depth; baseCam = c; }
                }
                if (baseCam == null) return;

                baseMask = baseCam.cullingMask;
                int layersRenderedByOthers = 0;
                foreach (var c in cams)
                {
                    if (c == null || !c.enabled || c == baseCam) continue;
                    // Cameras with equal or greater depth draw after the base camera, so their
                    // layers count as overlay candidates.
                    if (c.depth >= baseCam.depth) layersRenderedByOthers |= c.cullingMask;
                }

                // Example: base mask 0b0111 and another camera with 0b1100 give 0b1100 & 0b1000 =
                // 0b1000, so only layer 3 counts as overlay-only.
                overlayOnlyMask = layersRenderedByOthers & ~baseMask;
                Log?.LogInfo($"OverlayOnlyMask=0x{overlayOnlyMask:X}");
            }
            catch (Exception e)
            {
                Log?.LogInfo("ComputeOverlayMasks failed: " + e.Message);
            }
        }

        // ---------- One-shot pass ----------
        public static void RunOneShotPass()
        {
            if (Duck == null) return;
            try
            {
                var active = SceneManager.GetActiveScene();
                // An invalid or not yet loaded active scene gives no reliable targets, so the pass
                // does nothing.
                if (!active.IsValid() || !active.isLoaded) return;

                // 1) Level geometry
                if (IncludeMap)
                {
                    var levelParent = TryGetLevelParent();
                    if (levelParent != null) DuckifyUnder(levelParent);
                }

                // 2) Level-placed enemies
                if (IncludeEnemies)
                {
                    // Passing true includes inactive objects, so disabled enemies are converted
                    // too.
                    var enemies = UnityEngine.Object.FindObjectsOfType<Enemy>(true);
                    for (int i = 0; i < enemies.Length; i++)
                    {
                        var e = enemies[i];
                        // Objects outside the active scene, such as ones kept across loads, are
                        // skipped.
                        if (e == null || e.gameObject.scene != active) continue;
                        DuckifyUnder(e.gameObject);
                    }
                }

                // 3) Placed valuables
                if (IncludeValuables)
                {
                    var vals = UnityEngine.Object.FindObjectsOfType<ValuableObject>(true);
                    for (int i = 0; i < vals.Length; i++)
                    {
                        var v = vals[i];
                        if (v == null || v.gameObject.scene != active) continue;
                        DuckifyUnder(v.gameObject);
                    }
                }

                // 4) Other placed grab objects
                if (IncludePhysObjects)
                {
                    var foundPhys = UnityEngine.Object.FindObjectsOfType<PhysGrabObject>(true);
                    for (int i = 0; i < foundPhys.Length; i++)
                    {
                        var p = foundPhys[i];
                        if (p == null || p.gameObject.scene != active) continue;
                        DuckifyUnder(p.gameObject);
                    }
                }
            }
            catch (Exception e)
            {
                Log?.LogError("One-shot pass failed: " + e);
            }
        }

        /// <summary>
        /// Any exception while reading the generator is swallowed and treated as "no level parent".
        /// </summary>
        private static GameObject TryGetLevelParent()
        {
            try
            {
                var lg = LevelGenerator.Instance;
                if (lg != null && lg.LevelParent != null) return lg.LevelParent;
            }
            catch { }
            return null;
        }

        public static void DuckifyUnder(GameObject root)
        {
            if (Duck == null || root == null) return;
            // Inactive children are included, and every renderer under the root goes through
            // Apply's filters.
            var rends = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < rends.Length; i++) Apply(rends[i]);
        }

        public static void Apply(Renderer r)
        {
            if (r == null || Duck == null) return;

            // Type filters
            if (!IncludeParticles && r is ParticleSystemRenderer) return;
            if (!IncludeSprites && r is SpriteRenderer) return;

            // Exclusions
            if (ExcludePlayers && IsPlayerRelated(r)) return;
            // Overlay and UI checks run even when ExcludePlayers is off.
            if (IsOverlayRelated(r)) return;
            if (IsUI(r)) return;

            // Skip overlay-only layers (cheap)
            try
            {
                // Example: layer 5 gives bit 32; if bit 32 is set in overlayOnlyMask the renderer
                // is left alone.
                int bit = 1 << r.gameObject.layer;
                if ((overlayOnlyMask & bit) != 0) return;
            }
            catch { /* ignore */ }

            int id = r.GetInstanceID();
            // The ID check comes after the filters, so a renderer filtered out is never recorded
            // and is checked again on later passes.
            if (done.Contains(id)) return;

            try
            {
                var mats = r.sharedMaterials;
                // A renderer with no material slots gets one slot set to the duck material.
                if (mats == null || mats.Length == 0)
                {
                    r.sharedMaterial = Duck;
                }
                else
                {
                    // Every slot gets the same material, and assigning the array back is what
                    // applies the change.
                    for (int i = 0; i < mats.Length; i++) mats[i] = Duck;
                    r.sharedMaterials = mats;
                }
                // Recorded only after success, so a renderer that threw is tried again on the next
                // pass.
                done.Add(id);
            }
            catch (Exception e)
            {
                Log?.LogInfo($"Skip '{r.name}' ({r.GetType().Name}): {e.Message}");
            }
        }

        // ---------- Filters ----------
        private static bool IsUI(Renderer r)
        {
            // Any Canvas above the renderer, active or not, marks it as UI.
            try { if (r.GetComponentInParent<Canvas>(true) != null) return true; } catch { }
            return false;
        }

        private static bool IsOverlayRelated(Renderer r)
        {
            var go = r.gameObject;
            // A Camera on the object or any ancestor marks it as overlay related.
            if (go.GetComponentInParent<Camera>(true) != null) return true;
            if (go.GetComponentInParent<CameraOverlay>(true) != null) return true;
            if (go.GetComponentInParent<CameraTopFade>(true) != null) return true;
            if (go.GetComponentInParent<SpiralOnScreen>(true) != null) return true;
            return false;
        }

        private static bool IsPlayerRelated(Renderer r)
        {
            var go = r.gameObject;
            // CompareTag throws when the tag is not defined, which is caught and treated as no
            // match.
            try { if (go.CompareTag("Player")) return true; } catch { }
            // NameToLayer returns -1 when no such layer exists, which no object's layer equals.
            try { if (go.layer == LayerMask.NameToLayer("Player")) return true; } catch { }

            // Any of these player components on the object or an ancestor marks it as player
            // visuals.
            if (go.GetComponentInParent<PlayerAvatarVisuals>(true) != null) return true;
            if (go.GetComponentInParent<PlayerAvatar>(true) != null) return true;
            if (go.GetComponentInParent<PlayerHealth>(true) != null) return true;
            if (go.GetComponentInParent<PlayerEyes>(true) != null) return true;
            if (go.GetComponentInParent<PlayerAvatarRightArm>(true) != null) return true;
            if (go.GetComponentInParent<PlayerAvatarLeftArm>(true) != null) return true;
            if (go.GetComponentInParent<PlayerAvatarEyelids>(true) != null) return true;
            if (go.GetComponentInParent<PlayerAvatarOverchargeVisuals>(true) != null) return true;

            return false;
        }
    }
}
