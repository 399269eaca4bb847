/*
 * Unpacks each asset bundle group in turn at startup and draws a loading screen meanwhile. Awake
 * starts UnpackAssets, which first calls GooglePlayDownloader.FetchOBB when the network is
 * reachable, then waits on LoadBundlesFromOBB for every group and bumps loadingProgress after
 * each. OnGUI reads loadingProgress and OBBPackageInfo.unpacked each frame to draw the heading,
 * percentage and bar segments, and draws nothing once unpacked is true. The material helpers set
 * textures from a group's bundle onto materials found under that group's Resources path.
 */
using UnityEngine;
using System.Collections;

public class PackedContentManager : MonoBehaviour {


    public GUIStyle loadingStyle;
    public GUISkin loadingSkin;
    public Texture2D loadingBackground;					//Coloured Streaks that makeup the loading screen texture
    public Texture2D loadingSegment;					//Coloured streaks segment for the game loading bar

    public Font loadingTextHeading;						//Font for headings (used default font for percentage for now)
    public Font loadingTextPercentage; 

    /// <summary>
    /// Starts at 1 so OnGUI can index bundleGroupNames[loadingProgress - 1]; after the last group
    /// it reaches Length + 1, but unpacked is set in the same step, so OnGUI never indexes past the
    /// end.
    /// </summary>
    private int  loadingProgress = 1;


	void Awake(){

        //Extracts the bundles
        StartCoroutine(UnpackAssets());
	}

    IEnumerator UnpackAssets()
    {

        //Try to downlaod from internet if device has an Internet connection
        if (iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable)
            GooglePlayDownloader.FetchOBB();

        //Unpack all the asset bundles
        for (int i = 0; i < OBBPackageInfo.bundleGroupNames.Length; i++)
        {
            // Yielding on the started coroutine waits for each bundle to finish before the next
            // begins, so the progress count only covers completed groups.
            yield return StartCoroutine(LoadBundlesFromOBB(i));
            loadingProgress++;
        }
        // Persisted so later launches label the screen "Loading" rather than "Installing".
        PlayerPrefs.SetInt("Unpacked", 1);
        OBBPackageInfo.unpacked = true;
        yield return null;
    }


    void OnGUI()
    {
        GUI.depth = 0;
        // On a 1000 px wide screen, segments are 84 px wide, the first starts at 21 px, and each
        // later one is 89 px further right.
        float loadingProgressWidth = 0.084f * Screen.width;
        float loadingProgressSeperator = 5;
        float loadingProgressStart = 0.25f * loadingProgressWidth;

        if (!OBBPackageInfo.unpacked)
        {
            // Draws the background once at every pixel column across the screen width.
            for (int k = 0; k < Screen.width; k++)
            {
                GUI.Box(new Rect(k, 0, loadingBackground.width, 0.89f * loadingBackground.height), loadingBackground, loadingStyle);
            }
            loadingStyle.font = loadingTextHeading;

            string progressString = OBBPackageInfo.bundleGroupNames[loadingProgress - 1];
            // The group named "Loading" is shown to the player as "Screens".
            if (progressString == "Loading")
                progressString = "Screens";

            string verbString = (PlayerPrefs.GetInt("Unpacked") == 1) ? "Loading" : "Installing";
            GUI.Label(new Rect(0, 17, Screen.width, 25), verbString + ": " + progressString, loadingStyle);

            loadingStyle.font = loadingTextPercentage;

            float percentagePass = 0.92f * Screen.width;
            float heightPercentage = 48;
            float splitPercentage = 70;
            float heightSplitPercentage = 40;

            // With loadingProgress at 3 this shows "%30".
            GUI.Label(new Rect(percentagePass, heightPercentage, splitPercentage, heightSplitPercentage), "%" + loadingProgress * 10, loadingStyle);
            // The segment texture is set only for the bar boxes and cleared after them, so the
            // heading and percentage labels drawn with the same style next frame have no
            // background.
            loadingStyle.normal.background = loadingSegment;

            //Used  two seperate loops to avoid problems of rectangles being stacked on top of others due to conflicting numbers.
            for (int j = 1; j < loadingProgress + 1; j++)
            {
                GUI.Box(new Rect(loadingProgressStart, 58, loadingProgressWidth, 18), string.Empty, loadingStyle);
                loadingProgressStart += (loadingProgressWidth + loadingProgressSeperator);
            }
            loadingStyle.normal.background = null;
            loadingProgressStart = 0;
        }

    }

