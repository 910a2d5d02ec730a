using StandIn;
using TMPro;
using UnityEngine;

// Scene pieces several tests build, wired as a scene file would wire them.
public static class Scene
{
    public static (ConsoleManager Console, TMP_Text Text, CanvasGroup Group) Console()
    {
        var go = new GameObject("Console");
        var text = go.AddComponent<TMP_Text>();
        var group = go.AddComponent<CanvasGroup>();
        var console = Host.Add<ConsoleManager>(go, ("consoleText", text), ("canvasGroup", group));
        return (console, text, group);
    }

    // A left click: pressed in one frame, released in the next.
    public static void Click(Vector3 at)
    {
        Host.MousePosition = at;
        Host.PressMouse();
        Host.Frame();
        Host.ReleaseMouse();
        Host.Frame();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static Camera MainCamera(Vector3 position)
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = position;
        return go.AddComponent<Camera>();
    }

    // A rig whose child is the main camera, as in an XR origin or a flycam rig.
    public static (Transform Rig, Camera Camera) CameraRig(string name)
    {
        var rig = new GameObject(name).transform;
        var camera = MainCamera(Vector3.zero);
        camera.transform.SetParent(rig, false);
        return (rig, camera);
    }

    public static BoxCollider Box(string name, Vector3 position, Vector3 size, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }
}
