using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the engine's player does for this game: builds the world from the assets, runs the player
/// loop at 60 frames a second of game time, and passes the player's input on.
/// </summary>
public class Player
{
    public const float FRAME = 1f / 60f;
    public GameAssets Assets { get; private set; }

    /// <summary>Loads the assets, registers the prefabs and builds the scene; the scene wakes at once.</summary>
    public static Player Start(string assetFolder = null)
    {
        Runtime.Reset();
        Player p = new Player();
        p.Assets = GameAssets.Load(assetFolder);
        Prefabs.Register(p.Assets);
        Scene.Build(p.Assets);
        return p;
    }

    /// <summary>Reads one command a line until quit or the end of input.</summary>
    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
            {
                continue;
            }
            if (w[0] == "quit")
            {
                return;
            }
            try
            {
                Execute(w);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("usage: wait SECONDS | click NAME | drag X1 Y1 X2 Y2 | slide NAME VALUE | quit");
            }
        }
    }

    void Execute(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                Wait(Num(w[1]));
                break;
            case "click":
                Click(string.Join(" ", w, 1, w.Length - 1));
                break;
            case "drag":
                Drag(Num(w[1]), Num(w[2]), Num(w[3]), Num(w[4]));
                break;
            case "slide":
                Slide(w[1], Num(w[2]));
                break;
            default:
                Console.WriteLine("unknown command: " + w[0]);
                break;
        }
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs the player loop for that much game time.</summary>
    public void Wait(float seconds)
    {
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FRAME));
        for (int i = 0; i < frames; i++)
        {
            Runtime.Step(FRAME);
        }
    }

    /// <summary>The active object of that name, searched through the whole scene.</summary>
    public static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    /// <summary>Clicks as the EventSystem would: the Button's listeners, else the pointer-click handlers.</summary>
    public bool Click(string name)
    {
        GameObject go = Find(name);
        if (go == null)
        {
            Console.WriteLine("no active object named " + name);
            return false;
        }
        Button button = go.GetComponent<Button>();
        if (button != null && button.isActiveAndEnabled && button.interactable)
        {
            button.onClick.Invoke();
        }
        else if (!ExecuteEvents.Execute<IPointerClickHandler>(go, Pointer(Vector2.zero), (h, d) => h.OnPointerClick(d)))
        {
            Console.WriteLine(name + " does not take a click");
            return false;
        }
        Runtime.Step(FRAME);
        return true;
    }

    /// <summary>
    /// Pointer down at the start, a drag over several frames to the end, pointer up, all sent to the
    /// screen-covering drag input.
    /// </summary>
    public void Drag(float x1, float y1, float x2, float y2)
    {
        GameObject target = FindHandler();
        if (target == null)
        {
            Console.WriteLine("nothing takes a drag now");
            return;
        }
        Vector2 from = new Vector2(x1, y1), to = new Vector2(x2, y2);
        PointerEventData data = Pointer(from);
        data.pressPosition = from;
        ExecuteEvents.Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d));
        Runtime.Step(FRAME);
        data.dragging = true;
        ExecuteEvents.Execute<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag(d));
        const int STEPS = 10;
        for (int i = 1; i <= STEPS; i++)
        {
            Vector2 p = Vector2.Lerp(from, to, i / (float)STEPS);
            data.delta = p - data.position;
            data.position = p;
            ExecuteEvents.Execute<IDragHandler>(target, data, (h, d) => h.OnDrag(d));
            Runtime.Step(FRAME);
        }
        ExecuteEvents.Execute<IEndDragHandler>(target, data, (h, d) => h.OnEndDrag(d));
        data.dragging = false;
        ExecuteEvents.Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp(d));
        Runtime.Step(FRAME);
    }

    static GameObject FindHandler()
    {
        foreach (DragInput input in UnityEngine.Object.FindObjectsOfType<DragInput>())
        {
            if (input.isActiveAndEnabled)
            {
                return input.gameObject;
            }
        }
        return null;
    }

    static PointerEventData Pointer(Vector2 at)
    {
        return new PointerEventData(EventSystem.current) { position = at, pressPosition = at };
    }

    /// <summary>Moves the slider of that name; its onValueChanged fires when the value changes.</summary>
    public bool Slide(string name, float value)
    {
        GameObject go = Find(name);
        Slider slider = go != null ? go.GetComponent<Slider>() : null;
        if (slider == null)
        {
            Console.WriteLine("no active slider named " + name);
            return false;
        }
        slider.value = value;
        Runtime.Step(FRAME);
        return true;
    }
}
