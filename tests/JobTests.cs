using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The tests share the engine stand-in's scene and clock, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each job in jobs.md, through the example's scene and the game server stand-in,
/// then the rules that the jobs rest on.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Player 1 is on turn, so player 0, whom the scene plays, stays idle.
    /// </summary>
    private const string Idle = """{"info": {"currentPlayer": 1}}""";
    private WebApplication server;
    private GameObject canvas;

    /// <summary>
    /// Starts the game server stand-in on the state, on a free loopback port, and gives its URL.
    /// </summary>
    private string Serve(JsonNode state)
    {
        // Port 0 lets the system pick a free port, which Urls reports once Start has returned.
        server = GameServer.Start(state, "--urls", "http://127.0.0.1:0");
        return server.Urls.First();
    }

    private Transform Play(JsonNode state)
    {
        canvas = Scene.Build("0", Serve(state));
        return canvas.transform;
    }

    public void Dispose()
    {
        if (canvas != null)
        {
            // Destroy only queues the object; the frame run here takes the canvas out of the
            // roots, so later tests' frames don't run its scripts.
            UnityEngine.Object.Destroy(canvas);
            Engine.RunFrame();
        }
        server?.StopAsync().Wait();
    }

    private static void RunUntil(Func<bool> done)
    {
        // Five seconds of game time is the limit, and the last assert turns a timeout into a
        // failure instead of a hang.
        for (var end = Time.time + 5f; !done() && Time.time < end;)
            Engine.RunFrame();
        Assert.True(done());
    }

    private static IEnumerable<Transform> Cards(Transform hand)
    {
        var content = hand.Find("Viewport/Content");
        return Enumerable.Range(0, content.childCount).Select(content.GetChild).ToList();
    }

    /// <summary>
    /// Red and green are checked with a tolerance and alpha not at all, so the hand's green at
    /// alpha 0.39 counts.
    /// </summary>
    private static bool Green(Graphic graphic) => graphic.color.r < 0.01f && graphic.color.g > 0.99f;

    private static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    [Fact]
    public void StartUpSettingsChooseThePlayerAndTheServer()
    {
        var url = Serve(JsonNode.Parse("""{"info": {"currentPlayer": 1}, "hands": {"1": "7"}}"""));
        // Only if the process takes both settings is it player 1's turn with card 7 to show, since
        // the state holds no hand for player 0.
        var start = new ProcessStartInfo("dotnet", [typeof(Scene).Assembly.Location, "-playerID", "1", "-backendURL", url])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var client = Process.Start(start);
        // Two empty lines give two screens after the first, about three seconds of frames in all;
        // closing input ends Main's loop.
        client.StandardInput.Write("\n\n");
        client.StandardInput.Close();
        var screen = client.StandardOutput.ReadToEnd();
        client.WaitForExit();
        Assert.Contains("Hand rgba(0.00, 1.00, 0.00, 0.39)", screen);
        Assert.Contains("Card 7 [card 7]", screen);
    }

    [Fact]
    public void TableShowsPlayersRolesBoardAndRound()
    {
        var board = Play(JsonNode.Parse("""
            {"info": {"matches": 2, "rounds": 3, "currentPlayer": 0, "players": ["Ann", "Bo", "Cy", "Dé"], "score": [3, 1, 0, 2],
              "currentRoles": [1, 0, 3, 2], "lastActionTypes": ["PLAY", "PASS", "PLAY", "PLAY"], "PlayersFinished": [false, false, true, false],
              "RemainingCardsPerPlayer": [5, 4, 0, 6], "board": [13, 4, 0, 9]}}
            """)).Find("Board");
        Transform Slot(int i, string part) => board.Find($"Player slots/Player {i}/{part}");
        var players = Enumerable.Range(0, 4);
        // The current player turns green, the finished one grey.
        RunUntil(() => Green(Slot(0, "Image").GetComponent<Image>()) && Slot(2, "Image").GetComponent<Image>().color.a < 0.393f);

        Assert.Equal(["[3] Ann", "[1] Bo", "[0] Cy", "[2] Dé"], players.Select(i => Slot(i, "Name").GetComponent<Text>().text));
        Assert.Equal(["5", "4", "0", "6"], players.Select(i => Slot(i, "Num").GetComponent<Text>().text));
        // Roles 1, 3 and 2 show souschef, dishwasher and waiter, and player 1's last action PASS
        // shows the pass sprite instead of a role.
        Assert.Equal(["souschef", "pass", "dishwasher", "waiter"], players.Select(i => Slot(i, "Image").GetComponent<Image>().sprite.name));
        Assert.Equal(["card 9", "card 4", "empty"], Enumerable.Range(0, 3).Select(i => board.Find("Card slots/Slot " + i).GetComponent<Image>().sprite.name));
        Assert.Equal("Match 2\nRound 3", canvas.transform.Find("Match").GetComponent<Text>().text);
    }

    [Fact]
    public void HandLoadsBeforeTheFirstTurnAndAtEachTurn()
    {
        var state = JsonNode.Parse("""{"info": {"currentPlayer": 1}, "hands": {"0": "2"}}""");
        var hand = Play(state).Find("Hand");
        var background = hand.GetComponent<Image>();
        RunUntil(() => Cards(hand).Count() == 2 && background.color.g < 0.01f);
        var card = Cards(hand).Last().GetComponent<CardScript>();
        // It is player 1's turn, so a selection made by hand is undone within a frame.
        card.selected = true;
        Engine.RunFrame();
        Assert.False(card.selected);

        // The server answers inside lock(state), so both edits land between requests.
        lock (state)
        {
            state["hands"]["0"] = "5,0,13,12,-1,3";
            state["info"]["currentPlayer"] = 0;
        }
        RunUntil(() => Cards(hand).Count() == 4 && Green(background));
        Assert.Equal(["card 0", "card 5", "card 12", "card 3"], Cards(hand).Select(c => c.GetComponent<Image>().sprite.name));
        // Centred on 0 with 148 between neighbours, four children reach out to 1.5 × 148 = 222 on
        // each side.
        Assert.Equal([-222f, -74f, 74f, 222f], Cards(hand).Select(c => ((RectTransform)c).anchoredPosition.x));
    }

    private static void Click(Transform hand, params int[] cards)
    {
        foreach (var i in cards)
            Cards(hand).ElementAt(i).GetComponent<EventTrigger>().OnPointerClick();
    }

    private static Button Send(Transform hand) => hand.Find("Send").GetComponent<Button>();

    /// <summary>
    /// On player 0's turn with 5, 5 and a chilli in hand, selects all three, move 34, which is valid.
    /// </summary>
    private Transform SelectTwoFivesAndAChilli()
    {
        // Two players, so choosing a move passes the turn by (0 + 1) % 2 = 1.
        var hand = Play(JsonNode.Parse("""{"info": {"currentPlayer": 0, "players": ["A", "B"]}, "hands": {"0": "5,5,12"}, "validMoves": {"0": "34"}}""")).Find("Hand");
        RunUntil(() => Cards(hand).Count() == 4 && Green(hand.GetComponent<Image>()));
        // Content holds four children here; indices 1 to 3 are the three cards the summary names.
        Click(hand, 1, 2, 3);
        RunUntil(() => Send(hand).interactable);
        return hand;
    }

    [Fact]
    public void SendIsEnabledOnlyForAValidSelection()
    {
        var hand = SelectTwoFivesAndAChilli();
        Assert.True(Green(Cards(hand).ElementAt(1).GetComponent<Image>()));
        // Clicking the chilli again unselects it, leaving 5, 5, which no valid move covers.
        Click(hand, 3);
        RunUntil(() => !Send(hand).interactable);
    }

    [Fact]
    public void SendingPostsTheMoveAndEndsTheTurn()
    {
        var hand = SelectTwoFivesAndAChilli();
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Send(hand).OnPointerClick();
        RunUntil(() => Cards(hand).Count() == 1 && hand.GetComponent<Image>().color.g < 0.01f);
        Console.SetOut(console);

        Assert.False(Send(hand).interactable);
        Assert.Contains("34", output.ToString().Split(Environment.NewLine));
        Assert.Contains("player 0 chose move 34", output.ToString());
    }

    [Fact]
    public void LoadingTurnsSlicesOnThenOffAndCyclesDots()
    {
        var loading = Play(JsonNode.Parse(Idle)).Find("Loading");
        var shown = new List<(int, string)>();
        for (var end = Time.time + 2.2f; Time.time < end;)
        {
            Engine.RunFrame();
            var now = (Enumerable.Range(0, 8).Count(i => loading.Find("Slice " + i).gameObject.activeSelf), loading.Find("Text").GetComponent<Text>().text);
            if (shown.Count == 0 || shown[^1] != now)
                shown.Add(now);
        }
        // Slices go on one per step up to eight and then off again, while the dots run from none
        // to three and start over every four steps.
        Assert.Equal([(0, "LOADING"), (1, "LOADING"), (2, "LOADING."), (3, "LOADING.."), (4, "LOADING..."), (5, "LOADING"),
            (6, "LOADING."), (7, "LOADING.."), (8, "LOADING..."), (7, "LOADING")], shown.Take(10));
    }

    [Fact]
    public void EffectEndsOnEachGoalThenDestroysItself()
    {
        var root = Play(JsonNode.Parse(Idle));
        var effect = root.GetComponentInChildren<GameEffect>();
        var image = effect.img_targets[0];
        var goals = image.segments.ToList();
        // A segment leaves the list once reached, so Count == 1 means the first goal has just been
        // set.
        RunUntil(() => image.segments.Count == 1);
        Assert.Equal((goals[0].goalSize, goals[0].goalRotation), (image.target.sizeDelta, image.target.eulerAngles));
        // Find gives null once the destroyed effect has left the canvas's children at the end of a
        // frame.
        RunUntil(() => root.Find("Effect") == null);
        Assert.Equal((goals[1].goalSize, goals[1].goalRotation), (image.target.sizeDelta, image.target.eulerAngles));
        Assert.Equal(40, effect.txt_targets[0].target.fontSize);
    }

    [Theory]
    [InlineData(199, 0)]
    [InlineData(198, 12)]
    [InlineData(15, 3, 3, 3, 3, 3)]
    [InlineData(5, 2, 12, 12, 12)]
    [InlineData(-1, 3, 5)]
    [InlineData(-1, 0, 12)]
    public void MoveCodesCapCountAndChilliesAndRejectMixes(int code, params int[] values)
    {
        canvas = new GameObject("Deck");
        // Inactive, so the engine sends the deck and the cards no messages and only
        // CardCombination runs.
        canvas.SetActive(false);
        var deck = canvas.AddComponent<CardDeck>();
        var cards = values.Select(v =>
        {
            var card = canvas.AddComponent<CardScript>();
            card.value = v;
            card.selected = true;
            return card;
        }).ToList();
        typeof(CardDeck).GetField("cardScripts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(deck, cards);
        // A single 0 gives 199 and a single 12 gives 198, while 3 with 5, or 0 with 12, gives -1.
        Assert.Equal(code, Call(deck, "CardCombination"));
    }

    [Fact]
    public void MissingArraysFallBackAndRolesNeedAllFour()
    {
        canvas = new GameObject("Master");
        canvas.SetActive(false);
        var master = canvas.AddComponent<GameMaster>();
        Call(master, "ExtractData", JSON.Parse("{}"));
        Assert.Equal(Enumerable.Repeat(("...", 17, "none"), 4), master.players.Select(p => (p.name, p.remainingCards, p.role)));

        Call(master, "ExtractData", JSON.Parse("""{"currentRoles": [3, 2, 1, 0]}"""));
        Assert.Equal(["dishwasher", "waiter", "souschef", "chef"], master.players.Select(p => p.role));
        // Three roles, or a -1 among four, leave every player at "none", not just the one short.
        foreach (var roles in new[] { "[3, 2, 1]", "[3, 2, 1, -1]" })
        {
            Call(master, "ExtractData", JSON.Parse("""{"currentRoles": """ + roles + "}"));
            Assert.All(master.players, p => Assert.Equal("none", p.role));
        }
    }
}
