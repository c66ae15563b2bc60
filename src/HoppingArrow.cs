/*
 * Bobs a UI element sideways forever: its local x eases from 20 above to 20 below the start x over
 * one second, then snaps back.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class HoppingArrow : MonoBehaviour
{
    RectTransform rt;
    private void Start()
    {
        rt = this.GetComponent<RectTransform>();
        StartCoroutine(Hopping_Coroutine());
    }

    IEnumerator Hopping_Coroutine()
    {
        var pos = rt.transform.localPosition;
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 20), new Keyframe(1, -20));
        float time = 0;
        while (true)
        {
            time += Time.deltaTime;
            rt.transform.localPosition = new Vector3(pos.x + anim.Evaluate(time), pos.y, pos.z);
            // Time wraps once past 1, restarting the sweep.
            if (time > 1) time = 0;
            yield return null;
        }
    }

}
