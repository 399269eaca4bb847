/*
 * Maps each content group to an asset bundle stored in an Android OBB expansion file and loads
 * textures and audio from those bundles. The bundleGroups enum values index the parallel arrays
 * bundleGroupNames, bundles and bundleGroupMaterialPaths, so all of them must keep the same order.
 * LoadAssetFromBundle fills a bundles slot, and LoadTexture and LoadAudio read that slot, so the
 * bundle has to be loaded before assets are requested from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//static class to determine location and structure of OBB files
public static class OBBPackageInfo
{
    public enum bundleGroups{TextureTrack1=0,TextureTrack2,TextureTrack3, TextureTrack4, TextureQuickRace, 
        TextureCups, TextureCars,TextureLoading, AudioAmbience, AudioMusic};

    public static string[] bundleGroupNames = {
                                                  "Tracks1", "Tracks2", "Tracks3", "Tracks4", "QuickRace",
                                                  "Cups", "Cars", "Loading", "Ambience", "Music"
                                              };
    /// <summary>
    /// The slots stay null until LoadAssetFromBundle stores the downloaded bundle for that index.
    /// </summary>
    public static AssetBundle[] bundles = new AssetBundle[bundleGroupNames.Length];
    /// <summary>
    /// A null entry means the group has no material path.
    /// </summary>
    public static string[] bundleGroupMaterialPaths = {
                                                          "MaterialsTracks1", "MaterialsTracks2", "MaterialsTracks3", "MaterialsTracks4", null,
                                                          "MaterialsCar", null, null, null, null
                                                      };
    public static bool unpacked = false;
    public static String BundleLocation(int type)
    {
        // The group name becomes the bundle file inside the archive. For example, index 6 resolves
        // to "Cars.unity3d".
        return "jar:file:///mnt/sdcard/Android/obb/com.lanvavia.minimoto/main.4.com.lanvavia.minimoto.obb!/" + bundleGroupNames[type] + ".unity3d";
    }
	
	public static Texture2D LoadTexture(bundleGroups type, string textureName)
	{
		return LoadTexture((int)type, textureName);
	}

    //should you be trying to load a texture, tell me what it is, then the texture name.
    public static Texture2D LoadTexture(int type, string textureName)
    {
        if (type == (int)bundleGroups.TextureLoading)
        {
            // Only names that match this test come from Resources. Any other name in the Loading
            // group falls through and is loaded from bundle index 7.
            if (textureName.Contains("MenuScreen_")|| textureName=="Black")
            {
                return Resources.Load(textureName, typeof (Texture2D)) as Texture2D;
            }
        }
        else if (type >= (int)bundleGroups.TextureTrack1 && type < (int)bundleGroups.TextureQuickRace)
        {
            if (textureName.Contains("_transparent"))
            {
                    // Everything from "_transparent" onwards is cut off. Together with the suffix
                    // added below, "Road_transparent" becomes "Road_Map".
                    textureName = textureName.Substring(0, textureName.IndexOf("_transparent"));
            }

            Debug.Log("assigning texture " + textureName + " from bundle " + bundles[type] + bundleGroupNames[type]);
            textureName += "_Map";

        }
        else if (type == (int)bundleGroups.TextureCars)
        {
            if(textureName.Contains("Wheel"))
            {
                // Every wheel texture name maps to the same tyre texture.
                textureName="MenuCar_Tyres";
            }            

        }
        else if (type == (int)bundleGroups.TextureQuickRace || type == (int)bundleGroups.TextureCups)
        {
            // loaded from the bundle under the given name
        }
        else 
        {      
            Debug.LogWarning("This texture type not yet implimented. Blank texture returned");
            // The Ambience and Music groups, and any other index, end here with a 0x0 texture.
            return new Texture2D(0, 0);
        }
        

        return bundles[type].LoadAsync(textureName, typeof(Texture2D)).asset as Texture2D;
    }

    public static AudioClip LoadAudio(bundleGroups type, string audioName)
    {
        switch (type)
        {
            case bundleGroups.AudioMusic:
                if (bundles[(int)type].Contains("Music_" + audioName))
                {
                    return bundles[(int)type].Load("Music_" + audioName) as AudioClip;
                }
                else
                {
                    // This fallback needs the name to contain "_Night", since IndexOf returns -1
                    // otherwise. For example, "Desert_Night" loads "Music_Desert".
                    audioName = audioName.Substring(0, audioName.IndexOf("_Night"));
                    return bundles[(int) type].Load("Music_" + audioName) as AudioClip;
                }
            case bundleGroups.AudioAmbience:
                return bundles[(int)type].Load("Ambience_" + audioName) as AudioClip;
            default:
                Debug.LogWarning("This audio type not yet implimented. Blank texture returned");
                return new AudioClip();
        }
    }
    // should you be trying to load an asset
    public static System.Collections.IEnumerable LoadAssetFromBundle(bundleGroups type)
    {        
        int indexOfType = (int) type;

       // The version number 1 is the cache key, so a bundle that is already cached under version 1
       // is reused.
       WWW localBundleRequest = WWW.LoadFromCacheOrDownload(BundleLocation(indexOfType), 1);

        yield return localBundleRequest;

        if (localBundleRequest.error != null)
        {
           Debug.LogWarning(localBundleRequest.error);
           // On error the bundles slot is left unchanged.
           yield return null;
        }
        else
        {
           bundles[indexOfType] = localBundleRequest.assetBundle;
           Debug.Log(bundleGroupNames[indexOfType] + " bundle loaded");
        }
        // Dispose runs in both paths, after the bundle reference has been taken.
        localBundleRequest.Dispose();
    }
}
