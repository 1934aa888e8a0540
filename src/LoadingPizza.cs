/*
 * Animates a loading indicator by toggling one slice object per delay step in a cycle and
 * appending zero to three dots to the LOADING text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LoadingPizza : MonoBehaviour
{
    private GameObject[] slices;
    private Text loading;

    [Range(0.05f, 0.4f)]
    public float delay = 0.15f;
    float count;
    private int current_idx, dot_cnt;


    void Awake()
    {
        loading = GetComponentInChildren<Text>();
        loading.text = "LOADING";
        slices = GetComponentsInChildren<Image>().ToList().ConvertAll(t => t.transform.parent.gameObject).ToArray();
        foreach (var o in slices)
            o.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (count >= delay)
        {
            count = 0;
            slices[current_idx].SetActive(!slices[current_idx].activeSelf);
            // Each slice is toggled once per pass, so the first pass turns them all on and the
            // next pass turns them off again.
            current_idx = ++current_idx % slices.Length;


            loading.text = "LOADING";
            for (int i = 0; i < dot_cnt; i++)
                loading.text += ".";
            dot_cnt = ++dot_cnt % 4;
        }
        count += Time.deltaTime;
    }
}
