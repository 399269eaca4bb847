using UnityEngine;
using System.Collections;

public class PackedTextureManager : MonoBehaviour {

    /// <summary>
    /// The numeric values are passed as indexes into OBBPackageInfo, so their order has to match
    /// the bundle group order used there.
    /// </summary>
    public enum bundleGroups
    {   
        TextureTrack1   = 0,
        TextureTrack2   = 1,
        TextureTrack3   = 2,
        TextureTrack4   = 3,
        TextureQuickRace = 4,
        TextureCups      = 5,
        TextureCars      = 6,
        TextureLoading   = 7,
        AudioAmbience   = 8,
        AudioMusic      = 9,
    };
    public bundleGroups assetBundleWithTextures;

    void Awake()
    {
        ArrayList missingMaterialTextures = new ArrayList();

        //Loops through any all children(checking for meshes), then add any material that dont have textures in their slots
        foreach (Transform child in gameObject.transform)
        {
            // Only direct children are checked, not deeper descendants.
            if (child.renderer != null)
            {
                foreach (Material mat in child.renderer.materials)
                {
                    if (mat.mainTexture == null)
                        missingMaterialTextures.Add(mat);
                }
            }
        }

        //Checks for the parent meshes, then add any material that dont have textures in their slots
        foreach (Material mat in gameObject.renderer.materials)
        {
            if (mat.mainTexture == null)
                missingMaterialTextures.Add(mat);
        }

        //Now for each missing material texture in the array, apply it from the bundle
        foreach (Object m in missingMaterialTextures)
        {
            // Accessing renderer.materials creates instance copies whose names end in "
            // (Instance)"; the suffix is stripped to get the texture name. If a name lacks the
            // suffix, IndexOf returns -1 and Substring throws.
            string materialName = m.name.Substring(0, m.name.IndexOf(" (Instance)"));
            Texture t = OBBPackageInfo.LoadTexture((int)assetBundleWithTextures, materialName);
            (m as Material).mainTexture = t;

            if (t == null)
            {
                // The full instance name, suffix included, is reported for each texture that could
                // not be found.
                BundleError(m.name);
            }
        }
    }

    static void BundleError(string missingAsset)
    {
        Debug.LogWarning(missingAsset + " not found in bundle, Showing Error");

        MessageDialougeLite errorNotificationContents = new MessageDialougeLite();
        errorNotificationContents.Init("OK", missingAsset, "MenuScreen_PopupErrorBG", "MenuScreen_PopupErrorButton", MessageDialougeLite.messageType.error);
        

    }
}