    ArrayList LoadMaterials(OBBPackageInfo.bundleGroups type) { return LoadMaterials((int)type); } 
    /// <summary>
    /// Gathers every Material stored under the group's Resources path into an ArrayList.
    /// </summary>
    ArrayList LoadMaterials(int type)
    {
        ArrayList matArray = new ArrayList();
        int texPathSeperator = OBBPackageInfo.bundleGroupMaterialPaths[type].LastIndexOf("/");
        Object[] loadedMaterials = Resources.LoadAll(OBBPackageInfo.bundleGroupMaterialPaths[type], typeof(Material));

        foreach (Object m in loadedMaterials)
        {
            matArray.Add(m);
        }
        return matArray;
    }
    IEnumerator AssignTextures(OBBPackageInfo.bundleGroups type) { yield return StartCoroutine(AssignTextures((int)type)); }
    /// <summary>
    /// Skips groups with a null material path; otherwise gives each material the bundle texture
    /// that shares its name.
    /// </summary>
    IEnumerator AssignTextures(int type)
    {
        if (OBBPackageInfo.bundleGroupMaterialPaths[type] != null)
        {
            foreach (Material mat in LoadMaterials(type))
            {
                mat.mainTexture = OBBPackageInfo.LoadTexture(type, mat.name);
            }
        }
        yield return null;
    }
    Texture2D AssignTexture(OBBPackageInfo.bundleGroups type, string texName) { return AssignTexture((int)type, texName); }
    /// <summary>
    /// Returns the texture set on the first material whose name matches texName, or null when no
    /// material matches.
    /// </summary>
    Texture2D AssignTexture(int type, string texName)
    {
        Object[] loadedMaterials = Resources.LoadAll(OBBPackageInfo.bundleGroupMaterialPaths[type], typeof(Material));

        foreach (Material mat in loadedMaterials)
        {
            if (mat.name == texName)
            {
                mat.mainTexture = OBBPackageInfo.LoadTexture(type, texName);
                return mat.mainTexture as Texture2D;
            }
        }

        return null;

    }

    IEnumerator LoadBundlesFromOBB(OBBPackageInfo.bundleGroups type) { yield return LoadBundlesFromOBB((int)type); }
    IEnumerator LoadBundlesFromOBB(int type)
    {
        // Cache version 1 lets a bundle cached earlier be reused rather than fetched again.
        WWW localBundleRequest = WWW.LoadFromCacheOrDownload(OBBPackageInfo.BundleLocation(type), 1);
        yield return localBundleRequest;


        // On failure the group's slot in bundles is left unassigned and an error dialog names the
        // group; UnpackAssets still moves on to the next group.
        if (localBundleRequest.error != null)
        {

            Debug.LogWarning(localBundleRequest.error);

            MessageDialougeLite errorNotificationContents = new MessageDialougeLite();
            errorNotificationContents.Init("OK", OBBPackageInfo.bundleGroupNames[type], "MenuScreen_PopupErrorBG", "MenuScreen_PopupErrorButton", MessageDialougeLite.messageType.error);
            yield return null;
        }
        else
        {
            OBBPackageInfo.bundles[type] = localBundleRequest.assetBundle;
            Debug.Log(OBBPackageInfo.bundleGroupNames[type] + " bundle loaded");
            yield return null;
        }
        // Reached on both paths, so the request is disposed whether or not loading succeeded.
        localBundleRequest.Dispose();
    }


}
