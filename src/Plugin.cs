/*
 * Removes first-person camera motion by Harmony-patching game methods, and every patch does
 * nothing unless the plugin loaded cleanly and is enabled. Awake binds the config entries, then
 * applies all patches in the assembly; if any step throws, the patches are rolled back and Enabled
 * stays false. The recoil patch records each frame's camera roll and forward/back kick in shared
 * static state, and the camera-control prefix subtracts them in that same frame. Other patches
 * skip shake decay, water and landing effects, pin the FOV, and pause looping slide animations,
 * undoing the pause at the next first-person LateUpdate and on destroy.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Pigeon.Movement;
using UnityEngine;

namespace NoCameraMotion;

[BepInPlugin("local.mycopunk.nocameramotion", "NoCameraMotion", "1.1.1")]
[BepInProcess("Mycopunk.exe")]
[MycoModAttribute("NoCameraMotion 1.1.1 (camera accessibility)", ModFlags.IsClientSide)]
[BepInDependency("example.modsettingsmenu", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    static ConfigEntry<bool> enabledOption; static ConfigEntry<bool> preserveHeightOption;
    static ConfigEntry<bool> disableFovOption; static ConfigEntry<bool> disableAimFovOption;
    static ConfigEntry<bool> disableRecoilCameraShakeOption;
    static ConfigEntry<bool> stabilizeWeaponOption; static ConfigEntry<float> slideSettleOption;
    /// <summary>
    /// Set true only after every patch applied, so Enabled and all the patches stay inert after a
    /// failed load or after OnDestroy.
    /// </summary>
    static bool ready;
    Harmony harmony;

    internal static bool Enabled() => ready && enabledOption.Value;
    internal static bool PreserveHeight() => preserveHeightOption.Value;
    internal static bool DisableFov() => disableFovOption.Value;
    internal static bool DisableAimFov() => disableAimFovOption.Value;
    internal static bool DisableRecoilCameraShake() => disableRecoilCameraShakeOption.Value;
    internal static bool StabilizeWeapon() => stabilizeWeaponOption.Value;
    /// <summary>
    /// NaN falls back to the 0.18 default, and other values are clamped: 1.5 becomes 1 and -0.2
    /// becomes 0.
    /// </summary>
    internal static float SlideSettleTime() { float value = slideSettleOption.Value; return float.IsNaN(value) ? .18f : Mathf.Clamp(value, 0f, 1f); }

    void Awake()
    {
        enabledOption = Config.Bind("General","Enabled",true,"Enable stabilization. ModSettingsMenu changes apply live. Restart after editing the file outside the game.");
        preserveHeightOption = Config.Bind("General","PreserveCrouchHeight",true,"Keep normal crouch/slide eye-height changes. False removes them too, but may cause camera clipping.");
        disableFovOption = Config.Bind("General","DisableDynamicFov",true,"Remove additive speed/ability FOV pulses. Aim zoom is controlled separately by DisableAimFov.");
        disableAimFovOption = Config.Bind("General","DisableAimFov",true,"Keep your normal base FOV during aim-in, held aim, and aim-out. Does not skip the aiming logic or animation blending.");
        disableRecoilCameraShakeOption = Config.Bind("General","DisableRecoilCameraShake",true,"Remove recoil camera roll and forward/back camera kick while preserving normal aim recoil and the gun firing animation. False restores the recoil camera effects retained in 1.1.0. Applies live.");
        stabilizeWeaponOption = Config.Bind("General","StabilizeSlideWeapon",true,"Pause only looping first-person slide animation states after their settling time. Entry blending and separate firing/recoil, reload and melee states remain active. Does not lock the gun transform or change mouse-look sway.");
        slideSettleOption = Config.Bind("General","SlidePoseSettleSeconds",.18f,"Slide clip time to allow before holding its pose (0 to 1 seconds; default 0.18). Raise this if a weapon has not settled into its slide position. Non-looping entry clips are never paused.");
        // Binding the obsolete key and then removing it drops it from the config, so the Save
        // below rewrites the file without it.
        Config.Bind("General","DisableAimRecoil",false,"Obsolete; removed in 1.1.0.");
        Config.Remove(new ConfigDefinition("General","DisableAimRecoil"));
        Config.Save();
        harmony = new Harmony("local.mycopunk.nocameramotion");
        // Initialize runs before PatchAll, so missing PlayerLook fields throw before any method is
        // patched, and the catch then unpatches whatever was applied.
        try { RecoilCapturePatch.Initialize(); harmony.PatchAll(System.Reflection.Assembly.GetExecutingAssembly()); ready = true; Logger.LogInfo("NoCameraMotion 1.1.1 loaded: 7 targets patched. Aim recoil retained; recoil camera shake configurable. Configure in ModSettingsMenu (F10 by default)."); }
        catch (Exception exception) { ready = false; harmony.UnpatchSelf(); Logger.LogError("NoCameraMotion could not apply its patches; rolled back. Game files may differ from the supplied build."); Logger.LogError(exception); }
    }

    /// <summary>
    /// ready is cleared first so patches still running become no-ops, and paused slide animations
    /// get their speeds back before the patches are removed.
    /// </summary>
    void OnDestroy() { ready = false; SlideWeaponPatch.Restore(); if (harmony != null) harmony.UnpatchSelf(); }
}

/// <summary>
/// The patched method receives a PlayerLook as its first argument; each call's change to the z
/// parts of addRotation and addPositionLocal is measured.
/// </summary>
[HarmonyPatch(typeof(RecoilData), "HandleRecoil")]
internal static class RecoilCapturePatch
{
    /// <summary>
    /// owner, frame, roll and localZ hold running totals for one PlayerLook in one frame.
    /// </summary>
    static PlayerLook owner;
    static int frame;
    static float roll;
    static float localZ;
    /// <summary>
    /// AccessTools returns null for a missing field, which Initialize turns into an exception.
    /// </summary>
    static readonly System.Reflection.FieldInfo rotationField = AccessTools.Field(typeof(PlayerLook), "addRotation");
    static readonly System.Reflection.FieldInfo positionField = AccessTools.Field(typeof(PlayerLook), "addPositionLocal");

    internal static void Initialize() { if (rotationField == null || positionField == null) throw new MissingFieldException("PlayerLook recoil offset fields were not found."); }

    static float ReadZ(System.Reflection.FieldInfo field, PlayerLook look) => ((Vector3)field.GetValue(look)).z;
    /// <summary>
    /// A capture needs both options on and a live PlayerLook; Unity's bool conversion treats a
    /// destroyed object as false.
    /// </summary>
    [HarmonyPrefix]
    static void Prefix(PlayerLook __0, out Vector3 __state)
    {
        // x and y: roll and forward/back kick before this shot; z marks a capture.
        __state = Plugin.Enabled() && Plugin.DisableRecoilCameraShake() && __0 ? new Vector3(ReadZ(rotationField, __0), ReadZ(positionField, __0), 1f) : Vector3.zero;
    }
    /// <summary>
    /// Running first among postfixes measures the change made by HandleRecoil itself, before other
    /// postfixes touch the fields.
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.First)]
    static void Postfix(PlayerLook __0, Vector3 __state)
    {
        if (__state.z == 0f || !Plugin.Enabled() || !__0) return; int now = Time.frameCount;
        // A new look or a new frame restarts the totals. For example, two shots in one frame with
        // roll changes of 2 and -0.5 add up to 1.5.
        if (!ReferenceEquals(owner, __0) || frame != now) { owner = __0; frame = now; roll = 0f; localZ = 0f; }
        roll += ReadZ(rotationField, __0) - __state.x;
        localZ += ReadZ(positionField, __0) - __state.y;
    }
    /// <summary>
    /// These return the totals only for the same look in the current frame and zero otherwise, so a
    /// stale capture is never subtracted.
    /// </summary>
    internal static Vector3 Rotation(PlayerLook look) => ReferenceEquals(owner, look) && frame == Time.frameCount ? new Vector3(0f,0f,roll) : Vector3.zero;
    internal static Vector3 Position(PlayerLook look) => ReferenceEquals(owner, look) && frame == Time.frameCount ? new Vector3(0f,0f,localZ) : Vector3.zero;
}

[HarmonyPatch(typeof(PlayerLook), "HandleCameraControl")]
internal static class CameraControlPatch
{
    [HarmonyPrefix]
    static void Prefix(PlayerLook __instance, out Vector4 __state, ref Vector3 ___addRotation, ref Vector3 ___addPositionLocal, ref float ___headAnimationWeight, ref float ___targetHeadAnimationWeight, ref float ___stopHeadWeightOverrideTime)
    {
        // w of 1 tells the finalizer that the head fields were changed and must be put back.
        __state = default; if (!Plugin.Enabled()) return;
        // This frame's recoil roll and kick come out; pitch and yaw, the aim recoil, stay.
        ___addRotation -= RecoilCapturePatch.Rotation(__instance); ___addPositionLocal -= RecoilCapturePatch.Position(__instance);
        // The camera stops following the head; PreserveCrouchHeight keeps an active crouch/slide override.
        __state = new Vector4(___headAnimationWeight, ___targetHeadAnimationWeight, ___stopHeadWeightOverrideTime, 1f);
        ___headAnimationWeight = 0f; ___targetHeadAnimationWeight = 0f; if (!Plugin.PreserveHeight()) ___stopHeadWeightOverrideTime = 0f;
    }
    /// <summary>
    /// A finalizer runs even when HandleCameraControl throws, so the saved head weights and
    /// override time reach the game's state again after every call the prefix changed.
    /// </summary>
    [HarmonyFinalizer]
    static void Finalizer(Vector4 __state, ref float ___headAnimationWeight, ref float ___targetHeadAnimationWeight, ref float ___stopHeadWeightOverrideTime)
    {
        if (__state.w != 0f) { ___headAnimationWeight = __state.x; ___targetHeadAnimationWeight = __state.y; ___stopHeadWeightOverrideTime = __state.z; }
    }
}

[HarmonyPatch(typeof(PlayerLook), "DecayShake")]
internal static class ShakePatch
{
    /// <summary>
    /// All shake magnitudes, slide-shake values, targets and cooldowns are zeroed, and returning
    /// false skips DecayShake.
    /// </summary>
    [HarmonyPrefix]
    static bool Prefix(ref float ___rotationShake, ref float ___translationShake, ref Vector2 ___slideShakePositionCurrent, ref Vector2 ___slideShakePositionTarget, ref float ___slideShakeRotationCurrent, ref float ___slideShakeRotationTarget, ref float ___slideShakePositionCooldown, ref float ___slideShakeRotationCooldown)
    {
        if (!Plugin.Enabled()) return true;
        ___rotationShake = 0f; ___translationShake = 0f; ___slideShakePositionCurrent = Vector2.zero; ___slideShakePositionTarget = Vector2.zero;
        ___slideShakeRotationCurrent = 0f; ___slideShakeRotationTarget = 0f; ___slideShakePositionCooldown = 0f; ___slideShakeRotationCooldown = 0f;
        return false;
    }
}

/// <summary>
/// Returning false skips the original, so while enabled HandleWater and PlayLandingShock never run.
/// </summary>
[HarmonyPatch(typeof(PlayerLook), "HandleWater")]
internal static class WaterPatch { [HarmonyPrefix] static bool Prefix() => !Plugin.Enabled(); }

[HarmonyPatch(typeof(Headbob), "PlayLandingShock")]
internal static class LandingPatch { [HarmonyPrefix] static bool Prefix() => !Plugin.Enabled(); }

[HarmonyPatch(typeof(PlayerLook), "UpdateCameraFOV")]
internal static class FovPatch
{
    [HarmonyPrefix]
    static void Prefix(out Vector2 __state, ref float ___fovPulse, float ___baseFov)
    {
        // y of 1 tells the finalizer to overwrite the FOV the original computed.
        __state = Vector2.zero; if (!Plugin.Enabled()) return;
        if (Plugin.DisableFov()) ___fovPulse = 0f;
        // The aim blend still runs; the finalizer keeps the base FOV plus any pulse left.
        if (Plugin.DisableAimFov()) __state = new Vector2(___baseFov + ___fovPulse, 1f);
    }
    [HarmonyFinalizer]
    static void Finalizer(Vector2 __state, ref float ____fov)
    {
        // With baseFov 90 and the pulse zeroed, _fov ends at 90. With DisableDynamicFov off and a
        // pulse of 5, it ends at 95.
        if (__state.y != 0f) ____fov = __state.x;
    }
}

[HarmonyPatch(typeof(PlayerAnimation), "LateUpdate")]
internal static class SlideWeaponPatch
{
    /// <summary>
    /// The states paused on layers 0 and 1, with the speeds they had before pausing.
    /// </summary>
    static Animancer.AnimancerState heldBase, heldAim; static float baseSpeed, aimSpeed;
    static void RestoreOne(ref Animancer.AnimancerState held, float speed)
    { var state = held; held = null; if (state != null) { try { state.Speed = speed; } catch (Exception) { } } }
    internal static void Restore() { RestoreOne(ref heldBase, baseSpeed); RestoreOne(ref heldAim, aimSpeed); }
    [HarmonyPrefix]
    static void Prefix(bool ___isFirstPerson)
    {
        // Each first-person LateUpdate first resumes last frame's paused states, so the original
        // runs at normal speed and the postfix decides again.
        if (___isFirstPerson) Restore();
    }
    static void HoldSlide(Animancer.AnimancerState state, ref Animancer.AnimancerState held, ref float speed)
    {
        if (state == null) return; var key = state.Key as PlayerAnimation.Key;
        // Non-looping entry clips are deliberately left alone.
        if (key == null || key.state != PlayerAnimation.State.Slide || !state.IsLooping || state.Time < Plugin.SlideSettleTime()) return;
        // The speed is saved before zeroing so Restore can put it back.
        speed = state.Speed; held = state; state.Speed = 0f;
    }
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    static void Postfix(PlayerAnimation __instance, bool ___isFirstPerson)
    {
        // Last postfix only pauses looped slide first-person states after their settling time;
        // transitions into slide remain normal, and firing/reload/melee states are unchanged.
        if (!___isFirstPerson || !Plugin.Enabled() || !Plugin.StabilizeWeapon() || !__instance.Sliding) return;
        // Layers 0 and 1 are held separately in heldBase and heldAim, so pausing one leaves the
        // other's saved speed intact.
        HoldSlide(__instance.GetCurrentState(0), ref heldBase, ref baseSpeed);
        HoldSlide(__instance.GetCurrentState(1), ref heldAim, ref aimSpeed);
    }
}
