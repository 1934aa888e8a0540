/*
 * Holds one card's value and selection flag; a pointer click toggles the flag, swaps the tint
 * between the on and off colours and runs CardDeck.CheckCardsValid so the send button is
 * rechecked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class CardScript : MonoBehaviour
{
    public int value;
    public Color on = Color.green;
    public Color off = Color.white;
    public bool selected;
    public float increaseRate = 1.2f;
    private Image img;
    private CardDeck deck;

    // Start is called before the first frame update
    void Start()
    {
        img = transform.GetComponentInChildren<Image>();
        deck = GetComponentInParent<CardDeck>();
    }

    public void OnPointerClick()
    {
        selected = !selected;
        img.color = selected ? on : off;

        StartCoroutine(deck.CheckCardsValid());
    }
}
