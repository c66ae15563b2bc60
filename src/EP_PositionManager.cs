/*
 * Receives eye-tracker text messages, splits them into records and turns them into a live 3D and
 * UI display of where the user's eyes and head sit against target ranges. TobiiDataSepManage
 * splits each message into blocks. TobiiDataManage parses each block into an EyePosData,
 * HeadPosData or HeadRotData, appends it to a list, and passes valid eye and head-rotation records
 * to CalcGazeRot or CalcHeadRot. Both post their scene and UI changes to the
 * SynchronizationContext captured in Start, and they share head_flag and XstateBool so that head
 * rotation, once seen, takes over the angle display. When the angle, height and combined
 * distance-and-width checks all pass, AllCollectCoroutine plays a celebration, and on quit every
 * stored record is written to CSV files.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
public class EP_PositionManager : MonoBehaviour
{
    /// <summary>
    /// Captured in Start; CalcGazeRot and CalcHeadRot make all their Unity object changes through
    /// its Post, so those changes run on the context Start ran on, whichever thread calls
    /// TobiiDataSepManage.
    /// </summary>
    SynchronizationContext main_thread;
    /// <summary>
    /// Every parsed eye record, valid or not, is appended here for the whole session and is only
    /// read back when EyePos_Log writes it out at quit.
    /// </summary>
    List<EyePosData> eyePosDataList;
    /// <summary>
    /// Head position records are stored without any display use; HeadPos_Log pairs them by index
    /// with headRotDataList.
    /// </summary>
    List<HeadPosData> headPosDataList;
    List<HeadRotData> headRotDataList;

    /// <summary>
    /// Relative folder, so log files land under the process working directory; the log methods join
    /// file names onto it with the same backslash separator.
    /// </summary>
    private const string app_path = ".\\YOUR_RECORD";

    //デフォルトのロゴを表示する3Dオブジェクト（Sphere）の座標を設定する
    private Vector3 bodyObjectDefaultPos = new Vector3(0f, -12.5f, 0f);
    //横軸位置を表示する3Dオブジェクト（Capsule）のデフォルトの座標を設定する
    private Vector3 distanceObjDefaultPos = new Vector3(0f, 1f, 0.25f);
    //奥行位置を表示するポストのデフォルトの座標を設定する
    private Vector3 zDistanceEyePosObjDefaultPos = new Vector3(0f, 1f, 0f);


    /// <summary>
    /// Splits one incoming message into records; empty pieces, such as those around a leading or
    /// trailing separator, are skipped in TobiiDataSepManage.
    /// </summary>
    private const char blockSepChar = '#'; // 区切りブロックの区切り文字
    /// <summary>
    /// Splits a record into fields: field 1 names the record type, field 2 is its timestamp, and
    /// the later fields carry validity flags and numbers.
    /// </summary>
    private const char wordSepChar = '@'; // 区切りブロック内区切り文字

    //PositionManegerでのデータ量を減らすためのパワー。TobiiEyeTrackerの値はm単位のため,pow = 100 にすることで cm単位にしている
    float pow = 100;
    static string deviceName = "";

    // データを表示するとき
    [SerializeField] private AudioSource correctSE;
    [SerializeField] private AudioSource allCollectSE_0;
    [SerializeField] private AudioSource allCollectSE_1;
    [SerializeField] private ParticleSystem allCorrectParticleSystem_0;
    [SerializeField] private ParticleSystem allCorrectParticleSystem_1;
    [SerializeField] private RectTransform eyeDistLineRectTransform;                                                    // 両眼を結ぶ線の座標を取得
    [SerializeField] private TextMeshProUGUI text;

    // ゲームオブジェクト取得
    [SerializeField] private GameObject faceObject;
    [SerializeField] private GameObject bodyObject;
    [SerializeField] private GameObject eyeObject;
    [SerializeField] private GameObject laptopObject;
    [SerializeField] private GameObject distanceObjct;
    [SerializeField] private GameObject ZdistanceEyePosObjct;
    [SerializeField] private GameObject XdistanceObject;
    [SerializeField] private GameObject XdistanceSphereObject;
    [SerializeField] private GameObject YdistanceObject;
    [SerializeField] private GameObject XdistanceStateObject;
    [SerializeField] private GameObject XYdistanceStateObject;

    // 正しい位置を示すための
    [SerializeField] private GameObject xAngStateObject;
    [SerializeField] private Image XAngImage0;
    [SerializeField] private Image XAngImage1;

    [SerializeField] private TextMeshProUGUI xDistText;
    [SerializeField] private TextMeshProUGUI xAngText;
    [SerializeField] private TextMeshProUGUI yDistText;
    [SerializeField] private TextMeshProUGUI zDistText;

    [SerializeField] private Canvas xDistStateCanvas;
    [SerializeField] private Canvas yDistStateCanvas;
    [SerializeField] private Canvas zDistStateCanvas;

    [SerializeField] private Canvas distanceValueSpHightCanvas;
    [SerializeField] private TextMeshProUGUI xDistCanvasText;
    [SerializeField] private TextMeshProUGUI yDistCanvasText;
    [SerializeField] private TextMeshProUGUI zDistCanvasText;
    [SerializeField] private TextMeshProUGUI xAngCanvasText;


    [SerializeField] private Slider zPosSlider;
    [SerializeField] private Slider xPosSlider;
    [SerializeField] private Slider xAngSlider;

    [SerializeField] private Toggle zPosToggle;
    [SerializeField] private Toggle xPosToggle;
    [SerializeField] private Toggle xAngToggle;

    [SerializeField] private Image xCorrectImage;
    [SerializeField] private Image yCorrectImage;
    [SerializeField] private Image zCorrectImage;

    [SerializeField] private GameObject yCorrectImageObj;

    [SerializeField] private GameObject eyeDistanceBaseObj_0;
    [SerializeField] private GameObject eyeDistanceBaseObj_1;
    [SerializeField] private GameObject eyeDistanceBaseObj_2;

    //カメラから来るデータのカテゴリー（目or頭の方向）
    [SerializeField] private TextMeshProUGUI streamDataCategoryText;

    [SerializeField] private TextMeshProUGUI widthValueText;

    [SerializeField] private TextMeshProUGUI widthValueText2;
    [SerializeField] private TextMeshProUGUI distanceValueText2;
    [SerializeField] private TextMeshProUGUI heightValueText2;
    [SerializeField] private TextMeshProUGUI angleValueText2;
    [SerializeField] private TextMeshProUGUI distanceValueSpHightText;

    [SerializeField] private TextMeshProUGUI widthValueSpHightText;
    [SerializeField] private Image widthCorrectImage2;
    [SerializeField] private Image distanceCorrectImage2;
    [SerializeField] private Image heightCorrectImage2;
    [SerializeField] private Image angleCorrectImage2;

    Vector3 eyeDistLineDefaultPos;
    /// <summary>
    /// Baseline scales captured once in Init_CalcGazeData; CalcGazeRot divides by them to
    /// counter-scale the eyeDistanceBase objects as distanceObjct stretches.
    /// </summary>
    Vector3 distanceObjDefaultScale;
    Vector3 eyeDistanceBaseObjDefaultScale_0;
    Vector3 eyeDistanceBaseObjDefaultScale_1;
    /// <summary>
    /// Becomes true on the first valid head rotation and is never cleared in this class, so from
    /// then on the face yaw, XdistanceObject roll and angle readouts come from CalcHeadRot instead
    /// of the eye line.
    /// </summary>
    bool head_flag = false;
    /// <summary>
    /// Set by CalcHeadRot when the head roll is within ±10 degrees; CalcGazeRot reads it to show or
    /// hide the angle indicator while head_flag is set.
    /// </summary>
    bool XstateBool = false;
    /// <summary>
    /// True once a celebration has started for the current all-correct streak; cleared when any of
    /// the three indicators turns off, so leaving and re-entering the correct state celebrates
    /// again.
    /// </summary>
    bool allCollectBool = false;
    /// <summary>
    /// Checked together with allCollectBool so that a second celebration cannot start while one is
    /// still running.
    /// </summary>
    IEnumerator allCollectCoroutine;

    /// <summary>
    /// The record lists and default poses are set up before this component is passed to Exe_Awake.
    /// </summary>
    void Start()
    {
        main_thread = SynchronizationContext.Current;

        Init_TobiiDataManage();
        FindObjectOfType<Exe_Awake>().PositionManager_Start(this);
    }

    /// <summary>
    /// StartCoroutine runs each log coroutine synchronously up to its single yield, so both CSV
    /// files are written and closed before PositionManager_End is called.
    /// </summary>
    void OnApplicationQuit()
    {
        StartCoroutine(EyePos_Log());
        StartCoroutine(HeadPos_Log());
        FindObjectOfType<Exe_Awake>().PositionManager_End();
    }

    void Init_TobiiDataManage()
    {
        eyePosDataList = new List<EyePosData>();
        headPosDataList = new List<HeadPosData>();
        headRotDataList = new List<HeadRotData>();

        Init_CalcGazeData();
    }

    /// <summary>
    /// Stores the name in a static field, shared by every instance of this class.
    /// </summary>
    public void EyeTrackerDeviceName(string name)
    {
        deviceName = name;
    }

    /// <summary>
    /// A message may hold several records, and each non-empty block is parsed in order; a message
    /// shaped like "#a#b#" yields exactly two TobiiDataManage calls.
    /// </summary>
    public void TobiiDataSepManage(string msg)
    {
        string[] msgs = msg.Split(blockSepChar);

        for(int i = 0;i < msgs.Length;i++)
        {
            if(msgs[i].Length != 0)
            {
                TobiiDataManage(msgs[i]);
            }
        }
    }

    /// <summary>
    /// Field indexes are fixed per record type. A record with too few fields throws
    /// IndexOutOfRangeException, and an unreadable number makes float.Parse throw; in both cases
    /// this happens before the record is stored. Unknown type names fall through the switch and are
    /// dropped.
    /// </summary>
    void TobiiDataManage(string msg)
    {
        string[] words = msg.Split(wordSepChar);

        switch (words[1])
        {
            case "EyePos":
                {
                    // Fields map as 2 timestamp, 3 left validity, 4–6 left x/y/z, 7 right validity
                    // and 8–10 right x/y/z; field 7 is passed out of order to match the
                    // constructor's validities-first parameter list.
                    EyePosData epd = new EyePosData(words[2], words[3], words[7], words[4], words[5], words[6], words[8], words[9], words[10]);
                    eyePosDataList.Add(epd);

                    // The record is already stored for logging; only samples with both eyes valid
                    // move the display.
                    if ((epd.eyeValidityLeft == "Invalid") || (epd.eyeValidityRight == "Invalid"))
                    { break; }
                    CalcGazeRot(epd);
                    break;
                }
            case "HeadPos":
                {
                    // Fields 2–6 are timestamp, validity, x, y and z.
                    headPosDataList.Add(new HeadPosData(words[2], words[3], words[4], words[5], words[6]));
                    break;
                }
            case "HeadRot":
                {
                    // Field 2 is the timestamp, fields 3–5 are per-axis validity and fields 6–8
                    // are the rotations that CalcHeadRot converts from radians.
                    HeadRotData hrd = new HeadRotData(words[2], words[3], words[4], words[5], words[6], words[7], words[8]);
                    headRotDataList.Add(hrd);

                    // If any axis is invalid, the sample is dropped from the display and head_flag
                    // and the shown angle stay as they were.
                    if ((hrd.headValidityX == "Invalid") || (hrd.headValidityY == "Invalid") || (hrd.headValidityZ == "Invalid"))
                    { break; }
                    CalcHeadRot(hrd);
                    break;
                }
        }
    }

    /// <summary>
    /// Must run before the first CalcGazeRot. It records the default scales of distanceObjct and
    /// two eyeDistanceBase objects, which CalcGazeRot uses as the counter-scaling baseline, and
    /// places the body and distance markers at their fixed starting points.
    /// </summary>
    void Init_CalcGazeData()
    {
        // 設定してあるdefault位置を取得する
        eyeDistLineDefaultPos = eyeDistLineRectTransform.transform.position;

        // bodyObjectを格納(見た目写ったら見やすさ向上のため)
        bodyObject.transform.position = bodyObjectDefaultPos;
        bodyObjectDefaultPos = bodyObject.transform.position;

        // distanceObjectを格納 
        XdistanceObject.transform.position = distanceObjDefaultPos;
        XdistanceSphereObject.transform.position = distanceObjDefaultPos;
        YdistanceObject.transform.position = distanceObjDefaultPos;
        distanceObjct.transform.position = distanceObjDefaultPos;
        ZdistanceEyePosObjct.transform.position = zDistanceEyePosObjDefaultPos;

        // distanceObjの大きさを取得
        distanceObjDefaultScale = distanceObjct.transform.localScale;

        // eyeDistanceBaseObjの大きさを取得
        eyeDistanceBaseObjDefaultScale_0 = eyeDistanceBaseObj_0.transform.localScale;
        eyeDistanceBaseObjDefaultScale_1 = eyeDistanceBaseObj_1.transform.localScale;
    }

    /// <summary>
    /// 両眼をつないだ線の座標を計算する関数
    /// </summary>
    /// <param name="ep"></param>
    /// <returns></returns>
    void CalcGazeRot(EyePosData ep)
    {
        // The left-minus-right offsets form the vector along the eye line; its angle is the head
        // roll and its length sets the drawn line. For example, a left eye at (−10, 2) and a right
        // eye at (50, 7) give X −60 and Y −5.
        float XdistBetweenEye = ep.leftEyePosX - ep.rightEyePosX;
        float YdistBetweenEye = ep.leftEyePosY - ep.rightEyePosY;

        float ZdistFromEye = ep.leftEyePosZ;
        float ZdistFromEye2 = ep.rightEyePosZ;

        // With X −60 and Y −5, dist is √3625 ≈ 60.2, so the line below is drawn 160.2 wide.
        float dist = Mathf.Sqrt(Mathf.Pow(XdistBetweenEye, 2) + Mathf.Pow(YdistBetweenEye, 2));

        Debug.Log($"CalcGazeRot::{XdistBetweenEye},{YdistBetweenEye}->{dist}");

        // The lambda runs later on the captured context and captures ep and the offsets above, so
        // the posted work uses this sample's values.
        main_thread.Post(_ =>
        {
            // The line width is a base of 100 plus the eye separation, and its Z rotation is the
            // eye-line angle in degrees.
            eyeDistLineRectTransform.sizeDelta = new Vector2(100f + dist, 5f);

            //横軸のRotationZを取得
            eyeDistLineRectTransform.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(YdistBetweenEye, XdistBetweenEye) * 360 / (2 * Mathf.PI));

            // 顔の向き　カメラから来る値の都合上、マイナス付ける必要あり
            if (!head_flag)
            {
                // This is the Atan2 angle in degrees minus 180. For X −60 and Y −5 that is −175.2
                // − 180 = −355.2, the same orientation as a 4.8 degree yaw.
                faceObject.transform.localEulerAngles = new Vector3(0f, Mathf.Atan2(YdistBetweenEye, XdistBetweenEye) * 360 / (2 * Mathf.PI) - 180f, 10f);
            }

            // bodyObjectをz軸と両眼の真ん中 + 基準とする値の分。
            bodyObject.transform.position
            = new Vector3(
                bodyObjectDefaultPos.x + (ep.leftEyePosX + ep.rightEyePosX) / (2 * pow),
                bodyObjectDefaultPos.y + (ep.leftEyePosY + ep.rightEyePosY) / (2 * pow),
                bodyObjectDefaultPos.z - (ep.leftEyePosZ + ep.rightEyePosZ) / (2 * pow));

            // もらったposを基に各distanceObjectのscaleの大きさとそのオブジェクトのpositionの位置をきめていく
            // zオブジェクトの位置 
            ZdistanceEyePosObjct.transform.position
            = new Vector3(
                ZdistanceEyePosObjct.transform.position.x,
                ZdistanceEyePosObjct.transform.position.y,
                (eyeObject.transform.position.z - laptopObject.transform.position.z) / 2);

            // zオブジェクトの大きさ調整
            ZdistanceEyePosObjct.transform.localScale
            = new Vector3(
                ZdistanceEyePosObjct.transform.localScale.x,
                ZdistanceEyePosObjct.transform.localScale.y,
                eyeObject.transform.position.z - laptopObject.transform.position.z);

            // distaceObjectの位置
            distanceObjct.transform.position
            = new Vector3(
                ZdistanceEyePosObjct.transform.position.x,
                ZdistanceEyePosObjct.transform.position.y,
                distanceObjDefaultPos.z + (eyeObject.transform.position.z - laptopObject.transform.position.z) / 2);

            // distaceObjectの大きさ調整
            distanceObjct.transform.localScale
            = new Vector3(
                distanceObjct.transform.localScale.x,
                distanceObjct.transform.localScale.y,
                eyeObject.transform.position.z - laptopObject.transform.position.z);

            // yオブジェクトの大きさ調整
            yCorrectImageObj.transform.position
            = new Vector3(
                yCorrectImageObj.transform.position.x,
                yCorrectImageObj.transform.position.y,
                distanceObjct.transform.position.z);

            // Like the z bar and distanceObjct above, this indicator gets a z scale equal to
            // eyeObject's z minus laptopObject's z. Before that, bodyObject moved by the eye
            // midpoint divided by pow; average Z values of 540 and 560 put it 5.5 lower in z than
            // its default.
            yCorrectImageObj.transform.localScale
            = new Vector3(
                yCorrectImageObj.transform.localScale.x,
                yCorrectImageObj.transform.localScale.y,
                distanceObjct.transform.localScale.z);

            // eyeDistanceObjの割合計算
            eyeDistanceBaseObj_0.transform.position
            = new Vector3(
                distanceObjct.transform.position.x,
                distanceObjct.transform.position.y,
                distanceObjct.transform.position.z + distanceObjct.transform.lossyScale.z / 2 + 0.46f);

            // Each default scale is divided by distanceObjct's current-to-default scale ratio. If
            // distanceObjct's z scale doubles, this z scale halves, so the product stays at the
            // default.
            eyeDistanceBaseObj_0.transform.localScale
            = new Vector3(
                eyeDistanceBaseObjDefaultScale_0.x / (distanceObjct.transform.localScale.x / distanceObjDefaultScale.x),
                eyeDistanceBaseObjDefaultScale_0.y / (distanceObjct.transform.localScale.y / distanceObjDefaultScale.y),
                eyeDistanceBaseObjDefaultScale_0.z / (distanceObjct.transform.localScale.z / distanceObjDefaultScale.z));

            // Placed 0.46 beyond the far end of distanceObjct, which is its centre z plus half its
            // world-space z size.
            eyeDistanceBaseObj_1.transform.position
            = new Vector3(
                distanceObjct.transform.position.x,
                distanceObjct.transform.position.y,
                distanceObjct.transform.position.z + distanceObjct.transform.lossyScale.z / 2 + 0.46f);

            // Same counter-scaling as eyeDistanceBaseObj_0, using this object's own default scale.
            eyeDistanceBaseObj_1.transform.localScale
            = new Vector3(
                eyeDistanceBaseObjDefaultScale_1.x / (distanceObjct.transform.localScale.x / distanceObjDefaultScale.x),
                eyeDistanceBaseObjDefaultScale_1.y / (distanceObjct.transform.localScale.y / distanceObjDefaultScale.y),
                eyeDistanceBaseObjDefaultScale_1.z / (distanceObjct.transform.localScale.z / distanceObjDefaultScale.z));

            // Only y and z follow distanceObjct; x keeps its current value, and the scale is not
            // changed.
            eyeDistanceBaseObj_2.transform.position
            = new Vector3(
                eyeDistanceBaseObj_2.transform.position.x,
                distanceObjct.transform.position.y,
                distanceObjct.transform.position.z + distanceObjct.transform.lossyScale.z / 2 + 0.46f);

            // 奥行の位置の値を調整
            zDistStateCanvas.transform.position
            = new Vector3(
                zDistStateCanvas.transform.position.x,
                zDistStateCanvas.transform.position.y,
                distanceObjct.transform.position.z);

            // より目に近い値を調整 
            distanceValueSpHightCanvas.transform.position
            = new Vector3(
                distanceValueSpHightCanvas.transform.position.x,
                distanceValueSpHightCanvas.transform.position.y,
                distanceObjct.transform.position.z);

            // Xの位置
            XdistanceObject.transform.position
            = new Vector3(
                distanceObjDefaultPos.x + (ep.leftEyePosX + ep.rightEyePosX) / (2 * pow),
                XdistanceObject.transform.position.y,
                distanceObjDefaultPos.z);

            // Marks the eye midpoint in x and y on the fixed distance plane; left and right X
            // values of −10 and 50 put it 0.2 to the right of the default x.
            XdistanceSphereObject.transform.position
            = new Vector3(
                distanceObjDefaultPos.x + (ep.leftEyePosX + ep.rightEyePosX) / (2 * pow),
                distanceObjDefaultPos.y + (ep.leftEyePosY + ep.rightEyePosY) / (2 * pow),
                distanceObjDefaultPos.z);

            // Projects the sphere onto the horizontal line through the default point;
            // XYdistanceStateObject below projects it onto the vertical line.
            XdistanceStateObject.transform.position
            = new Vector3(
                XdistanceSphereObject.transform.position.x,
                distanceObjDefaultPos.y,
                distanceObjDefaultPos.z);

            XYdistanceStateObject.transform.position
            = new Vector3(
                distanceObjDefaultPos.x,
                XdistanceSphereObject.transform.position.y,
                distanceObjDefaultPos.z);

            // Sphereの位置を適応してるからその分上にあげる
            xDistStateCanvas.transform.position
            = new Vector3(
                XdistanceSphereObject.transform.position.x,
                XdistanceSphereObject.transform.position.y + 0.1f,
                xDistStateCanvas.transform.position.z);

            // Xの角度
            if (!head_flag)
            {
                // Same roll as the face yaw, applied to the width marker only while eye data
                // drives the angle.
                XdistanceObject.transform.localEulerAngles = new Vector3(
                    XdistanceObject.transform.localEulerAngles.x,
                    XdistanceObject.transform.localEulerAngles.y,
                    Mathf.Atan2(YdistBetweenEye, XdistBetweenEye) * 360 / (2 * Mathf.PI) - 180f);
            }

            // Yの位置　オブジェクトのtransform.scale.y = 1 で100の大きさ
            YdistanceObject.transform.position
            = new Vector3(
                distanceObjDefaultPos.x,
                distanceObjDefaultPos.y + (eyeObject.transform.position.y - bodyObjectDefaultPos.y) / 2,
                distanceObjDefaultPos.z);

            // Yのサイズ
            YdistanceObject.transform.localScale
            = new Vector3(
                YdistanceObject.transform.localScale.x,
                eyeObject.transform.position.y - bodyObjectDefaultPos.y,
                YdistanceObject.transform.localScale.z);

            // Keeps the height label at the centre of the Y bar, which spans from
            // bodyObjectDefaultPos.y to eyeObject's y.
            yDistStateCanvas.transform.position
            = new Vector3(
                yDistStateCanvas.transform.position.x,
                YdistanceObject.transform.position.y,
                yDistStateCanvas.transform.position.z);

            // ---------------------------------------------------
            // Xの距離
            float _mXdistof2Vec = (ep.leftEyePosX + ep.rightEyePosX) / 20;

            // The width is the sum of X values divided by 20, which is the average divided by 10.
            // X values of −10 and 50 give 2.0, shown with the sign flipped as "-2.0[cm]".
            xDistText.text = (-_mXdistof2Vec).ToString("F1") + "[cm]";

            widthValueText2.text = (-_mXdistof2Vec).ToString("F1");
            widthValueText.text = (-_mXdistof2Vec).ToString("F1") + "cm";
            widthValueSpHightText.text = (-_mXdistof2Vec).ToString("F1") + "cm";

            // The slider gets a tenth of the shown value, −0.2 for that example.
            xPosSlider.value = -_mXdistof2Vec / 10;

            // Width passes within ±7.5. This image is the only indicator set from it directly, but
            // zCorrectImage further down depends on it.
            if ((_mXdistof2Vec <= 7.5f) && (_mXdistof2Vec >= -7.5f))
            {
                widthCorrectImage2.gameObject.SetActive(true);
            }
            else
            {
                widthCorrectImage2.gameObject.SetActive(false);
            }

            // Xの角度
            if (!head_flag)
            {
                // The eye-line angle is shifted by 180 and values above 180 are wrapped. X −60 and
                // Y −5 give −175.2 + 180 = 4.8; X 60 and Y 0 give exactly 180, which stays
                // unwrapped.
                float _mXrotZof2Vec = Mathf.Atan2(YdistBetweenEye, XdistBetweenEye) * 360 / (2 * Mathf.PI) + 180;

                if (_mXrotZof2Vec > 180f)
                {
                    _mXrotZof2Vec -= 360;
                }

                xAngText.text = _mXrotZof2Vec.ToString("F1") + "[deg.]";
                xAngCanvasText.text = _mXrotZof2Vec.ToString("F1") + TranslateScript.WordManage(4);

                angleValueText2.text = _mXrotZof2Vec.ToString("F1");

                xAngSlider.value = _mXrotZof2Vec;

                // images
                if (_mXrotZof2Vec > 0)
                {
                    // Positive angles fill both arcs counter-clockwise; zero and negative angles
                    // fill them clockwise.
                    XAngImage0.fillClockwise = false;
                    XAngImage1.fillClockwise = false;
                }
                else
                {
                    XAngImage0.fillClockwise = true;
                    XAngImage1.fillClockwise = true;
                }

                // A full 90 degrees fills a quarter of the circle, so 4.8 degrees fills 4.8 × 0.25
                // / 90 ≈ 0.013.
                XAngImage0.fillAmount = (Mathf.Abs(_mXrotZof2Vec) * 0.25f) / 90;
                XAngImage1.fillAmount = (Mathf.Abs(_mXrotZof2Vec) * 0.25f) / 90;

                // 角度の大きさを訂正
                xAngStateObject.transform.localEulerAngles = new Vector3(
                    xAngStateObject.transform.localEulerAngles.x,
                    xAngStateObject.transform.localEulerAngles.y,
                    (_mXrotZof2Vec * -1));

                // The angle passes within ±10 degrees. The sound plays only when the indicator
                // goes from hidden to shown, so samples that stay in range stay silent.
                if ((_mXrotZof2Vec <= 10) && (_mXrotZof2Vec >= -10))
                {
                    // 装着位置の値チェック　二つの値より間かどうか

                    if (xCorrectImage.gameObject.activeSelf == false)
                    {
                        correctSE.PlayOneShot(correctSE.clip);                           // correctという音
                        xCorrectImage.gameObject.SetActive(true);
                        angleCorrectImage2.gameObject.SetActive(true);
                    }

                }
                else
                {
                    angleCorrectImage2.gameObject.SetActive(false);
                    xCorrectImage.gameObject.SetActive(false);
                }
            }
            else
            {
                // With head data active, the angle check uses XstateBool from the latest
                // CalcHeadRot, so this indicator only updates when an eye sample arrives.
                if (XstateBool == true)
                {
                    if (xCorrectImage.gameObject.activeSelf == false)
                    {
                        correctSE.PlayOneShot(correctSE.clip);                           // correctという音
                        xCorrectImage.gameObject.SetActive(true);
                        angleCorrectImage2.gameObject.SetActive(true);
                    }
                }
                else
                {
                    angleCorrectImage2.gameObject.SetActive(false);
                    xCorrectImage.gameObject.SetActive(false);
                }
            }

            // Yの距離
            float _mYdistBetveEye = (ep.leftEyePosY + ep.rightEyePosY) / 20;

            // The height is the average eye Y divided by 10, scaled the same way as the width but
            // without the sign flip.
            yDistText.text = _mYdistBetveEye.ToString("F1") + "[cm]";
            yDistCanvasText.text = _mYdistBetveEye.ToString("F1") + "cm";

            heightValueText2.text = _mYdistBetveEye.ToString("F1");

            // Height passes from −3 to 13 inclusive; Y values of 40 and 60 give 5.0, which passes.
            if ((_mYdistBetveEye >= -3.0f) && (_mYdistBetveEye <= 13.0f))
            {
                if (yCorrectImage.gameObject.activeSelf == false)
                {
                    correctSE.PlayOneShot(correctSE.clip);                            // correctという音
                    yCorrectImage.gameObject.SetActive(true);
                    heightCorrectImage2.gameObject.SetActive(true);
                }
            }
            else
            {
                yCorrectImage.gameObject.SetActive(false);
                heightCorrectImage2.gameObject.SetActive(false);
            }

            // zの距離
            float _mZdistBetveEye = (ZdistFromEye + ZdistFromEye2) / 20;

            // The distance is the average eye Z divided by 10, so Z values of 540 and 560 give
            // 55.0.
            zDistText.text = _mZdistBetveEye.ToString("F1") + "[cm]";
            zDistCanvasText.text = _mZdistBetveEye.ToString("F1") + "cm";

            distanceValueText2.text = _mZdistBetveEye.ToString("F1");
            distanceValueSpHightText.text = _mZdistBetveEye.ToString("F1") + "cm";

            // The slider gets a tenth of the value, 5.5 for that example.
            zPosSlider.value = _mZdistBetveEye / 10;

            // Distance passes from 50 to 60. distanceCorrectImage2 follows that check alone, while
            // zCorrectImage also needs widthCorrectImage2 from earlier in this callback, so it
            // combines distance and width.
            if ((_mZdistBetveEye <= 60f) && (_mZdistBetveEye >= 50f))
            {
                distanceCorrectImage2.gameObject.SetActive(true);

                if (widthCorrectImage2.gameObject.activeSelf)
                {
                    if (zCorrectImage.gameObject.activeSelf == false)
                    {
                        correctSE.PlayOneShot(correctSE.clip);                            // correctという音
                        zCorrectImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    zCorrectImage.gameObject.SetActive(false);
                }
            }
            else
            {
                zCorrectImage.gameObject.SetActive(false);
                distanceCorrectImage2.gameObject.SetActive(false);
            }

            // データを表示
            text.text =
                "LeftEye:"
                + ep.eyeValidityLeft
                + "(" + ep.leftEyePosX.ToString()
                + "," + ep.leftEyePosY.ToString()
                + "," + ep.leftEyePosZ.ToString() + ")"
                + "\nRightEye:"
                + ep.eyeValidityRight
                + "(" + ep.rightEyePosX.ToString()
                + "," + ep.rightEyePosY.ToString()
                + "," + ep.rightEyePosZ.ToString() + ")";

            // Shows the X value without the sign flip, together with Y, in one label.
            xDistCanvasText.text = "(" + _mXdistof2Vec.ToString("F1") + "," + _mYdistBetveEye.ToString("F1") + ")";

            // This label is only written for eye-only streaming; CalcHeadRot writes the
            // eye-and-head label.
            if (!head_flag)
            {
                streamDataCategoryText.text = "StreamData : Eye";
            }

            // A celebration needs the angle, height and combined distance-and-width indicators all
            // shown at once.
            if (
                zCorrectImage.gameObject.activeSelf == true
                && xCorrectImage.gameObject.activeSelf == true
                && yCorrectImage.gameObject.activeSelf == true
            )
            {
                // allCollectCoroutine is non-null while one is running. It is cleared when the
                // coroutine ends.
                if ((allCollectBool == false) && (allCollectCoroutine == null))
                {
                    allCollectCoroutine = AllCollectCoroutine();
                    StartCoroutine(allCollectCoroutine);
                }
            }
            else
            {
                // Leaving the all-correct state re-arms the celebration; a coroutine that is
                // already running keeps going.
                allCollectBool = false;
            }
        }, null);
    }

    /// <summary>
    /// Writes every stored eye record to a new timestamped CSV under app_path, one row per record
    /// in the header's column order. Nothing yields before the file is closed, so the whole write
    /// completes inside the StartCoroutine call.
    /// </summary>
    IEnumerator EyePos_Log()
    {
        if (!Directory.Exists(app_path))
            Directory.CreateDirectory(app_path);
        Encoding enc = Encoding.GetEncoding("UTF-8");

        string dt = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        // Opens in append mode, so a second run within the same second adds its rows, and another
        // header, to the same file.
        StreamWriter sw = new StreamWriter(app_path + "\\EyePosData_" + dt + ".csv", true, enc);
        sw.WriteLine("timeStamp,eyeValidityLeft,leftEyePosX,leftEyePosY,leftEyePosZ,eyeValidityRight,rightEyePosX,rightEyePosY,rightEyePosZ");

        // The count is read once; the loop writes only the records present at this point.
        int cnt = eyePosDataList.Count;

        for (int i = 0; i < cnt; i++)
        {
            sw.WriteLine(   eyePosDataList[i].timeStamp + "," +
                            eyePosDataList[i].eyeValidityLeft + "," +
                            eyePosDataList[i].leftEyePosX.ToString() + "," +
                            eyePosDataList[i].leftEyePosY.ToString() + "," +
                            eyePosDataList[i].leftEyePosZ.ToString() + "," +
                            eyePosDataList[i].eyeValidityRight + "," +
                            eyePosDataList[i].rightEyePosX.ToString() + "," +
                            eyePosDataList[i].rightEyePosY.ToString() + "," +
                            eyePosDataList[i].rightEyePosZ.ToString());
        }

        sw.Flush();
        sw.Close();

        yield return null;
    }

    /// <summary>
    /// Converts the radian rotations to degrees and uses the z roll as the head tilt. It rotates
    /// the face and width marker, updates the angle texts, slider and fill arcs, and records in
    /// XstateBool whether the tilt passes; CalcGazeRot turns that flag into the indicator on the
    /// next eye sample.
    /// </summary>
    void CalcHeadRot(HeadRotData hr)
    {
        // Set on the calling thread before posting and never cleared, so any eye work that runs
        // after this reads it as true.
        if (!head_flag)
        {
            head_flag = true;
        }

        main_thread.Post(_ =>
        {
            // Vec
            float _radVecx = hr.headRotX;
            float _radVecy = hr.headRotY;
            float _radVecz = hr.headRotZ;

            // Deg
            float _angx = _radVecx * 360 / (2 * Mathf.PI);
            float _angy = _radVecy * 360 / (2 * Mathf.PI);
            float _angz = _radVecz * 360 / (2 * Mathf.PI);

            // 顔の傾き
            faceObject.transform.localEulerAngles = new Vector3(0f, _angz, 10f);

            // Degrees are radians × 180/π, so 6.2 rad gives about 355.2. The face, this marker and
            // the state object all use that unwrapped angle, which as an Euler angle matches −4.8.
            XdistanceObject.transform.localEulerAngles = new Vector3(
                XdistanceObject.transform.localEulerAngles.x,
                XdistanceObject.transform.localEulerAngles.y,
                _angz);

            xAngStateObject.transform.localEulerAngles = new Vector3(
                xAngStateObject.transform.localEulerAngles.x,
                xAngStateObject.transform.localEulerAngles.y,
                (_angz * -1));

            // Values above 180 lose 360 for the texts, slider and check, so 355.2 becomes −4.8,
            // which passes the ±10 check below.
            if (_angz > 180f)
            {
                _angz -= 360;
            }

            xAngText.text = _angz.ToString("F1") + "[deg.]";
            xAngCanvasText.text = _angz.ToString("F1") + TranslateScript.WordManage(4);

            angleValueText2.text = _angz.ToString("F1");

            xAngSlider.value = _angz;

            if (_angz > 0)
            {
                XAngImage0.fillClockwise = false;
                XAngImage1.fillClockwise = false;
            }
            else
            {
                XAngImage0.fillClockwise = true;
                XAngImage1.fillClockwise = true;
            }

            // Uses the same quarter-circle-per-90-degrees scale as the eye path.
            XAngImage0.fillAmount = (Mathf.Abs(_angz) * 0.25f) / 90;
            XAngImage1.fillAmount = (Mathf.Abs(_angz) * 0.25f) / 90;

            // Only the flag is set here; no indicator or sound changes until CalcGazeRot next
            // runs.
            if ((_angz <= 10) && (_angz >= -10))
            {
                XstateBool = true;
            }
            else
            {
                XstateBool = false;
            }

            streamDataCategoryText.text = "StreamData : Eye & Head";
        }, null);
    }

    /// <summary>
    /// Writes head positions and rotations side by side to a timestamped CSV. Row i pairs the i-th
    /// position with the i-th rotation by index, not by timestamp, with an empty column between the
    /// two groups.
    /// </summary>
    IEnumerator HeadPos_Log()
    {
        if (!Directory.Exists(app_path))
            Directory.CreateDirectory(app_path);

        Encoding enc = Encoding.GetEncoding("UTF-8");

        string dt = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        StreamWriter sw = new StreamWriter(app_path + "\\HeadPosData_" + dt + ".csv", true, enc);
        sw.Write("hp_timeStamp,headValidity,headPosX,headPosY,headPosZ,,");
        sw.Write("headValidityX,headRotX,headValidityY,headRotY,headValidityZ,headRotZ");
        sw.Write("\n");

        int c1 = headPosDataList.Count;
        int c2 = headRotDataList.Count;
        int cnt = 0;

        // Rows run to the longer list. Missing position fields are written empty, so each value
        // stays under its header.
        if (c1 < c2)
        {
            cnt = c2;
        }
        else
        {
            cnt = c1;
        }

        for (int i = 0; i < cnt; i++)
        {
            if (i < c1)
            {
                // The five position fields plus a trailing comma make the empty separator column
                // before the rotation fields.
                sw.Write(
                headPosDataList[i].timeStamp + "," +
                headPosDataList[i].headValidity + "," +
                headPosDataList[i].headPosX.ToString() + "," +
                headPosDataList[i].headPosY.ToString() + "," +
                headPosDataList[i].headPosZ.ToString() + "," +
                ",");
            }
            else
            {
                // The six commas stand for the five position fields plus the separator.
                sw.Write(",,,,,,");
            }

            // When rotations run out, nothing more is written and the row ends after the separator
            // column.
            if (i < c2)
            {
                sw.Write(
                headRotDataList[i].headValidityX + "," +
                headRotDataList[i].headRotX.ToString() + "," +
                headRotDataList[i].headValidityY + "," +
                headRotDataList[i].headRotY.ToString() + "," +
                headRotDataList[i].headValidityZ + "," +
                headRotDataList[i].headRotZ.ToString());
            }

            sw.Write("\n");
        }

        sw.Flush();
        sw.Close();

        yield return null;
    }

    /// <summary>
    /// Runs one celebration. It waits for the correct sound to end, plays the first sound and both
    /// particle systems, plays the second sound once the first ends, and finally stops the
    /// particles.
    /// </summary>
    IEnumerator AllCollectCoroutine()
    {
        // When the interaction flag is off, the coroutine exits at once. It clears
        // allCollectCoroutine, so a later entry can start a celebration.
        if (EP_KeyConfig.IntractionFlag == false) // 実験インタラクションフラグがfalse時は処理をキャンセル
        {
            allCollectCoroutine = null;
            yield break;
        }

        allCollectBool = true;

        yield return new WaitForSeconds(correctSE.clip.length);
        allCollectSE_0.Play();
        allCorrectParticleSystem_0.Play();
        allCorrectParticleSystem_1.Play();

        yield return new WaitForSeconds(allCollectSE_0.clip.length);
        allCollectSE_1.Play();

        yield return new WaitForSeconds(allCollectSE_1.clip.length);
        // The total time from the particle start becomes their start lifetime minus one second.
        // With a lifetime of 8 and sounds of 2 and 3 seconds, this waits 2 more seconds and stops
        // the particles at 7.
        yield return new WaitForSeconds(allCorrectParticleSystem_0.startLifetime - allCollectSE_1.clip.length - allCollectSE_0.clip.length - 1f);

        allCorrectParticleSystem_0.Stop();
        allCorrectParticleSystem_1.Stop();

        // Clearing the field lets a later all-correct entry start a new run, provided
        // allCollectBool was reset in between.
        allCollectCoroutine = null;
    }

    /// <summary>
    /// Holds one head position sample; its values are parsed once in the constructor and are
    /// read-only afterwards.
    /// </summary>
    private class HeadPosData
    {
        /// <summary>
        /// 頭の位置
        /// </summary>
        public string timeStamp { get; private set; }
        public string headValidity { get; private set; }
        /// <summary>
        /// x軸
        /// </summary>
        public float headPosX { get; private set; }
        /// <summary>
        /// y軸
        /// </summary>
        public float headPosY { get; private set; }
        /// <summary>
        /// z軸
        /// </summary>
        public float headPosZ { get; private set; }

        /// <summary>
        /// float.Parse uses the current culture's number format and throws on text it cannot read,
        /// so one bad field stops the whole record from being created.
        /// </summary>
        public HeadPosData(string timeStamp, string hv, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            this.headValidity = hv;
            this.headPosX = float.Parse(x);
            this.headPosY = float.Parse(y);
            this.headPosZ = float.Parse(z);
        }
    }
    /// <summary>
    /// Holds one head rotation sample with a validity string per axis; TobiiDataManage compares
    /// each one against "Invalid".
    /// </summary>
    private class HeadRotData
    {
        /// <summary>
        /// 頭の回転(ラジアン)
        /// </summary>
        public string timeStamp { get; private set; }
        public string headValidityX { get; private set; }
        public string headValidityY { get; private set; }
        public string headValidityZ { get; private set; }
        /// <summary>
        /// x軸
        /// </summary>
        public float headRotX { get; private set; }
        /// <summary>
        /// y軸
        /// </summary>
        public float headRotY { get; private set; }
        /// <summary>
        /// z軸
        /// </summary>
        public float headRotZ { get; private set; }

        public HeadRotData(string timeStamp, string hvx, string hvy, string hvz, string x, string y, string z)
        {
            this.timeStamp = timeStamp;
            this.headValidityX = hvx;
            this.headValidityY = hvy;
            this.headValidityZ = hvz;
            this.headRotX = float.Parse(x);
            this.headRotY = float.Parse(y);
            this.headRotZ = float.Parse(z);
        }
    }

    /// <summary>
    /// Holds one sample for both eyes; TobiiDataManage creates it, and CalcGazeRot and EyePos_Log
    /// read it.
    /// </summary>
    private class EyePosData
    {
        /// <summary>
        /// 目の位置
        /// </summary>
        public string timeStamp { get; private set; }
        public string eyeValidityLeft { get; private set; }
        public string eyeValidityRight { get; private set; }
        public float leftEyePosX { get; private set; }
        public float leftEyePosY { get; private set; }
        public float leftEyePosZ { get; private set; }
        public float rightEyePosX { get; private set; }
        public float rightEyePosY { get; private set; }
        public float rightEyePosZ { get; private set; }

        /// <summary>
        /// Takes both validities first, then the left and right coordinates, which differs from the
        /// field order in the incoming record.
        /// </summary>
        public EyePosData(string timeStamp, string lv, string rv, string lx, string ly, string lz, string rx, string ry, string rz)
        {
            this.timeStamp = timeStamp;
            this.eyeValidityLeft = lv;
            this.eyeValidityRight = rv;
            this.leftEyePosX = float.Parse(lx);
            this.leftEyePosY = float.Parse(ly);
            this.leftEyePosZ = float.Parse(lz);
            this.rightEyePosX = float.Parse(rx);
            this.rightEyePosY = float.Parse(ry);
            this.rightEyePosZ = float.Parse(rz);
        }
    }
}
