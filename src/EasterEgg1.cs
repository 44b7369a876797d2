/*
 * Raises a node from 200 units below its start to just under its rest height, holds it for six
 * seconds, lowers it again and destroys the object. Meanwhile each listed Animation is restarted
 * one after another with random 0.1–0.4 s gaps.
 */
using System.Collections;
using UnityEngine;

public class EasterEgg1 : MonoBehaviour
{
    [SerializeField] Animation[] animations;
    [SerializeField] Transform transNode;

    void Awake()
    {
        transNode.localPosition = new Vector3(0, -200, 0);
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(RadicalRoutine.Create(Animate()).enumerator);
        StartCoroutine(RadicalRoutine.Create(AnimateHands()).enumerator);
    }

    IEnumerator AnimateHands()
    {
        foreach (Animation anim in animations)
        {
            anim.Stop();
            anim.Play();
            yield return new Wait(Random.Range(0.1f, 0.4f));
        }
    }

    IEnumerator Animate()
    {
        // Rises at 100 units per second, so the trip from -200 to -15 takes about 1.85 s.
        yield return new DoWhile(() => { transNode.localPosition += new Vector3(0, 100, 0) * Time.deltaTime; }, () => transNode.localPosition.y < -15f, float.MaxValue);

        yield return new Wait(6f);

        yield return new DoWhile(() => { transNode.localPosition -= new Vector3(0, 100, 0) * Time.deltaTime; }, () => transNode.localPosition.y > -200, float.MaxValue);

        Destroy(gameObject);
    }
}
