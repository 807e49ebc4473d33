// The host's part: adds the plugin as BepInEx would, plays a second of the stand-in game's frames in the
// game's order and prints what the camera shows and what each patch touches.
using System;
using HarmonyLib;
using NoCameraMotion;
using Pigeon.Movement;
using UnityEngine;

var plugin = new GameObject().AddComponent<Plugin>();
var player = new GameObject(); var look = player.AddComponent<PlayerLook>(); var bob = player.AddComponent<Headbob>(); var animation = player.AddComponent<PlayerAnimation>();
Animancer.AnimancerState Slide(bool looping) => new() { Key = new PlayerAnimation.Key { state = PlayerAnimation.State.Slide }, IsLooping = looping };
object Field(string name) => AccessTools.Field(typeof(PlayerLook), name).GetValue(look);
string Layer(int i) => $"{animation.layers[i].Time:0.00}x{animation.layers[i].Speed}";
// Walk, crouch at 16, slide 26-50 (entry clip, then looping from 29); a shot at 12, a FOV pulse at 20, aim 30-40, water 40-50, a landing at 45.
for (int f = 1; f <= 60; f++)
{
    Time.frameCount = f; Time.time = f / 60f; Time.deltaTime = 1f / 60f;
    bool low = f > 15 && f <= 50; animation.Sliding = f > 25 && f <= 50;
    look.head = new(0f, MathF.Sin(f) * .05f - (low ? .5f : 0f), 0f); if (low) look.Crouch();
    if (f == 20) look.fovPulse = 10f;
    look.aiming = f >= 30 && f <= 40; look.inWater = f >= 40 && f <= 50;
    if (f == 26 || f == 29) animation.layers = [Slide(f == 29), Slide(f == 29)];
    if (f == 12) new RecoilData { rotation = new(-2f, 1f, 3f), kick = -.1f }.HandleRecoil(look);
    look.HandleCameraControl(); look.HandleWater(); look.DecayShake(); look.UpdateCameraFOV();
    if (f == 45) bob.PlayLandingShock();
    animation.LateUpdate();
    Console.WriteLine($"{f,2} camera {look.position} {look.rotation} fov {Field("_fov"):0.0} shake {Field("rotationShake"):0.00} dip {bob.Dip:0.00} slide {Layer(0)} {Layer(1)}");
}
UnityEngine.Object.Destroy(plugin);
