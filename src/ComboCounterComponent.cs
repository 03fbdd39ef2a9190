/*
 * Draws a floating combo count, such as "5x", with a burst sprite and particles behind it. Update
 * pops the text larger and replays the burst whenever Value passes the highest count since the
 * last reset, then shrinks the text and drifts it upward. When Value is 0, the text shrinks away
 * and is cleared. Value and DecayTimer are set from outside, and SetPosition places the counter at
 * a point.
 */
using Fabric;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ComboCounterComponent : MonoBehaviour
{
    [SerializeField] private TextMeshPro textMesh;
    private Transform tmTransform;
    private Transform blammoT;
    public int Value = 0;
    public float DecayTimer = 0;
    private int highestSinceDecay = 0;
    private float fontSize;
    private float blammoSize;
    private Vector2 pos;
    private Vector2 offset = Vector2.zero;
    private ParticleSystem blammoP;
    private Color mainColor;
    private Color desatColor;

    /// <summary>
    /// Call after OnEnable, which finds the burst transform and the particle system.
    /// </summary>
    public void SetColor(Color c, Color c2)
    {
        mainColor = c;
        desatColor = c2;
        blammoT.GetComponent<SpriteRenderer>().color = desatColor;
        blammoP.startColor = desatColor;
    }
    
    private void OnEnable()
    {
        tmTransform = textMesh.transform;
        // The text is detached from its parent so it stays where it is placed, not where the
        // player moves. Cleanup, run from OnDestroy, has to destroy it on its own.
        tmTransform.SetParent(null);
        blammoT = tmTransform.GetChild(0);
        blammoP = tmTransform.GetComponentInChildren<ParticleSystem>();
    }

    private void Cleanup()
    {
        Destroy(tmTransform.gameObject);
    }

    private void OnDestroy()
    {
        Cleanup();
    }

    private void Update()
    {
        if (Value > 0)
        {
            if (highestSinceDecay < Value)
            {
                // Value 5 gives size 9 and Value 10 gives 12. The burst is 5 times size over 12,
                // capped at 5, so it is 3.75 at Value 5.
                fontSize = 6f + 6f * (Value / 10f);
                highestSinceDecay = Value;
                textMesh.color = mainColor;
                offset = Vector2.up;
                blammoT.Rotate(0f, 0f, Random.Range(10f, 60f));
                blammoSize = 5f * Mathf.Clamp01(fontSize / 12f);
                blammoP.Play();
            }
            else
            {
                // A Lerp by delta time each frame shrinks the size toward zero without reaching
                // it.
                fontSize = Mathf.Lerp(fontSize, 0f, Time.deltaTime);
                blammoSize = Mathf.Lerp(blammoSize, 0f, Time.deltaTime*5f);
                offset = Vector2.Lerp(offset, Vector2.up * 3f, Time.deltaTime);
                textMesh.color = Color.Lerp(textMesh.color, desatColor, Time.deltaTime*3f);
            }
            textMesh.text = Value+"x";
        }
        else
        {
            fontSize = Mathf.Lerp(fontSize, 0f, Time.deltaTime*2f);
            if (fontSize <= Mathf.Epsilon)
                textMesh.text = string.Empty;
            // Resetting lets the next hit, even a 1, count as a new high and pop again.
            highestSinceDecay = 0;
        }

        textMesh.fontSize = fontSize;
        if (tmTransform != null)
        {
            tmTransform.position = pos + offset;
            blammoT.localScale = Vector3.one * blammoSize;
        }
    }

    public void SetPosition(Vector2 p)
    {
        pos = p;
        offset = Vector2.zero;
    }
}
