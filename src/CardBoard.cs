/*
 * Draws the shared table each frame from the GameMaster found among its parents. It shows one row
 * per player with score, name, remaining cards and a role or pass icon, plus a row of slots for
 * the board cards. Start collects the UI pieces by child-name prefix. Update only reads
 * master.players, master.currentPlayer and master.board, so all state comes from GameMaster's
 * polling, and colours ease toward their targets instead of jumping.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Linq;
using System;
using UnityEngine.Networking;

public class CardBoard : MonoBehaviour
{

    /// <summary>
    /// Card slot images in hierarchy order; slot i shows board entry i.
    /// </summary>
    private Image[] cardSlots;
    private Image[] playerSlots;
    private Image[] playerIcons;
    private Text[] playerNames;
    private Text[] playerCards;
    public Sprite empty;
    public Sprite[] cardSprites;
    public Sprite[] effectSprites;

    private GameMaster master;

    // Start is called before the first frame update
    void Start()
    {
        cardSlots = transform.Find("Card slots").GetComponentsInChildren<Image>();
        List<Image> allPlayerSlots = transform.Find("Player slots").GetComponentsInChildren<Image>().ToList();
        // Images and texts under "Player slots" are split by name prefix, so entry i of
        // playerSlots, playerIcons, playerNames and playerCards pairs up only through their order
        // in the hierarchy.
        playerSlots = allPlayerSlots.FindAll(s => s.gameObject.name.StartsWith("Image")).ToArray();
        playerIcons = allPlayerSlots.FindAll(s => s.gameObject.name.StartsWith("CardNum")).ToArray();

        List<Text> allNames = transform.Find("Player slots").GetComponentsInChildren<Text>().ToList();
        playerNames = allNames.FindAll(s => s.gameObject.name.StartsWith("Name")).ToArray();
        playerCards = allNames.FindAll(s => s.gameObject.name.StartsWith("Num")).ToArray();
        master = GetComponentInParent<GameMaster>();
    }

    // Update is called once per frame
    void Update()
    {
        Color empty_color = new Color(1f, 1f, 1f, 0.157f);
        Color grey_color = new Color(1f, 1f, 1f, 0.392f);
        Color dark_color = new Color(0f, 0f, 0f, 0.392f);
        // Indexes every UI array by player index, so each needs at least as many entries as
        // master.players.
        for (int i = 0; i < master.players.Count; i++)
        {
            playerNames[i].text = string.Format("[{0}] {1}", master.players[i].score, master.players[i].name);
            playerCards[i].text = master.players[i].remainingCards.ToString();

            // A pass overrides the role icon; otherwise the four role names pick effectSprites
            // entries 3, 2, 1 and 0, and any other role, including "none", picks entry 4.
            if (master.players[i].passed)
                playerSlots[i].sprite = effectSprites[5];
            else
            {
                switch (master.players[i].role)
                {
                    case "chef":
                        playerSlots[i].sprite = effectSprites[3];
                        break;
                    case "souschef":
                        playerSlots[i].sprite = effectSprites[2];
                        break;
                    case "waiter":
                        playerSlots[i].sprite = effectSprites[1];
                        break;
                    case "dishwasher":
                        playerSlots[i].sprite = effectSprites[0];
                        break;
                    default:
                        playerSlots[i].sprite = effectSprites[4];
                        break;
                }
            }
            // Lerp with t = 10 * deltaTime closes that fraction of the gap each frame, about a
            // sixth at 60 fps, and a frame longer than 0.1 s snaps to the target because Lerp
            // clamps t at 1. The current-player test comes first, so a finished current player
            // still shows green.
            if (i == master.currentPlayer)
            {
                playerSlots[i].color = Color.Lerp(playerSlots[i].color, Color.green, 10 * Time.deltaTime);
                playerNames[i].color = Color.Lerp(playerNames[i].color, Color.green, 10 * Time.deltaTime);
                playerCards[i].color = Color.Lerp(playerCards[i].color, Color.black, 10 * Time.deltaTime);
                playerIcons[i].color = Color.Lerp(playerIcons[i].color, Color.white, 10 * Time.deltaTime);
            }
            else if (master.players[i].finished)
            {
                playerSlots[i].color = Color.Lerp(playerSlots[i].color, grey_color, 10 * Time.deltaTime);
                playerNames[i].color = Color.Lerp(playerNames[i].color, dark_color, 10 * Time.deltaTime);
                playerCards[i].color = Color.Lerp(playerCards[i].color, dark_color, 10 * Time.deltaTime);
                playerIcons[i].color = Color.Lerp(playerIcons[i].color, grey_color, 10 * Time.deltaTime);
            }
            else
            {
                playerSlots[i].color = Color.Lerp(playerSlots[i].color, Color.white, 10 * Time.deltaTime);
                playerNames[i].color = Color.Lerp(playerNames[i].color, Color.black, 10 * Time.deltaTime);
                playerCards[i].color = Color.Lerp(playerCards[i].color, Color.black, 10 * Time.deltaTime);
                playerIcons[i].color = Color.Lerp(playerIcons[i].color, Color.white, 10 * Time.deltaTime);
            }
        }
        for (int i = 0; i < cardSlots.Length; i++)
        {
            // Board values index cardSprites directly; slots past the board's length get the empty
            // sprite and a faint tint.
            cardSlots[i].sprite = i < master.board.Count ? cardSprites[master.board.ElementAt(i)] : empty;
            cardSlots[i].color = i < master.board.Count ? Color.white : empty_color;
        }
    }
}
