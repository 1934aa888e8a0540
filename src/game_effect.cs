/*
 * Plays queued size, rotation and font-size animations, then removes its own GameObject. Each
 * ImageLerp or TextLerp runs its segments one at a time, blending from the value recorded at the
 * previous segment's end, or in Awake, toward the head segment's goal over its duration.
 * GameEffect advances every target each frame and destroys itself once all segment lists are
 * empty, which also happens on the first Update when there are no targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[System.Serializable]
public class TextLerpSegment {
    [HideInInspector]
    public float counter = 0;
    public float goalSize;
    [Range(0, 5)]
    public float duration = 1;
}

[System.Serializable]
public class ImageLerpSegment {
    [HideInInspector]
    public float counter = 0;
    public Vector2 goalSize;
    public Vector3 goalRotation;
    [Range(0, 5)]
    public float duration = 1.0f;
}

[System.Serializable]
public class TextLerp {
    public Text target;
    public List<TextLerpSegment> segments;
    private float lastSize;

    public void StartSize() {
        lastSize = target.fontSize;
    }

    public void UpdateSize() {
        if (segments.Count > 0) {
            // ratio rises from 0 toward 1 as counter grows, and counter is increased after the
            // value is applied, so the first frame shows the start value. From 20 to 40 over 1 s,
            // at counter 0.5 the size is 30.
            var ratio = segments[0].counter / segments[0].duration;
            target.fontSize = Mathf.RoundToInt(lastSize * (1 - ratio) + segments[0].goalSize * ratio);
            segments[0].counter += Time.deltaTime;
            // Snaps to the exact goal and makes it the start of the next segment.
            if (segments[0].counter >= segments[0].duration) {
                target.fontSize = Mathf.RoundToInt(segments[0].goalSize);
                lastSize = target.fontSize;
                segments.RemoveAt(0);
            }
        }
    }
}

[System.Serializable]
public class ImageLerp {
    public RectTransform target;
    public List<ImageLerpSegment> segments;
    private Vector2 lastSize;
    private Vector3 lastRotation;

    public void StartSize() {
        lastSize = target.sizeDelta;
        lastRotation = target.eulerAngles;
    }

    public void UpdateSize() {
        if (segments.Count > 0) {
            var ratio = segments[0].counter / segments[0].duration;
            target.sizeDelta = lastSize * (1 - ratio) + segments[0].goalSize * ratio;
            // Euler angles are blended component by component with no wrapping, so going from 350
            // to 10 degrees passes through 180.
            target.eulerAngles = lastRotation * (1 - ratio) + segments[0].goalRotation * ratio;
            segments[0].counter += Time.deltaTime;
            if (segments[0].counter >= segments[0].duration) {
                target.sizeDelta = segments[0].goalSize;
                lastSize = target.sizeDelta;
                target.eulerAngles = segments[0].goalRotation;
                lastRotation = target.eulerAngles;
                segments.RemoveAt(0);
            }
        }
    }
}

public class GameEffect : MonoBehaviour
{
    public List<ImageLerp> img_targets;
    public List<TextLerp> txt_targets;

    private void Awake() {
        foreach (var item in img_targets)
        {
            item.StartSize();
        }
        foreach (var item in txt_targets)
        {
            item.StartSize();
        }
    }

    // Update is called once per frame
    void Update()
    {
        foreach (var item in img_targets)
        {
            item.UpdateSize();
        }
        foreach (var item in txt_targets)
        {
            item.UpdateSize();
        }

        // Check duration
        var img_cnts = img_targets.ConvertAll(e => e.segments.Count);
        var img_cnt = img_cnts.Count > 0 ? img_cnts.Max() : 0;
        var txt_cnts = txt_targets.ConvertAll(e => e.segments.Count);
        var txt_cnt = txt_cnts.Count > 0 ? txt_cnts.Max() : 0;
        if ((img_cnt + txt_cnt) == 0)
            Destroy(gameObject);
    }
}
