/*
 * Checks that the level theme is pushed into the shared shader materials, which material each
 * block renderer ends up with, and how the vignette, camera shake, music, motif and one-off sounds
 * behave over simulated time. Each test builds or loads a level through the Game helpers, then
 * advances EngineHost by fixed times and reads material properties, audio source state or
 * transforms. The static Shaders property reaches the materials through LevelManager.instance, so
 * it only means something once a level has been started.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Theme, visuals and audio
public class ThemeAudioTests : Game
{
    /// <summary>
    /// Read afresh on every access, so it follows whichever LevelManager the latest PlayLevel or
    /// StartLevel set up.
    /// </summary>
    static ShaderDefinitions Shaders { get { return LevelManager.instance.Theme.Shaders; } }

    [Fact]
    public void TheThemeColoursTheMaterialsAndEachBlockGetsItsMaterialOrItsOwnFog()
    {
        // Three blocks cover three material cases: a plain block with lightmaps, a block with
        // HasLightmaps switched off, and a block with its own FogDefinition wired through
        // LevelObjectEffects.
        PlayLevel(level =>
        {
            Scenes.Block(level, Vector3.zero);
            Scenes.Block(level, Vector3.right).HasLightmaps = false;
            LevelObject foggy = Scenes.Block(level, new Vector3(0, 3, 0), "Foggy");
            FogDefinition fog = foggy.gameObject.AddComponent<FogDefinition>();
            fog.FogMaterial = new Material("Fog");
            // The fog bottom sits 2 below the foggy block at y 3, so at y 1 in the world; the
            // fogged material later reads _FogTop 3 and _FogDist 2, the gap from 1 to 3.
            fog.FogBottom = Scenes.Make("FogBottom", foggy.transform, new Vector3(0, -2, 0)).transform;
            foggy.gameObject.AddComponent<LevelObjectEffects>().FogEffect = fog;
        });
        ThemeDefinition theme = LevelManager.instance.Theme;

        // One theme property is checked on each shared material, each under the shader property
        // name that material uses.
        Assert.Equal(theme.TopColour, Shaders.TPageMat.GetColor("_ColorTop"));
        Assert.Equal(theme.RightColour, Shaders.TPageLightmapMat.GetColor("_ColorRight"));
        Assert.Equal(theme.TexturePage, Shaders.TPageFogMat.GetTexture("_MainTex"));
        Assert.Equal(theme.InteractColour, Shaders.InteractiveMaterial.GetColor("_InteractColour"));
        Assert.Equal(theme.BackGradient2, Shaders.BackGradient.GetColor("_ColorBot"));
        Assert.Equal(theme.VignetteYOffset, Shaders.Vignette.GetFloat("_YOffset"));
        // Starting values are read before time advances, so the checks measure a change and not an
        // absolute value.
        float conveyor = Shaders.ConveyorMaterial.GetFloat("_ScrollOffset");
        float pulse = Shaders.InteractiveMaterial.GetFloat("_Pulse");
        EngineHost.Run(0.25f);
        // The offset is expected to move 0.125 in 0.25 seconds, a rate of 0.5 per second, compared
        // to two decimal places.
        Assert.Equal(conveyor + 0.125f, Shaders.ConveyorMaterial.GetFloat("_ScrollOffset"), 2);
        Assert.NotEqual(pulse, Shaders.InteractiveMaterial.GetFloat("_Pulse"));

        // Assert.Same checks the very instances: lightmapped blocks share TPageLightmapMat and the
        // block with HasLightmaps false shares TPageMat.
        Assert.Same(Shaders.TPageLightmapMat, Find<MeshRenderer>("Block_0_0_0").sharedMaterial);
        Assert.Same(Shaders.TPageMat, Find<MeshRenderer>("Block_1_0_0").sharedMaterial);
        // The fogged block gets a material of its own, named with the TP_FOG_ prefix, which still
        // carries the theme's side colours.
        Material fogged = Find<MeshRenderer>("Foggy").sharedMaterial;
        Assert.StartsWith("TP_FOG_", fogged.name);
        Assert.Equal(3f, fogged.GetFloat("_FogTop"));
        Assert.Equal(2f, fogged.GetFloat("_FogDist"));
        Assert.Equal(theme.LeftColour, fogged.GetColor("_ColorLeft"));
    }

    [Fact]
    public void TheVignetteFadesToAndFromWashAndBlackAndTheCameraShakesAndSettles()
    {
        // The lone MaterialAnimator is checked only at the end, after the fades and the shake have
        // run, to show its value stays on its material.
        PlayLevel(level =>
        {
            MaterialAnimator animator = Scenes.Make("Glow", level).AddComponent<MaterialAnimator>();
            animator.AnimMaterial = new Material("Glow");
            animator.Name = "_Glow";
            animator.Value = 0.7f;
        });
        VignetteController vignette = GameManager.instance.Vignette;
        Material mat = Shaders.Vignette;
        // Receives the mixer's SFXOverride parameter; AudioMixer.GetFloat returns false when the
        // name is not exposed, so each check needs both the true result and the value.
        float sfx;

        // After a full second of wash, wash power reaches 1 and vignette power is expected at 0.8;
        // fading back restores GameManager's CurrentVignettePower.
        vignette.FadeToWash();
        EngineHost.Run(1f);
        Assert.Equal(1f, mat.GetFloat("_WashPower"));
        Assert.Equal(0.8f, mat.GetFloat("_VignettePower"), 3);
        vignette.FadeFromWash();
        EngineHost.Run(1f);
        Assert.Equal(0f, mat.GetFloat("_WashPower"));
        Assert.Equal(GameManager.instance.CurrentVignettePower, mat.GetFloat("_VignettePower"), 3);

        // Half a second into the fade to black, _Fade has dropped below 1 and the SFX override is
        // below 0; a second after fading back, _Fade is 1 again and the override is exactly 0.
        vignette.FadeToBlack();
        EngineHost.Run(0.5f);
        Assert.True(mat.GetFloat("_Fade") < 1f);
        Assert.True(SaveLoad.instance.MasterMixer.GetFloat("SFXOverride", out sfx) && sfx < 0f);
        vignette.FadeFromBlack();
        EngineHost.Run(1f);
        Assert.Equal(1f, mat.GetFloat("_Fade"));
        Assert.True(SaveLoad.instance.MasterMixer.GetFloat("SFXOverride", out sfx) && sfx == 0f);

        CameraShake shake = Camera.main.gameObject.AddComponent<CameraShake>();
        Vector3 still = shake.transform.localPosition;
        // A 0.6 second shake moves the camera on the first step; 0.7 seconds later, past its
        // length, the camera is back at the exact local position it had before.
        shake.ShakeCamera(0.6f);
        EngineHost.Step();
        Assert.NotEqual(still, shake.transform.localPosition);
        EngineHost.Run(0.7f);
        Assert.Equal(still, shake.transform.localPosition);

        Assert.Equal(0.7f, Find<MaterialAnimator>("Glow").AnimMaterial.GetFloat("_Glow"));
    }

    [Fact]
    public void ThemeMusicPlaysPerLevelOnTheMusicGroupAndSoundsGoToTheSFXGroup()
    {
        Boot();
        GameMaster master = GameMaster.instance;
        // The music source is told apart as the looping AudioSource under GameMaster, and the UI
        // source further down as a non-looping one that ignores listener pause.
        AudioSource music = master.gameObject.GetComponentsInChildren<AudioSource>().First(s => s.loop);
        Assert.Same(master.MixerMusicGroup, music.outputAudioMixerGroup);
        // After Boot alone no level has started, so nothing is playing yet.
        Assert.False(music.isPlaying);

        StartLevel(Scenes.LevelOne);
        Assert.Equal("ThemeMusic", music.clip.name);
        Assert.True(music.isPlaying);
        // Every AudioSource on the robot, children included, must route to the SFX group.
        Assert.All(EngineHost.Find("Robot").GetComponentsInChildren<AudioSource>(), s => Assert.Same(master.MixerSFXGroup, s.outputAudioMixerGroup));

        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Back);
        AudioSource ui = master.gameObject.GetComponentsInChildren<AudioSource>().First(s => s.ignoreListenerPause && !s.loop);
        Assert.True(ui.isPlaying);
        Assert.Same(master.MixerSFXGroup, ui.outputAudioMixerGroup);

        // A level that asks for no theme music stops it
        PlayLevel(level => level.GetComponent<LevelManager>().PlayThemeMusic = false, false);
        // The music is stopped and its clip cleared, not merely paused.
        Assert.False(music.isPlaying);
        Assert.Null(music.clip);
    }

    [Fact]
    public void MotifsPlayWhenTheirTimeComesAndHandleSoundFadesInAndOut()
    {
        // Handle gets a FadingAudio with a clip; Effects gets two particle children and one
        // AudioSource, reached by index through the Particles and Sounds arrays.
        PlayLevel(level =>
        {
            Scenes.Make("Handle", level).AddComponent<FadingAudio>().TheAudioClip = new AudioClip("Creak");
            EffectTrigger effects = Scenes.Make("Effects", level).AddComponent<EffectTrigger>();
            effects.Particles = new[] { Scenes.Make("Smoke", effects.transform), Scenes.Make("Sparks", effects.transform) };
            effects.Particles[0].AddComponent<ParticleSystem>();
            effects.Particles[1].AddComponent<ParticleSystem>();
            effects.Sounds = new[] { effects.gameObject.AddComponent<AudioSource>() };
        });
        // The motif source is the AudioSource on GameManager; by 22.1 seconds of play it is
        // expected to play a clip whose name starts with Motif, at volume 0.65.
        AudioSource motif = GameManager.instance.GetComponent<AudioSource>();
        Assert.False(motif.isPlaying);
        EngineHost.Run(22.1f);
        Assert.True(motif.isPlaying);
        Assert.StartsWith("Motif", motif.clip.name);
        Assert.Equal(0.65f, motif.volume);

        FadingAudio handle = Find<FadingAudio>("Handle");
        AudioSource creak = handle.GetComponent<AudioSource>();
        handle.PlaySound();
        // Volume is about 0.5 a quarter second in and 1 at three quarters of a second; after
        // StopSound it is 0 and stopped within half a second.
        EngineHost.Run(0.25f);
        Assert.True(creak.isPlaying);
        Assert.Equal(0.5f, creak.volume, 1);
        EngineHost.Run(0.5f);
        Assert.Equal(1f, creak.volume);
        handle.StopSound();
        EngineHost.Run(0.5f);
        Assert.Equal(0f, creak.volume);
        Assert.False(creak.isPlaying);

        EffectTrigger effects = Find<EffectTrigger>("Effects");
        Assert.False(Find<ParticleSystem>("Sparks").isPlaying);
        // The string argument picks by index: "1" starts Sparks, the second particle system, and
        // leaves Smoke, the first, idle, while "0" plays the first sound. SendMessage calls at
        // once, so the checks need no step.
        effects.gameObject.SendMessage("TriggerEffect", "1");
        effects.gameObject.SendMessage("TriggerAudio", "0");
        Assert.True(Find<ParticleSystem>("Sparks").isPlaying);
        Assert.False(Find<ParticleSystem>("Smoke").isPlaying);
        Assert.True(effects.Sounds[0].isPlaying);
    }
}
