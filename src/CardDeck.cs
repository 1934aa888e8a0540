/*
 * Shows the local player's hand as a centred row of card prefabs and runs the turn cycle against
 * the backend. CheckTurnLoop polls /my_turn while it is not this player's turn and starts
 * GetHandView when a turn begins or no cards exist yet; GetHandView rebuilds the row only when the
 * card values change. Each card click runs CheckCardsValid, which enables sendCards only if
 * CardCombination's code is among the codes from /valid_moves. ChooseMove posts that code to
 * /chosen_move and rebuilds the hand without the selected cards, and the shared myTurn flag also
 * drives the background tint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Linq;
using System;
using UnityEngine.Networking;

public class CardDeck : MonoBehaviour
{

    public GameObject[] cardPrefabs;
    private List<CardScript> cardScripts;
    private RectTransform rect;
    private Transform content;
    private Image background;
    public Button sendCards;
    private bool myTurn;
    private GameMaster master;

    // Start is called before the first frame update
    void Start()
    {
        content = transform.Find("Viewport").Find("Content");
        rect = content.GetComponent<RectTransform>();
        sendCards.interactable = false;
        background = GetComponent<Image>();
        cardScripts = new List<CardScript>();
        master = GetComponentInParent<GameMaster>();
        StartCoroutine(CheckTurnLoop());
    }

    void LateUpdate()
    {
        background.color = Color.Lerp(background.color, (myTurn ? new Color(0f, 1f, 0f, 0.392f) : new Color(0f, 0f, 0f, 0.392f)), 10 * Time.deltaTime);
        // Selection flags are cleared every frame outside this player's turn; the tints CardScript
        // set on the cards are left unchanged.
        if (!myTurn)
        {
            cardScripts.ForEach(c =>
            {
                c.selected = false;
            });
        }
    }

    private void GenerateCards(List<int> cards)
    {
        Vector2 rect_size = new Vector2(128f, 204.8f);
        cardScripts = new List<CardScript>();
        // Delete previously generated cards
        for (int i = 0; i < content.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // this loop and every old child is reached.
            Destroy(content.GetChild(i).gameObject);
        }
        float screen_relative_size, virtual_aspect_ratio, real_aspect_ratio, virtual_content_size, init_content_pos;
        screen_relative_size = (float)Screen.width / Screen.height;
        virtual_aspect_ratio = 1920f / 1080f;
        real_aspect_ratio = screen_relative_size / virtual_aspect_ratio;
        // Width is the row (20 px margin plus 148 px per card) minus 1920 scaled by the screen's
        // aspect relative to 16:9, floored at zero: on a 16:9 screen 10 cards give 20 + 1480 -
        // 1920 < 0, so 0, and 14 cards give 172.
        virtual_content_size = Mathf.Max(20 + cards.Count * (rect_size.x + 20) - 1920 * real_aspect_ratio, 0);
        // Starts the row so it is centred on zero: 3 cards sit at -148, 0 and 148.
        init_content_pos = -(rect_size.x + 20) * (cards.Count - 1) / 2;
        rect.sizeDelta = new Vector2(virtual_content_size, rect_size.y);
        rect.anchoredPosition = Vector2.zero;
        foreach (int c in cards)
        {
            RectTransform cardRT = Instantiate(cardPrefabs[c], content).GetComponent<RectTransform>();
            cardRT.localScale = Vector3.one;
            cardRT.sizeDelta = rect_size;
            cardRT.anchoredPosition = new Vector2(init_content_pos, -30);
            init_content_pos += rect_size.x + 20;
            cardScripts.Add(cardRT.GetComponent<CardScript>());
        }
    }

    private int CardCombination()
    {
        // Selected values from 0 to 12, grouped by value and sorted so groups[0] holds the lowest.
        List<IGrouping<int, int>> groups = cardScripts.FindAll(c => c.selected).ConvertAll(x => x.value).FindAll(a => a >= 0 && a <= 12).GroupBy(a => a, a => a).OrderBy(a => a.Key).ToList();
        if (groups.Count == 0)
            return -1;
        // A lone 0 or a lone 12 gets its own fixed code here because the general rule below
        // rejects both: it needs a non-zero lowest value that is not a lone 12.
        if (groups.Count == 1 && groups[0].Key == 0 && groups[0].Count() == 1)
            return 199;
        if (groups.Count == 1 && groups[0].Key == 12 && groups[0].Count() == 1)
            return 198;

        // Single
        if (groups[0].Key != 0 && ((groups.Count == 1 && groups[0].Key != 12) || (groups.Count == 2 && groups[1].Key == 12)))
        {
            // Copies of 12 count up to 2 and copies of the base count up to the base value. Base 3
            // with two copies and one 12: 3*2*3/2 = 9, plus (2-1)*3 = 3, plus 1 gives 13; any
            // other mix returns -1.
            int base_number = groups[0].Key;
            int chilli_count = groups.Count == 1 ? 0 : Mathf.Min(groups[1].Count(), 2);
            int appetizer_count = Mathf.Min(base_number, groups[0].Count());
            return Mathf.Clamp((3 * (base_number - 1) * base_number) / 2 + (appetizer_count - 1) * 3 + chilli_count, 0, 200);
        }
        return -1;
    }

    public IEnumerator CheckCardsValid()
    {
        // If it is my turn
        if (myTurn)
        {
            WWWForm form = new WWWForm();
            form.AddField("id", master.playerID);
            using UnityWebRequest www = UnityWebRequest.Post(master.backendURL + "/valid_moves", form);
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
            {
                var response = JSON.Parse(www.downloadHandler.text);
                // SimpleJSON's ToString keeps the quotes around a string node, so the next step
                // cuts the first and last characters.
                var dataStr = response["data"].ToString();
                // Strip quotation marks
                dataStr = dataStr.Substring(1, dataStr.Length - 2);

                if (dataStr.Length > 0)
                {
                    List<int> validMoves = dataStr.Split(",").ToList().ConvertAll(a => Convert.ToInt32(a));

                    // Check if the current card combination will be in the list of valid moves
                    sendCards.interactable = validMoves.Contains(CardCombination());
                }
                else
                {
                    sendCards.interactable = false;
                }

            }
        }
    }

    public IEnumerator SetChosenMove()
    {
        WWWForm form = new WWWForm();
        var enc_move = CardCombination();
        form.AddField("id", master.playerID);
        form.AddField("data", enc_move);

        Debug.Log(enc_move);

        using UnityWebRequest www = UnityWebRequest.Post(master.backendURL + "/chosen_move", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
        {
            // After a successful send the hand is rebuilt locally from unselected cards with
            // values 1 to 12, with 0 put first because the filter drops it, and the turn ends
            // without waiting for the next poll.
            var newCards = cardScripts.FindAll(c => !c.selected).ConvertAll(x => x.value).FindAll(a => a > 0 && a <= 12);
            newCards.Insert(0, 0);
            GenerateCards(newCards);

            sendCards.interactable = false;
            myTurn = false;
        }
    }

    public IEnumerator CheckTurnLoop()
    {
        while (true)
        {
            if (!myTurn)
            {
                WWWForm form = new WWWForm();
                form.AddField("id", master.playerID);
                using (UnityWebRequest www = UnityWebRequest.Post(master.backendURL + "/my_turn", form))
                {
                    yield return www.SendWebRequest();

                    if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                    {
                        var response = JSON.Parse(www.downloadHandler.text);
                        bool isTurn = response["data"].AsBool;

                        // Fetches the hand when the turn has just started, or on any reply while
                        // no cards exist yet.
                        if (!myTurn & isTurn || cardScripts.Count == 0)
                        {
                            StartCoroutine(GetHandView());
                        }

                        myTurn = isTurn;
                    }
                }
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    public IEnumerator GetHandView()
    {
        WWWForm form = new WWWForm();
        form.AddField("id", master.playerID);
        using UnityWebRequest www = UnityWebRequest.Post(master.backendURL + "/hand_view", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
        {
            var response = JSON.Parse(www.downloadHandler.text);
            var dataStr = response["data"].ToString();
            // Strip quotation marks
            dataStr = dataStr.Substring(1, dataStr.Length - 2);

            List<int> newCards = new List<int>();
            if (dataStr.Length > 0)
            {
                newCards = dataStr.Split(",").ToList().ConvertAll(a => Convert.ToInt32(a)).FindAll(a => a > 0 && a <= 12);
            }

            newCards.Insert(0, 0);

            // Comparing sorted values means an unchanged hand is not destroyed and rebuilt on
            // repeated fetches.
            var newOrderCards = newCards.OrderBy(x => x).ToList();
            var cardOrderByValue = cardScripts.ConvertAll(c => c.value).OrderBy(x => x).ToList();
            if (!cardOrderByValue.SequenceEqual(newOrderCards))
            {
                GenerateCards(newCards);
            }


            sendCards.interactable = false;
        }

    }

    public void ChooseMove()
    {
        StartCoroutine(SetChosenMove());
    }
}
