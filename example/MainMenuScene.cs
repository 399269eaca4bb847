// The host's part: builds the main-menu scene as Unity would load it, with every object the game's code
// finds by name and every public reference field wired to a blank object or asset named after the field.
using System;
using System.Linq;
using System.Reflection;
using Stores;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class MainMenuScene
{
    public static readonly Assembly Game = typeof(GameManager).Assembly;

    /// <summary>The menu screens that StateMachine enters, each on an object named after its type.</summary>
    static readonly Type[] Screens = { typeof(QuickRaceTrackState), typeof(QuickRaceCarState), typeof(StoreState), typeof(ResultsState) };

    public static void Build()
    {
        Host.LoadScene("MainMenu");
        GameObject camera = Add("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        Add("GameManager", typeof(GameManager));
        Add("FacebookInviteListener", typeof(FacebookInviteListener));
        Add("PhotonMatchMaker", typeof(PhotonView), typeof(PhotonMatchMaker));
        GameObject net = Add("NetService", typeof(NetworkView), typeof(LANBroadcastService), typeof(NetService));
        Add("MMRGameCenterFacilitator", net.transform, typeof(MMRGameCenterFacilitator));
        Add("MultiplayerMenu", typeof(ConnectionGUI_NEW), typeof(LANBroadcastService));
        var menu = Add("MenuLogic", typeof(MenuLogic)).GetComponent<MenuLogic>();
        // The online connection texts sit in their panels, which open only when MenuLogic shows them.
        menu.mpFeedbackText.transform.SetParent(menu.mpFeedbackPanel.transform, false);
        menu.mpErrorText.transform.SetParent(menu.mpErrorPanel.transform, false);
        menu.mpFeedbackPanel.SetActive(false);
        menu.mpErrorPanel.SetActive(false);
        Add("PurchaseHandler", typeof(PurchaseHandler));
        Add("SocialKit", typeof(SocialKit));
        Add("OpenFeintHandlers", typeof(OpenFeintHandlers), typeof(OpenFeint_AndroidHandler));
        Add("BuildVersion", typeof(SpriteText), typeof(BuildVersion));
        foreach (Type screen in Screens) Add(screen.Name, screen);
        // What the scene sets beyond blank objects: the pip's image and the screens' colours.
        ((QuickRaceTrackState)Object.FindObjectOfType(typeof(QuickRaceTrackState))).pip.AddComponent<Image>();
        var results = (ResultsState)Object.FindObjectOfType(typeof(ResultsState));
        results.normalColor = Color.white;
        results.selectedColor = new Color(1f, 0.8f, 0f);
        // The podium's three trophies, each shown by its art.
        results.trophy.trophies = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            results.trophy.trophies[i] = Add("trophy_" + (i + 1), results.trophy.transform, typeof(Image));
            results.trophy.trophies[i].GetComponent<Image>().sprite = new Sprite { name = "trophy_" + (i + 1) };
        }
        var store = (StoreState)Object.FindObjectOfType(typeof(StoreState));
        store.successColour = new Color(0f, 1f, 0f);
        store.errorColour = new Color(1f, 0f, 0f);

        // Announcements stay on this machine.
        foreach (LANBroadcastService lan in Object.FindObjectsOfType(typeof(LANBroadcastService), true))
            lan.broadcastAddress = "127.0.0.1";
        foreach (Type screen in Screens) GameObject.Find("/" + screen.Name).SetActive(false);
    }

    /// <summary>
    /// A root object with the components in order, their empty reference fields wired; an object kept
    /// across the level load stays as it is.
    /// </summary>
    public static GameObject Add(string name, params Type[] components) { return Add(name, null, components); }
    public static GameObject Add(string name, Transform parent, params Type[] components)
    {
        Transform kept = Object.FindObjectsOfType(typeof(Transform), true).Cast<Transform>().FirstOrDefault(t => t.parent == parent && t.name == name);
        if (kept) return kept.gameObject;
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        foreach (Type type in components) Wire(go.GetComponent(type) ?? go.AddComponent(type));
        return go;
    }

    static void Wire(Component component)
    {
        if (component.GetType().Assembly != Game) return;
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(component) != null && !(field.GetValue(component) is Object o && !o)) continue;
            if (field.FieldType == typeof(GUIStyle)) field.SetValue(component, new GUIStyle());
            else if (field.FieldType.IsArray && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
            {
                Array items = Array.CreateInstance(field.FieldType.GetElementType(), 2);
                for (int i = 0; i < 2; i++) items.SetValue(Blank(component, field.Name + "_" + i, field.FieldType.GetElementType()), i);
                field.SetValue(component, items);
            }
            else if (typeof(Object).IsAssignableFrom(field.FieldType)) field.SetValue(component, Blank(component, field.Name, field.FieldType));
        }
    }

    /// <summary>A child object for a GameObject or component, a blank asset for anything else.</summary>
    static Object Blank(Component owner, string name, Type type)
    {
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            Component c = child.GetComponent(type) ?? child.AddComponent(type);
            Wire(c);
            return c;
        }
        var asset = (Object)Activator.CreateInstance(type, true);
        asset.name = name;
        return asset;
    }
}
