/*
 * Draws a fading gaze trail on a UI canvas as a chain of stretched line images between successive
 * screen points. GazeLinkLineManager takes one point per call and, through CreateGazeLinkLine,
 * adds a segment from the previous point, filed under a half-second time bucket. FixedUpdate
 * advances a timer and, once it passes the trail lifetime, destroys one bucket per half second, so
 * each segment lasts about that lifetime. Start, which StateReset_Method reruns, rereads
 * TitleManager's static settings and clears the trail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GazeLinkLine_Create : MonoBehaviour
{
    static float gazeLinkLineInterval = 3.0f ;//視線軌跡の残りの時間
    static bool gazeLinkLineFlag = false;//視線軌跡の表示フラグ
    static Color gazeLinkLineColor = new Color(1,0,0);
    static float gazeLinkLineSize = 5;

    /// <summary>
    /// Length of one time bucket in seconds; Start also waits this long before it reads the
    /// settings.
    /// </summary>
    const float gazeLinkLineRejectTime = 0.5f;//視線軌跡を生成するインターバル

    [SerializeField] Transform gazeLinkLineCanvas_Transform ;
    [SerializeField] GameObject gazeLinkLine_Obj ;
    [SerializeField] GameObject gazePointer_Obj ;
    [SerializeField] Toggle gazeTrace_Toggle ;
    [SerializeField] GameObject gazeTraceValueChangeCover_Obj ;


    //残り秒数データ,動線画像
    Dictionary<float,List<GameObject>> gazeLinkLineObj_Dic ;
    List<List<GameObject>> gazeLinkLineObj_List_List ;
    //視線データ
    Vector2 _oldGazePoint = new Vector2(-1, -1) ;
    //時間
    float gazeLinkLineTimer ;
    /// <summary>
    /// Index of the last bucket purged; -1 means none yet, so bucket 0 still gets purged.
    /// </summary>
    int loops = -1 ;

    // Start is called before the first frame update
    GameObject g_obj ;
    /// <summary>
    /// The trail stays off during the first waits, which let other scripts run before
    /// TitleManager's statics are read. The hidden pointer instance is created once and kept across
    /// reruns.
    /// </summary>
    IEnumerator Start()
    {
        //最初はtrueになっているのでスライダーが有効化されて視線軌跡表示をonにできるが、
        //setenable(false)で視線軌跡表示機能をoffにできない。それの対策
        if (gazeTraceValueChangeCover_Obj != null)
        {
            if (gazeLinkLineFlag)
            {
                //boolがtrueなら
                gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            }
            else if (!gazeTraceValueChangeCover_Obj.activeSelf)
            {
                gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);

            }
            gazeTraceValueChangeCover_Obj.SetActive(true);
        }
        gazeLinkLineFlag = false;

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(gazeLinkLineRejectTime);

        //反映
        gazeLinkLineInterval = TitleManager.GazeTrace_Time;
        gazeLinkLineFlag = TitleManager.GazeTrace_Flag;

        // Colours the template object, so segments instantiated afterwards take this colour at
        // full opacity.
        gazeLinkLine_Obj.GetComponent<Image>().color = new Color(TitleManager.GazeTrace_Color.r, TitleManager.GazeTrace_Color.g, TitleManager.GazeTrace_Color.b, 1f);

        gazeLinkLineSize = TitleManager.GazeTrace_Width;

        if (g_obj == null)
        {
            g_obj = Instantiate(gazePointer_Obj);
        }

        g_obj.GetComponent<SpriteRenderer>().enabled = false;

        loops = -1;

        //保存リストが空集合なら
        if (gazeLinkLineObj_Dic == null)
        {
            gazeLinkLineObj_Dic = new Dictionary<float, List<GameObject>>() ;
        }
        else
        {
            gazeLinkLineTimer = 0 ;
            _oldGazePoint = new Vector2(-1, -1) ;

            //保存してあるオブジェクト削除
            foreach (KeyValuePair<float,List<GameObject>> obj in gazeLinkLineObj_Dic) {

                foreach (GameObject item in obj.Value)
                {
                    Destroy(item);
                }
            }
            gazeLinkLineObj_Dic.Clear();
        }

        if (gazeTrace_Toggle != null)
        {
            gazeTrace_Toggle.isOn = true;
            gazeTrace_Toggle.onValueChanged.AddListener((bool value) =>
            {
                gazeLinkLineFlag = gazeTrace_Toggle.isOn;
            });
        }

        yield return new WaitForEndOfFrame();

        //反映
        gazeLinkLineFlag = TitleManager.GazeTrace_Flag;

        // With the trail on, the cover is hidden; with it off, the cover stays up and dimmed.
        if (gazeTraceValueChangeCover_Obj != null)
        {
            if (gazeLinkLineFlag)
            {
                //boolがtrueなら
                gazeTraceValueChangeCover_Obj.SetActive(false);
            }
            else
            {
                gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);

            }
        }

    }

    /// <summary>
    /// The first point after a reset only seeds _oldGazePoint, with an x of -1 as the no-point
    /// sentinel. Later points add a segment unless the previous segment's coroutine is still
    /// pending, in which case the point is dropped. cnt is the bucket: a timer of 1.2 s gives 1.2 /
    /// 0.5, which is bucket 2.
    /// </summary>
    public IEnumerator GazeLinkLineManager(Vector2 point)
    {
        if (!gazeLinkLineFlag)
        {
            yield break ;
            
        }

        int cnt = (int)(gazeLinkLineTimer / gazeLinkLineRejectTime);

        if (_oldGazePoint.x == -1)
        {
            //null回避,初期値入力
            _oldGazePoint = point;
        }
        else
        {
            if (traceCreateCoroutine == null)
            {
                traceCreateCoroutine = CreateGazeLinkLine(_oldGazePoint, point, cnt);

                //新しく生成された視線動線オブジェクトの前のデータを格納
                yield return StartCoroutine(traceCreateCoroutine);

                //視線点更新
                _oldGazePoint = point;

                traceCreateCoroutine = null;
            }
        }
    }

    public void StateReset_Method()
    {
        StartCoroutine(Start());
    }

    /// <summary>
    /// Flips the flag and saves it as 0 or 1 under the key that TitleManager loads into the enable
    /// slider.
    /// </summary>
    public void gazeLinkLineBoolReset()
    {
        gazeLinkLineFlag = !gazeLinkLineFlag;
        string gazeTraceEnableKey = "gazeTraceEnable_Key";
        int value = 0;//false
        if (gazeLinkLineFlag)
        {
            value = 1;//true
        }
        BayatGames.SaveGameFree.SaveGame.Save(gazeTraceEnableKey,value);
    }


    /// <summary>
    /// Timing starts only once a first point has been seeded. With a 3 s lifetime, a segment filed
    /// in bucket 2 at 1.2 s is destroyed when the timer reaches 4.0 s, because (4.0 - 3) / 0.5
    /// gives tCnt 2. Each bucket is purged when tCnt first reaches it.
    /// </summary>
    void FixedUpdate()
    {
        if (gazeLinkLineFlag)
        {
            if(_oldGazePoint.x == -1)
            {
                return ;
            }

            gazeLinkLineTimer += Time.deltaTime;
            if (gazeLinkLineTimer >= gazeLinkLineInterval)
            {
                int tCnt = (int)((gazeLinkLineTimer - gazeLinkLineInterval) / gazeLinkLineRejectTime);
                
                if (loops != tCnt)
                {
                    loops = tCnt;

                    if (gazeLinkLineObj_Dic.ContainsKey(loops))
                    {
                        foreach (var item in gazeLinkLineObj_Dic[loops])
                        {
                            Destroy(item);
                        }
                        gazeLinkLineObj_Dic.Remove(loops);
                    }
                }
            }
        }
        else if (_oldGazePoint.x != -1)
        {
            //gazeLinkLineFlag==false

            //タイマー初期化
            gazeLinkLineTimer = 0;
            // Turning the trail off clears it once; the reset sentinel then keeps this branch from
            // running again.
            loops = -1;
            _oldGazePoint = new Vector2(-1, -1);

            //保存してあるオブジェクト削除
            foreach (KeyValuePair<float,List<GameObject>> obj in gazeLinkLineObj_Dic)
            {
                foreach (GameObject item in obj.Value)
                {
                    Destroy(item);
                }
            }
            gazeLinkLineObj_Dic.Clear();
        }
    }

    IEnumerator traceCreateCoroutine;

    /// <summary>
    /// For a segment from (0,0) to (30,40), the image length is the distance 50, the position is
    /// the midpoint (15,20), and the angle is the Atan2 of the coordinate differences in degrees,
    /// pointing from vec_2 to vec_1.
    /// </summary>
    IEnumerator CreateGazeLinkLine(Vector2 vec_1, Vector2 vec_2, int time)
    {
        float dis_x = vec_1.x - vec_2.x;
        float dis_y = vec_1.y - vec_2.y;

        float distance = Mathf.Sqrt(Mathf.Pow(dis_x, 2) + Mathf.Pow(dis_y, 2));

        // 生成したヒエラルキー上の視線動線を格納する
        GameObject g = Instantiate(gazeLinkLine_Obj);

        // 生成したけど非表示になっている動線
        g.name = time.ToString();
        g.transform.SetParent(gazeLinkLineCanvas_Transform, false);
        // As the first child, each new segment is drawn beneath the children already on the
        // canvas.
        g.transform.SetAsFirstSibling();

        // サイズ変更
        g.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, gazeLinkLineSize);

        //坐標変更
        g.transform.position = new Vector3(vec_1.x + (-dis_x / 2.0f), vec_1.y + (-dis_y / 2.0f), 0);

        // 真横を0度にして角度を変更
        g.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(dis_y, dis_x) * 360.0f / ( Mathf.PI * 2.0f ));

        if (!gazeLinkLineObj_Dic.ContainsKey(time))
        {
            gazeLinkLineObj_Dic.Add(time, new List<GameObject>());
        }

        gazeLinkLineObj_Dic[time].Add(g);
        // The one-frame yield keeps traceCreateCoroutine set until the next frame, which throttles
        // how often segments are created.
        yield return null;
    }
}
