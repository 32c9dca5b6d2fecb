// The start's screen stand-in and typed commands: look prints what is in view; tap, click and key
// turn into the input the scripts read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Display
{
    /// <summary>Active, near the origin (where the scripts show a screen) and not scrolled out of its list.</summary>
    public static bool InView(GameObject go)
    {
        Vector3 p = go.transform.position;
        if (!go.active || Math.Abs(p.x) > 50 || Math.Abs(p.y) > 40) return false;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            UIScrollList list = t.GetComponent<UIScrollList>();
            if (list && list.Clips(p)) return false;
        }
        return true;
    }

    static string Describe(GameObject go)
    {
        StringBuilder s = new StringBuilder();
        SpriteText text = go.GetComponent<SpriteText>();
        if (text && text.Text.Length > 0) s.Append(" \"" + text.Text + "\"");
        UIButton button = go.GetComponent<UIButton>();
        if (button) s.Append(button.controlIsEnabled ? " [button]" : " [button, disabled]");
        CubicController die = go.GetComponent<CubicController>();
        if (die) s.Append(" die " + die.Number + (die.State == 1 ? " scoring" : die.State == 2 ? " not scoring" : ""));
        else
        {
            MeshRenderer r = go.GetComponent<MeshRenderer>();
            Texture t = r ? r.material.mainTexture : null;
            if (r) s.Append(t ? " picture " + t.width + "x" + t.height : " picture blank");
        }
        return s.ToString();
    }

    static IEnumerable<GameObject> Visible()
    {
        return Host.Objects.Where(InView).OrderByDescending(g => Math.Round(g.transform.position.y, 1)).ThenBy(g => g.transform.position.x);
    }

    public static string Look()
    {
        StringBuilder s = new StringBuilder();
        foreach (GameObject go in Visible())
        {
            string d = Describe(go);
            Vector3 p = go.transform.position;
            if (d.Length > 0) s.AppendLine("  " + go.name.Replace("(Clone)", "") + d + " at " + new Vector2(p.x, p.y));
        }
        return s.ToString();
    }

    static string Label(GameObject go)
    {
        SpriteText text = go.GetComponent<SpriteText>() ?? Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).GetComponent<SpriteText>()).FirstOrDefault(t => t && t.Text.Length > 0);
        return text ? text.Text : null;
    }

    /// <summary>Taps the button in view with that name (or label); the n-th one (from 1) in look's order, uncovered ones first.</summary>
    public static string Tap(string name, int n = 1)
    {
        List<UIButton> buttons = Visible().Select(g => g.GetComponent<UIButton>())
            .Where(b => b && (b.gameObject.name.Replace("(Clone)", "") == name || Label(b.gameObject) == name)).OrderBy(Covered).ToList();
        if (buttons.Count < n) return "no button " + name + " in view";
        UIButton button = buttons[n - 1];
        if (Covered(button)) return name + " is covered";
        return button.Tap() ? "tapped " + name : name + " is disabled";
    }

    /// <summary>A touch at the button's centre reaches another collider first (a window over it), as Click's raycast.</summary>
    static bool Covered(UIButton button)
    {
        Vector3 p = button.transform.position;
        return Host.Raycast(p.x, p.y, Camera.main.transform.position.z, 50) != button.GetComponent<Collider>();
    }

    /// <summary>A click at a point: the scripts see it in the next frame, and a button under it is tapped.</summary>
    public static string Click(float x, float y)
    {
        Host.Click(x, y);
        Collider hit = Host.Raycast(x, y, Camera.main.transform.position.z, 50);
        UIButton button = hit ? hit.GetComponent<UIButton>() : null;
        if (button) return button.Tap() ? "tapped " + hit.name : hit.name + " is disabled";
        return hit ? "clicked " + hit.name.Replace("(Clone)", "") : "clicked nothing";
    }

    /// <summary>One typed line, except wait and quit, which the frame loop handles.</summary>
    public static string Command(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return string.Empty;
        switch (words[0])
        {
            case "look":
                return Look();
            case "tap":
                int n = 1;
                bool numbered = words.Length > 2 && int.TryParse(words[words.Length - 1], out n);
                if (!numbered) n = 1;
                return Tap(string.Join(" ", words.Skip(1).Take(words.Length - (numbered ? 2 : 1))), n);
            case "click":
                return words.Length == 3 ? Click(F(words[1]), F(words[2])) : "usage: click X Y";
            case "key":
                if (words.Length == 2 && words[1] == "escape") { Host.PressKey(KeyCode.Escape); return "pressed escape"; }
                return "usage: key escape";
            default:
                return "commands: tap NAME [N], click X Y, key escape, look, wait SECONDS, quit";
        }
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
}
