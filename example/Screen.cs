// The host's `show` output: the scene, the on-screen UI and the local player.
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Screen
{
    public static List<string> Show(string name)
    {
        var lines = new List<string>();
        if (name != null)
        {
            GameObject target = EngineHost.FindUI(name);
            if (!target)
            {
                lines.Add("error " + name + " not found");
                return lines;
            }
            Vector3 p = target.transform.position;
            lines.Add("object " + PathOf(target) + " x=" + F(p.x) + " y=" + F(p.y) + " z=" + F(p.z));
            Transform parent = target.transform.parent;
            while (parent != null && !parent.GetComponent<Canvas>())
            {
                parent = parent.parent;
            }
            Walk(target.transform, parent ? parent.GetComponent<Canvas>() : null, lines, true);
            return lines;
        }
        lines.Add("scene " + SceneManager.GetActiveScene().name);
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Walk(root.transform, null, lines, false);
        }
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            PhotonView view = player.GetComponent<PhotonView>();
            if (view && view.IsMine)
            {
                Vector3 p = player.transform.position;
                lines.Add("player x=" + F(p.x) + " y=" + F(p.y) + " z=" + F(p.z) + " heading=" + (System.Math.Round(player.transform.eulerAngles.y) % 360 + 0.0).ToString("0", CultureInfo.InvariantCulture));
                break;
            }
        }
        return lines;
    }

    private static void Walk(Transform t, Canvas canvas, List<string> lines, bool anyMode)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        canvas = t.GetComponent<Canvas>() ?? canvas;
        if (canvas && (anyMode || canvas.renderMode == RenderMode.ScreenSpaceOverlay))
        {
            string path = PathOf(t.gameObject);
            foreach (Component c in t.GetComponents<Component>())
            {
                string value = Value(c);
                if (value != null)
                {
                    lines.Add(c.GetType().Name + " " + path + " = " + value);
                }
            }
        }
        foreach (Transform child in t)
        {
            Walk(child, canvas, lines, anyMode);
        }
    }

    private static string Value(Component c)
    {
        switch (c)
        {
            case Text text:
                return text.text;
            case Button button:
                return button.IsInteractable() ? "interactable" : "disabled";
            case Slider slider:
                return G(slider.value);
            case Image image:
                return "color=" + ColorName(image.color) + " fill=" + G(image.fillAmount) + (image.sprite ? " sprite=" + image.sprite.name : "");
            case RawImage raw:
                return raw.enabled ? "enabled" : "disabled";
            default:
                return null;
        }
    }

    private static string ColorName(Color c)
    {
        if (c == Color.blue)
        {
            return "blue";
        }
        if (c == Color.red)
        {
            return "red";
        }
        if (c == Color.green)
        {
            return "green";
        }
        if (c == Color.white)
        {
            return "white";
        }
        if (c == Color.black)
        {
            return "black";
        }
        return G(c.r) + "," + G(c.g) + "," + G(c.b) + "," + G(c.a);
    }

    private static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            path = t.name + "/" + path;
        }
        return path;
    }

    private static string F(float v)
    {
        return (System.Math.Abs(v) < 0.005f ? 0f : v).ToString("0.00", CultureInfo.InvariantCulture);
    }

    private static string G(float v)
    {
        return (System.Math.Abs(v) < 0.005f ? 0f : v).ToString("0.##", CultureInfo.InvariantCulture);
    }
}
