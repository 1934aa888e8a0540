/*
 * Polls the backend's /player_info and copies each reply into public fields that CardBoard and
 * CardDeck read: match and round numbers, current player, board cards and one PlayerInfo per seat.
 * Awake reads playerID and backendURL from the command line before Start begins polling, and
 * CardDeck's requests use them too. ExtractData builds per-field lists from parallel JSON arrays,
 * falling back to four default entries when a key is missing or empty, then writes them into
 * players by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Linq;
using System;
using UnityEngine.Networking;
using UnityEngine.UI;

[System.Serializable]
public class PlayerInfo
{
    public string name;
    public string role;
    public int score;
    public int remainingCards;
    public bool passed;
    public bool finished;
}

public class GameMaster : MonoBehaviour
{
    /// <summary>
    /// Filled with four entries on the first reply if empty; entry i matches entry i of each array
    /// in the reply.
    /// </summary>
    public List<PlayerInfo> players;
    public int currentPlayer;
    public int match;
    public int round;
    public bool pizzaReady;
    public Text matchRoundText;
    public List<int> board;
    public string playerID;
    public string backendURL;

    void Awake()
    {
        var args = Environment.GetCommandLineArgs().ToList();
        // Each flag takes the next argument as its value, so "-playerID abc" sets playerID to
        // "abc".
        if (args.Contains("-playerID"))
            playerID = args[args.IndexOf("-playerID") + 1];
        if (args.Contains("-backendURL"))
            backendURL = args[args.IndexOf("-backendURL") + 1];
    }

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(UpdateInfo());
    }

    // Update is called once per frame
    void Update()
    {
        matchRoundText.text = string.Format("Match {0}\nRound {1}", match, round);
    }

    private void ExtractData(JSONNode data)
    {
        // Extract static info
        if (data.HasKey("matches"))
            match = data["matches"].AsInt;
        if (data.HasKey("rounds"))
            round = data["rounds"].AsInt;
        if (data.HasKey("isPizzaReady"))
            pizzaReady = data["isPizzaReady"].AsBool;
        if (data.HasKey("currentPlayer"))
            currentPlayer = data["currentPlayer"].AsInt;

        List<string> names = new List<string>();
        if (data.HasKey("players"))
            foreach (KeyValuePair<string, JSONNode> child in data["players"].AsArray)
            {
                var name = child.Value.ToString();
                // Cuts the quotes that SimpleJSON's ToString leaves around a string value.
                name = name.Substring(1, name.Length - 2);
                names.Add(name);
            }
        // The four defaults keep the indexing below in range when a key is absent.
        if (names.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                names.Add("...");
        }

        List<int> scores = new List<int>();
        if (data.HasKey("score"))
            foreach (KeyValuePair<string, JSONNode> child in data["score"].AsArray)
                scores.Add(child.Value.AsInt);
        if (scores.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                scores.Add(0);
        }

        List<int> roles = new List<int>();
        if (data.HasKey("currentRoles"))
            foreach (KeyValuePair<string, JSONNode> child in data["currentRoles"].AsArray)
                roles.Add(child.Value.AsInt);
        if (roles.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                roles.Add(-1);
        }

        List<string> actions = new List<string>();
        if (data.HasKey("lastActionTypes"))
        {
            foreach (KeyValuePair<string, JSONNode> child in data["lastActionTypes"].AsArray)
            {
                string action = child.Value.ToString();
                actions.Add(action.Substring(1, action.Length - 2));
            }
        }
        if (actions.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                actions.Add("");
        }

        List<bool> status = new List<bool>();
        if (data.HasKey("PlayersFinished"))
            foreach (KeyValuePair<string, JSONNode> child in data["PlayersFinished"].AsArray)
                status.Add(child.Value.AsBool);
        if (status.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                status.Add(false);
        }

        List<int> remainingCards = new List<int>();
        if (data.HasKey("RemainingCardsPerPlayer"))
            foreach (KeyValuePair<string, JSONNode> child in data["RemainingCardsPerPlayer"].AsArray)
                remainingCards.Add(child.Value.AsInt);
        if (remainingCards.Count == 0)
        {
            for (int i = 0; i < 4; i++)
                remainingCards.Add(17);
        }

        // Extract player's info variables from arrays of received data
        if (players.Count == 0)
        {
            for (int i = 0; i < 4; i++)
            {
                players.Add(new PlayerInfo());
            }
        }
        // Runs over names, so every other list must be at least as long as names; the defaults
        // give four of each.
        for (int i = 0; i < names.Count; ++i)
        {
            players[i].name = names[i];
            players[i].score = scores[i];
            // A player counts as passed only when the last action is exactly "PASS".
            players[i].passed = actions[i] == "PASS";
            players[i].finished = status[i];
            players[i].remainingCards = remainingCards[i];
        }
        // currentRoles holds player indices in role order: with [2,0,3,1] player 2 becomes chef,
        // player 0 souschef, player 3 waiter and player 1 dishwasher. If any entry is negative, as
        // with the -1 defaults, or fewer than four are given, every role becomes "none".
        if (roles.Min() >= 0 && roles.Count >= 4)
        {
            // Extract roles list
            players[roles[0]].role = "chef";
            players[roles[1]].role = "souschef";
            players[roles[2]].role = "waiter";
            players[roles[3]].role = "dishwasher";
        }
        else
        {
            players.ForEach(p =>
            {
                p.role = "none";
            });
        }

        // Clear board to prepare for another round updates
        board = new List<int>();
        if (data.HasKey("board"))
            foreach (KeyValuePair<string, JSONNode> child in data["board"].AsArray)
            {
                var card = child.Value.AsInt;
                // Only values 1 to 12 are kept, and inserting at 0 reverses the order, so the last
                // array element ends up in slot 0.
                if (card > 0 && card <= 12)
                    board.Insert(0, card);
            }
    }

    public IEnumerator UpdateInfo()
    {
        // Each pass waits for its request and then 0.1 s, so the real interval is the request time
        // plus 0.1 s, and a failed request leaves the previous data in place.
        while (true)
        {
            WWWForm form = new WWWForm();
            form.AddField("id", playerID);
            using (UnityWebRequest www = UnityWebRequest.Post(backendURL + "/player_info", form))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                {
                    var data = JSON.Parse(www.downloadHandler.text);
                    ExtractData(data["data"]);
                }
            }
            // Wait for 0.1 seconds
            yield return new WaitForSeconds(0.1f);
        }
    }
}
