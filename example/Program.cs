using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds in code the scene that Unity would load, then runs it, reading commands from
/// standard input and printing the screen as text after each one.
/// </summary>
public static class Scene
{
    public static void Main()
    {
        var canvas = Build("0", "http://127.0.0.1:5000");
        var content = canvas.transform.Find("Hand/Viewport/Content");
        var send = canvas.transform.Find("Hand/Send").GetComponent<Button>();
        Show(canvas.transform);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A click goes only to an index that Content has at that moment, so "click 9" with
            // four children, or a word that is no number, just shows the screen again.
            if (words.Length == 2 && words[0] == "click" && int.TryParse(words[1], out var n) && n >= 0 && n < content.childCount)
                content.GetChild(n).GetComponent<EventTrigger>().OnPointerClick();
            else if (line.Trim() == "send")
                send.OnPointerClick();
            // Every line, even an empty or unknown one, runs another second of frames; end of
            // input ends the loop.
            Show(canvas.transform);
        }
    }

    /// <summary>
    /// The scene as a Unity scene would hold it, with its inspector values; `-playerID` and
    /// `-backendURL` on the command line replace playerID and backendURL when it starts.
    /// </summary>
    public static GameObject Build(string playerID, string backendURL)
    {
        var canvas = new GameObject("Canvas");
        var master = canvas.AddComponent<GameMaster>();
        master.playerID = playerID;
        master.backendURL = backendURL;
        master.matchRoundText = Child(canvas, "Match").AddComponent<Text>();

        var board = Child(canvas, "Board").AddComponent<CardBoard>();
        // Sprite v is named "card v" for v from 0 to 12, and prefab v gets that sprite and that
        // value, so a printed sprite name tells a card's value.
        var cardSprites = Enumerable.Range(0, 13).Select(v => new Sprite { name = "card " + v }).ToArray();
        board.empty = new Sprite { name = "empty" };
        board.cardSprites = cardSprites;
        board.effectSprites = new[] { "dishwasher", "waiter", "souschef", "chef", "no role", "pass" }.Select(n => new Sprite { name = n }).ToArray();
        var cardSlots = Child(board.gameObject, "Card slots");
        for (int i = 0; i < 13; i++)
            Child(cardSlots, "Slot " + i).AddComponent<Image>();
        var playerSlots = Child(board.gameObject, "Player slots");
        for (int i = 0; i < 4; i++)
        {
            var slot = Child(playerSlots, "Player " + i);
            Child(slot, "Image").AddComponent<Image>();
            Child(slot, "Name").AddComponent<Text>();
            Child(slot, "CardNum").AddComponent<Image>();
            Child(slot, "Num").AddComponent<Text>();
        }

        var hand = Child(canvas, "Hand");
        hand.AddComponent<Image>();
        var deck = hand.AddComponent<CardDeck>();
        Child(Child(hand, "Viewport"), "Content");
        deck.sendCards = Child(hand, "Send").AddComponent<Button>();
        deck.sendCards.onClick = deck.ChooseMove;
        // Prefabs are kept under an inactive holder, so they stay out of the scene.
        var prefabs = Child(canvas, "Prefabs");
        // The engine collects behaviours only from active objects, so the prefabs' scripts get no
        // messages. A copy of a card keeps the card's own active flag, which is true, and runs
        // once it is placed under its new parent.
        prefabs.SetActive(false);
        deck.cardPrefabs = cardSprites.Select((sprite, v) =>
        {
            var card = Child(prefabs, "Card " + v);
            card.AddComponent<Image>().sprite = sprite;
            var script = card.AddComponent<CardScript>();
            script.value = v;
            // Instantiate remaps a delegate whose target is in the copied hierarchy, so a copied
            // card's trigger calls the copy's own CardScript.
            card.AddComponent<EventTrigger>().pointerClick = script.OnPointerClick;
            return card;
        }).ToArray();

        var loading = Child(canvas, "Loading");
        loading.AddComponent<LoadingPizza>();
        Child(loading, "Text").AddComponent<Text>();
        for (int i = 0; i < 8; i++)
            Child(Child(loading, "Slice " + i), "Image").AddComponent<Image>();

        var effect = Child(canvas, "Effect").AddComponent<GameEffect>();
        var image = Child(effect.gameObject, "Image");
        image.AddComponent<Image>();
        effect.img_targets.Add(new ImageLerp { target = (RectTransform)image.transform, segments = new() {
            new ImageLerpSegment { goalSize = new Vector2(200f, 200f), goalRotation = new Vector3(0f, 0f, 90f), duration = 0.8f },
            new ImageLerpSegment { goalSize = new Vector2(100f, 100f), goalRotation = new Vector3(0f, 0f, 0f), duration = 0.8f } } });
        var text = Child(effect.gameObject, "Text").AddComponent<Text>();
        text.text = "PIZZA!";
        effect.txt_targets.Add(new TextLerp { target = text, segments = new() { new TextLerpSegment { goalSize = 40f, duration = 1.2f } } });
        return canvas;
    }

    /// <summary>
    /// A new object starts as a root of the scene; setting parent moves it from the roots into the
    /// parent's children, so each frame visits it once and Find reaches it by path.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// Runs about a second of frames, then prints each active object that shows an Image, a Text
    /// or a Button, indented by depth.
    /// </summary>
    private static void Show(Transform root)
    {
        // Run counts game time, and frames are paced to about 60 a second, so each screen takes
        // about a second of real time.
        Engine.Run(1f);
        Print(root, 0);
        Console.WriteLine();
    }

    private static void Print(Transform t, int depth)
    {
        // Returning before the loop hides the whole subtree, such as the Prefabs holder.
        if (!t.gameObject.activeSelf)
            return;
        var image = t.GetComponent<Image>();
        var text = t.GetComponent<Text>();
        var button = t.GetComponent<Button>();
        Graphic graphic = image != null ? image : text;
        var position = ((RectTransform)t).anchoredPosition;
        // An object with nothing to show prints no line, but its children are still visited a
        // level deeper, so Match under the unprinted Canvas begins with two spaces. A printed line
        // looks like "Hand rgba(0.00, 1.00, 0.00, 0.39)".
        if (graphic != null || button != null)
            Console.WriteLine(new string(' ', 2 * depth) + t.gameObject.name
                + (image?.sprite != null ? " [" + image.sprite.name + "]" : "")
                + (text != null ? " \"" + text.text?.Replace("\n", "\\n") + "\"" : "")
                + (button != null ? (button.interactable ? " interactable" : " not interactable") : "")
                + (graphic != null ? $" rgba({graphic.color.r:0.00}, {graphic.color.g:0.00}, {graphic.color.b:0.00}, {graphic.color.a:0.00})" : "")
                + (position.x != 0 || position.y != 0 ? $" at ({position.x}, {position.y})" : ""));
        for (int i = 0; i < t.childCount; i++)
            Print(t.GetChild(i), depth + 1);
    }
}
