// Stand-in for the game, which no registry serves: the fields the patches inject and the methods they patch,
// each doing one plain thing. The host sets the public inputs; NoInlining keeps a patch from being bypassed.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

public enum ModFlags { IsClientSide = 1 }
public sealed class MycoModAttribute : Attribute { public MycoModAttribute(string name, ModFlags flags) { } }

namespace Pigeon.Movement
{
    public class PlayerLook : MonoBehaviour
    {
        // Inputs: the animated head's offset (bob, crouch drop), FOV, aim, water; outputs: the camera.
        public Vector3 head, position, rotation; public float baseFov = 90f, fovPulse; public bool aiming, inWater;
        internal Vector3 addRotation, addPositionLocal;
        float headAnimationWeight = 1f, targetHeadAnimationWeight = 1f, stopHeadWeightOverrideTime, _fov, aimBlend;
        // Shake left from spawning in.
        float rotationShake = 1f, translationShake = 1f, slideShakeRotationCurrent = 1f, slideShakeRotationTarget = 1f, slideShakePositionCooldown = 1f, slideShakeRotationCooldown = 1f;
        Vector2 slideShakePositionCurrent = new(1f, 1f), slideShakePositionTarget = new(1f, 1f);

        // Crouching and sliding override the head weight to 1 for a while.
        public void Crouch() => stopHeadWeightOverrideTime = Time.time + .3f;
        [MethodImpl(NoInlining)] public void HandleCameraControl()
        {
            position = head * (Time.time < stopHeadWeightOverrideTime ? 1f : headAnimationWeight) + addPositionLocal; rotation = addRotation;
            headAnimationWeight += Mathf.Clamp(targetHeadAnimationWeight - headAnimationWeight, -Time.deltaTime, Time.deltaTime);
            addRotation *= .5f; addPositionLocal *= .5f;
        }
        [MethodImpl(NoInlining)] public void DecayShake()
        {
            rotationShake *= .9f; translationShake *= .9f; slideShakeRotationCurrent *= .9f; slideShakeRotationTarget *= .9f; slideShakePositionCurrent *= .9f; slideShakePositionTarget *= .9f;
            slideShakePositionCooldown *= .9f; slideShakeRotationCooldown *= .9f;
        }
        [MethodImpl(NoInlining)] public void HandleWater() { if (inWater) rotation.z += MathF.Sin(Time.time * 6f) * 2f; }
        [MethodImpl(NoInlining)] public void UpdateCameraFOV()
        {
            aimBlend = Mathf.Clamp(aimBlend + (aiming ? 5f : -5f) * Time.deltaTime, 0f, 1f);
            _fov = baseFov + fovPulse - 30f * aimBlend; fovPulse *= .8f;
        }
    }

    public class Headbob : MonoBehaviour
    {
        float landed = -1f;
        public float Dip => MathF.Min(0f, Time.time - landed - .3f);
        [MethodImpl(NoInlining)] public void PlayLandingShock() => landed = Time.time;
    }

    // A shot's pitch, yaw and roll, and its forward/back kick.
    public class RecoilData
    {
        public Vector3 rotation; public float kick;
        [MethodImpl(NoInlining)] public void HandleRecoil(PlayerLook look) { look.addRotation += rotation; look.addPositionLocal.z += kick; }
    }

    public class PlayerAnimation : MonoBehaviour
    {
        public enum State { Run, Slide }
        public class Key { public State state; }
        bool isFirstPerson = true;
        public bool Sliding;
        // Animancer plays each layer's state on between frames; LateUpdate's own work isn't modelled.
        public Animancer.AnimancerState[] layers = [new(), new()];
        public Animancer.AnimancerState GetCurrentState(int layer) => layers[layer];
        [MethodImpl(NoInlining)] public void LateUpdate() { }
    }
}
