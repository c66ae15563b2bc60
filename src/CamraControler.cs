/*
 * Rotates a pivot object by pointer drags. MouseDown stores the pointer position, and MouseDrag
 * starts at most one DragRotateCoroutine at a time. Each run turns the pivot by the movement since
 * the stored position, then stores the new one. MouseExit blocks drags until the next MouseDown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CamraControler : MonoBehaviour
{
    float sP = 10;
    float pow = 10;
    Vector3 offset;
    Vector3 defRot;

    /// <summary>
    /// ドラッグ可能になったか
    /// </summary>
    bool enterDrag;

    /// <summary>
    /// 重複したコルーチンを起動させないようにnullで初期化したIEnumerator型を作る
    /// </summary>
    IEnumerator dragRotateCoroutine;

    [SerializeField] GameObject camAroundObj;
    [SerializeField] Camera cam;

    void Start()
    {
        defRot = camAroundObj.transform.eulerAngles;
    }

    public void MouseDown()
    {
        enterDrag = true;
        offset = new Vector3(Input.mousePosition.x, Input.mousePosition.y, sP);
        Debug.Log("Downs");
    }

    public void MouseDrag()
    {
        if (!enterDrag)
            return;

        // While a step is pending, drag calls are dropped, not queued.
        if (dragRotateCoroutine == null)
        {
            dragRotateCoroutine = DragRotateCoroutine();
            StartCoroutine(dragRotateCoroutine);            
        }
    }

    /// <summary>
    /// ドラッグ時の最適化
    /// </summary>
    /// <returns></returns>
    private IEnumerator DragRotateCoroutine()
    {    
        Vector3 currentScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, sP);
        
        // A 50-pixel move to the right gives val_x = 50 / 10 = 5 degrees of yaw.
        float val_y = (currentScreenPoint.y - offset.y) / pow;
        float val_x = (currentScreenPoint.x - offset.x) / pow;

        // Roll is reset to defRot.z on both writes.
        camAroundObj.transform.eulerAngles = new Vector3(camAroundObj.transform.eulerAngles.x, camAroundObj.transform.eulerAngles.y + val_x, defRot.z);

        yield return new WaitForEndOfFrame();

        camAroundObj.transform.eulerAngles = new Vector3(camAroundObj.transform.eulerAngles.x + val_y, camAroundObj.transform.eulerAngles.y , defRot.z);
        offset = currentScreenPoint;

        // Clearing the reference lets the next MouseDrag start another step.
        dragRotateCoroutine = null;
    }

    public void MouseExit()
    {
        enterDrag = false;
        Debug.Log("Exits");
    }
}
