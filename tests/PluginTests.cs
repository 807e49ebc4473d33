using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using NoCameraMotion;
using Pigeon.Movement;
using UnityEngine;
using Xunit;

// The plugin's state is static and Harmony's patches are global, so all tests stay in this one class.
public class PluginTests : IDisposable
{
    /// <summary>
    /// Matches the path the stub's BaseUnityPlugin builds from BepInEx/config and the plugin's GUID
    /// plus ".cfg".
    /// </summary>
    const string Cfg = "BepInEx/config/local.mycopunk.nocameramotion.cfg";
    readonly GameObject player = new();
    readonly PlayerLook look;
    readonly PlayerAnimation animation;
    Plugin plugin;

    /// <summary>
    /// Time is static, so it is reset here because Frame and Play move Time.time forward.
    /// </summary>
    public PluginTests() { Time.time = 1f; Time.deltaTime = .1f; look = player.AddComponent<PlayerLook>(); animation = player.AddComponent<PlayerAnimation>(); }
    public void Dispose() => UnityEngine.Object.Destroy(plugin);
    void Load(string cfg = "")
    {
        // A new temp directory per load gives each test its own config folder, since the stub
        // resolves the relative config path against the current directory; the text is written
        // first so the plugin's ConfigFile reads it on construction.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName); Directory.CreateDirectory("BepInEx/config"); File.WriteAllText(Cfg, cfg);
        plugin = new GameObject().AddComponent<Plugin>();
    }
    /// <summary>
    /// When the plugin has already bound the key, Bind returns that entry and ignores the default,
    /// so assigning Value changes the plugin's live setting.
    /// </summary>
    void Set<T>(string key, T value) => plugin.Config.Bind("General", key, value, "").Value = value;
    static float Get(object o, string field) => (float)AccessTools.Field(o.GetType(), field).GetValue(o);
    /// <summary>
    /// Counts methods that still have a patch owner from any Harmony instance.
    /// </summary>
    static int Patched() => Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Count > 0);
    static Animancer.AnimancerState Slide(bool looping = true) => new() { Key = new PlayerAnimation.Key { state = PlayerAnimation.State.Slide }, IsLooping = looping };
    /// <summary>
    /// Advances the clock first, so LateUpdate sees the new elapsed time.
    /// </summary>
    void Frame(float seconds) { Time.time += seconds; animation.LateUpdate(); }

    [Fact]
    public void LoadReadsTheFile()
    {
        Load("[General]\nEnabled = false\nDisableAimRecoil = true\n");
        var text = File.ReadAllText(Cfg);
        // The unknown key must be gone from the saved file and seven keys written, and with
        // Enabled false the seven patches stay in place while water roll stays nonzero.
        Assert.DoesNotContain("DisableAimRecoil", text); Assert.Equal(7, text.Split('\n').Count(l => l.Contains(" = "))); Assert.Equal(7, Patched());
        look.inWater = true; look.HandleWater(); Assert.NotEqual(0f, look.rotation.z);
    }

    [Fact]
    public void HeadMotion()
    {
        Load(); look.head = new(0f, -.5f, 0f);
        object[] Weights() => AccessTools.GetDeclaredFields(typeof(PlayerLook)).Where(f => f.Name.Contains("Weight")).Select(f => f.GetValue(look)).ToArray();
        // With defaults, head height is dropped to 0 and no field whose name contains Weight
        // changes.
        var before = Weights(); look.HandleCameraControl(); Assert.Equal(0f, look.position.y); Assert.Equal(before, Weights());
        // After Crouch, the -0.5 head offset is kept because PreserveCrouchHeight is on by
        // default.
        look.Crouch(); look.HandleCameraControl(); Assert.Equal(-.5f, look.position.y);
        Set("PreserveCrouchHeight", false); look.HandleCameraControl(); Assert.Equal(0f, look.position.y);
    }

    [Fact]
    public void Shake()
    {
        Load(); look.DecayShake();
        Assert.All(AccessTools.GetDeclaredFields(typeof(PlayerLook)).Where(f => f.Name.Contains("hake")), f => Assert.Equal(Activator.CreateInstance(f.FieldType), f.GetValue(look)));
    }

    [Fact]
    public void Water() { Load(); look.inWater = true; look.HandleWater(); Assert.Equal(0f, look.rotation.z); }

    [Fact]
    public void Landing() { Load(); var bob = player.AddComponent<Headbob>(); bob.PlayLandingShock(); Assert.Equal(0f, bob.Dip); }

    [Fact]
    public void Fov()
    {
        Load(); look.aiming = true;
        float Read() { look.fovPulse = 10f; look.UpdateCameraFOV(); return Get(look, "_fov"); }
        // With aiming and a pulse of 10, both defaults give 90, allowing aim FOV gives 60, and
        // allowing only dynamic FOV gives 100.
        Assert.Equal(90f, Read()); Set("DisableAimFov", false); Assert.Equal(60f, Read());
        Set("DisableAimFov", true); Set("DisableDynamicFov", false); Assert.Equal(100f, Read());
    }

    [Fact]
    public void Recoil()
    {
        Load(); var gun = new RecoilData { rotation = new(-2f, 1f, 3f), kick = -.1f }; var other = player.AddComponent<PlayerLook>();
        gun.HandleRecoil(look); look.HandleCameraControl(); other.HandleCameraControl();
        // The recoil pitch and yaw (-2, 1) pass through, roll and kick are zeroed, and the second
        // PlayerLook's roll is untouched.
        Assert.Equal((-2f, 1f, 0f, 0f, 0f), (look.rotation.x, look.rotation.y, look.rotation.z, look.position.z, other.rotation.z));
        // On the next frame the roll stays at 0.
        Time.frameCount++; look.HandleCameraControl(); Assert.Equal(0f, look.rotation.z);
        Set("DisableRecoilCameraShake", false); gun.HandleRecoil(look); look.HandleCameraControl(); Assert.Equal((3f, -.1f), (look.rotation.z, look.position.z));
    }

    [Fact]
    public void SlideWeapon()
    {
        Load(); animation.Sliding = true; animation.layers = [Slide(), Slide()];
        // Both slide layers stop at 0.25 s with speed 0, so the further half second adds nothing.
        Frame(.25f); Frame(.5f); Assert.All(animation.layers, s => Assert.Equal((.25f, 0f), (s.Time, s.Speed)));
        animation.Sliding = false; Frame(0f); Assert.All(animation.layers, s => Assert.Equal(1f, s.Speed));
        animation.Sliding = true; animation.layers = [Slide(false), new() { Key = new PlayerAnimation.Key(), IsLooping = true }];
        // A non-looping slide and a non-slide state both keep running: 0.25 + 0.25 = 0.5.
        Frame(.25f); Frame(.25f); Assert.All(animation.layers, s => Assert.Equal(.5f, s.Time));
        Set("SlidePoseSettleSeconds", 1.5f); animation.layers = [Slide(), Slide()]; Frame(1.25f); Assert.Equal(0f, animation.layers[0].Speed);
        // A NaN settle time leaves the slide layer's speed at 1.
        Set("SlidePoseSettleSeconds", float.NaN); animation.layers = [Slide(), Slide()]; Frame(.125f); Assert.Equal(1f, animation.layers[0].Speed);
    }

    [Fact]
    public void DisabledLive()
    {
        string Play()
        {
            Time.time = 1f; var l = player.AddComponent<PlayerLook>(); var bob = player.AddComponent<Headbob>(); var a = player.AddComponent<PlayerAnimation>();
            l.head = new(0f, .5f, 0f); l.inWater = l.aiming = a.Sliding = true; l.fovPulse = 10f; a.layers = [Slide(), Slide()];
            new RecoilData { rotation = new(1f, 2f, 3f), kick = 1f }.HandleRecoil(l); l.HandleCameraControl(); l.HandleWater(); l.DecayShake(); l.UpdateCameraFOV(); bob.PlayLandingShock(); Time.time += .25f; a.LateUpdate();
            return $"{l.position}{l.rotation}{Get(l, "_fov")} {Get(l, "rotationShake")} {bob.Dip} {a.layers[0].Speed}";
        }
        // Play before Load records the unpatched result; with the plugin the result differs, and
        // setting Enabled to false brings it back without reloading.
        var own = Play(); Load(); Assert.NotEqual(own, Play()); Set("Enabled", false); Assert.Equal(own, Play());
    }

    [Fact]
    public void Unload()
    {
        Load(); animation.Sliding = true; animation.layers = [Slide(), Slide()]; Frame(.25f); Assert.Equal(0f, animation.layers[0].Speed);
        // Destroying the plugin restores slide speed to 1 and leaves no patched methods.
        UnityEngine.Object.Destroy(plugin); Assert.Equal(1f, animation.layers[0].Speed); Assert.Equal(0, Patched());
    }
}
