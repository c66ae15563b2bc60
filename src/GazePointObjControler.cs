/*
 * Each frame moves the target object to the mouse position projected 10 units in front of the main
 * camera, converts that world point back to screen coordinates and passes it to the scene's
 * GazeLinkLine_Create as the next trail point.
 */
using UnityEngine;

public class GazePointObjControler : MonoBehaviour
{
    //コントロール対象のオブジェクト
    [SerializeField] GameObject controlTarget_Obj ;

    GazeLinkLine_Create _GLLC;

    private void Start()
    {
        _GLLC = FindObjectOfType<GazeLinkLine_Create>();    
    }

    float pos_z = 10.0f ;
    // Update is called once per frame
    void Update()
    {
        //マウスの座標を取得する
        //スクリーン座標(2D)→(3D)座標変換
        Vector3 vec = Camera.main.ScreenToWorldPoint( new Vector3(Input.mousePosition.x, Input.mousePosition.y, pos_z));
        //変換した座標をターゲットへ移動
        controlTarget_Obj.transform.position = vec ;

        //視線動線生成
        Vector3 gazePoint = Camera.main.WorldToScreenPoint(vec) ;
        StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(gazePoint.x, gazePoint.y)));
    }
}
