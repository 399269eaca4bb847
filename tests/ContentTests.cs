/*
 * Tests for packed game content: unpacking on first start, the name rules that map requested
 * textures and audio to bundle assets, filling material textures from bundles, the error dialog,
 * and UI rects scaled to screen width. Bundle plants a fake AssetBundle in the static
 * OBBPackageInfo.bundles table so the loaders find it without any download. Named gives each asset
 * the name those loaders search for.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ContentTests : SceneTest
{
    /// <summary>
    /// Stores the bundle at the slot given by the group's enum value and replaces whatever was
    /// there. The names given here are the ones LoadTexture and LoadAudio later match.
    /// </summary>
    static AssetBundle Bundle(OBBPackageInfo.bundleGroups group, params (string name, Object asset)[] assets)
    {
        var bundle = new AssetBundle();
        foreach (var (name, asset) in assets) bundle.Add(name, asset);
        OBBPackageInfo.bundles[(int)group] = bundle;
        return bundle;
    }

    static T Named<T>(string name) where T : Object, new()
    {
        return new T { name = name };
    }

    [Fact]
    public void UnpackingWithNoExpansionFileEndsUnpackedWithTheErrorShown()
    {
        // Unpacking starts when the manager joins the menu scene. Its progress labels change and
        // are gone by the end, so forty Screen() results are merged into one set rather than
        // checking a single snapshot.
        MainMenuScene.Add("PackedContentManager", typeof(PackedContentManager));
        var seen = new HashSet<string>();
        for (int i = 0; i < 40; i++) seen.UnionWith(Screen());

        Assert.Contains("label: Installing: Tracks1", seen);
        Assert.Contains("label: Installing: Screens", seen);
        Assert.Contains("label: %30", seen);
        Assert.Contains("box:  x3", seen);
        // Exactly ten failed opens must be logged. The WWW error text is "Couldn't open " followed
        // by the URL, so each URL starts with jar:file.
        Assert.Equal(10, Host.Log.Count(l => l.StartsWith("Warning: Couldn't open jar:file")));
        Assert.Equal(1, PlayerPrefs.GetInt("Unpacked"));
        Assert.True(OBBPackageInfo.unpacked);
        Assert.DoesNotContain(Screen(), l => l.StartsWith("label:"));

        // Unpacking still completes, but the first failed group, Tracks1, is named in a
        // Notification dialog built from the error textures. That dialog's object becomes
        // Camera.main, replacing Main Camera.
        GameObject dialog = GameObject.Find("Notification");
        Assert.Equal("Tracks1", GameObject.Find("Notification/Text").GetComponent<GUIText>().text);
        Assert.Equal("MenuScreen_PopupErrorBG", dialog.GetComponent<GUITexture>().texture.name);
        Assert.Equal("MenuScreen_PopupErrorButton", GameObject.Find("Notification/Button").GetComponent<GUITexture>().texture.name);
        Assert.Equal("Black", GameObject.Find("Notification/Black BG").GetComponent<GUITexture>().texture.name);
        Assert.Equal(dialog, Camera.main.gameObject);
        Assert.Null(GameObject.Find("Main Camera"));
    }

    [Fact]
    public void LaterStartsSayLoading()
    {
        // With Unpacked already set, the same manager labels its work Loading instead of
        // Installing.
        PlayerPrefs.SetInt("Unpacked", 1);
        MainMenuScene.Add("PackedContentManager", typeof(PackedContentManager));
        Assert.Contains("label: Loading: Tracks1", Screen());
    }

    [Fact]
    public void TextureNamesFollowEachGroupsRule()
    {
        var road = Named<Texture2D>("Road_Map");
        var tyres = Named<Texture2D>("MenuCar_Tyres");
        var poster = Named<Texture2D>("Poster");
        Bundle(OBBPackageInfo.bundleGroups.TextureTrack2, ("Road_Map", road));
        Bundle(OBBPackageInfo.bundleGroups.TextureCars, ("MenuCar_Tyres", tyres));
        Bundle(OBBPackageInfo.bundleGroups.TextureCups, ("Poster", poster));

        // Each group maps requested names its own way. In TextureTrack2, Road_transparent and Road
        // both resolve to Road_Map, and the integer overload with 1 reaches the same asset.
        // TextureCars maps RearWheel_L to MenuCar_Tyres, and TextureCups uses the name as given.
        Assert.Same(road, OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.TextureTrack2, "Road_transparent"));
        Assert.Same(road, OBBPackageInfo.LoadTexture(1, "Road"));
        Assert.Same(tyres, OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.TextureCars, "RearWheel_L"));
        Assert.Same(poster, OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.TextureCups, "Poster"));
        // TextureLoading names come back without any planted bundle. Asking an audio group for a
        // texture gives a texture of width 0 rather than null. Group 6 lives in Cars.unity3d.
        Assert.Equal("MenuScreen_Title", OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.TextureLoading, "MenuScreen_Title").name);
        Assert.Equal("Black", OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.TextureLoading, "Black").name);
        Assert.Equal(0, OBBPackageInfo.LoadTexture(OBBPackageInfo.bundleGroups.AudioMusic, "Road").width);
        Assert.EndsWith("/Cars.unity3d", OBBPackageInfo.BundleLocation(6));
    }

    [Fact]
    public void AudioNamesFallBackFromNight()
    {
        var desert = new AudioClip();
        var wind = new AudioClip();
        Bundle(OBBPackageInfo.bundleGroups.AudioMusic, ("Music_Desert", desert));
        Bundle(OBBPackageInfo.bundleGroups.AudioAmbience, ("Ambience_Wind", wind));

        // Audio names take the group's prefix, Music_ or Ambience_. A _Night name falls back to
        // the plain clip when only that clip exists.
        Assert.Same(desert, OBBPackageInfo.LoadAudio(OBBPackageInfo.bundleGroups.AudioMusic, "Desert"));
        Assert.Same(desert, OBBPackageInfo.LoadAudio(OBBPackageInfo.bundleGroups.AudioMusic, "Desert_Night"));
        Assert.Same(wind, OBBPackageInfo.LoadAudio(OBBPackageInfo.bundleGroups.AudioAmbience, "Wind"));
    }

    [Fact]
    public void MaterialsWithoutTexturesGetTheirBundleTexture()
    {
        var road = Named<Texture2D>("Road_Map");
        Bundle(OBBPackageInfo.bundleGroups.TextureTrack1, ("Road_Map", road));
        var track = new GameObject("track");
        var renderer = track.AddComponent<Renderer>();
        renderer.sharedMaterials = new[] { Named<Material>("Road") };
        var wall = new GameObject("wall");
        wall.transform.SetParent(track.transform);
        wall.AddComponent<Renderer>().sharedMaterials = new[] { Named<Material>("Wall") };
        var deep = new GameObject("deep");
        deep.transform.SetParent(wall.transform);
        deep.AddComponent<Renderer>().sharedMaterials = new[] { Named<Material>("Deep") };
        track.AddComponent<PackedTextureManager>();

        // Road gets Road_Map through an instanced material. Wall has no bundle texture, so a
        // warning and the error dialog name its "(Instance)" copy. Deep, one level further down,
        // must log nothing.
        Assert.Same(road, renderer.materials[0].mainTexture);
        Assert.Contains("Warning: Wall (Instance) not found in bundle, Showing Error", Host.Log);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Deep"));
        Assert.Equal("Wall (Instance)", GameObject.Find("Notification/Text").GetComponent<GUIText>().text);
    }

    [Fact]
    public void ClickingOkOnAnErrorQuits()
    {
        new MessageDialougeLite().Init("OK", "Broken", "MenuScreen_PopupErrorBG", "MenuScreen_PopupErrorButton", MessageDialougeLite.messageType.error);
        // At y=120, a release at x=100 misses the OK button and one at x=400 hits it. The dialog
        // clears initialized at once, and its object is gone after a 0.2 s frame.
        Host.MouseUp(100, 120);
        Host.Frame(0.02f);
        Assert.False(Host.QuitRequested);
        Host.MouseUp(400, 120);
        Host.Frame(0.02f);
        Assert.True(Host.QuitRequested);
        Assert.False(MessageDialougeLite.initialized);
        Host.Frame(0.2f);
        Assert.Null(GameObject.Find("Notification"));
    }

    [Fact]
    public void WidthDependentRectScalesWithTheScreen()
    {
        var scaled = new GameObject("ui");
        // Added while inactive, so Unity's Awake and OnEnable wait until SetActive(true), which
        // comes after InitialRect and InitialScreen are set.
        scaled.SetActive(false);
        var ui = scaled.AddComponent<SA_UIWidthDependence>();
        ui.InitialRect = new Rect(40, 20, 200, 100);
        ui.InitialScreen = new Rect(0, 0, 800, 480);
        scaled.SetActive(true);
        UnityEngine.Screen.width = 1200;
        Host.Frame(0.02f);
        // Both axes scale by the width ratio 1200/800 = 1.5. The size 200x100 becomes 300x150, and
        // the position 40,20 becomes 60,30.
        Assert.Equal(new Vector3(300, 150, 0), (Vector3)ui.rect.sizeDelta);
        Assert.Equal(new Vector3(60, 30, 0), (Vector3)ui.rect.anchoredPosition);

        // With CaclulcateOnlyOntStart set, going back to width 800 leaves the 1.5x size in place.
        ui.CaclulcateOnlyOntStart = true;
        UnityEngine.Screen.width = 800;
        Host.Frame(0.02f);
        Assert.Equal(300f, ui.rect.sizeDelta.x);

        // The editor locks the rect while the ratio is kept; removing the component unlocks it.
        ui.rect.hideFlags = HideFlags.NotEditable;
        Object.Destroy(ui);
        Host.Frame(0.02f);
        Assert.Equal(HideFlags.None, scaled.GetComponent<RectTransform>().hideFlags);
    }
}
