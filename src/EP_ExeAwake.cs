/*
 * Launches an external gaze-mouse helper once and keeps one persistent object exchanging text
 * lines with it over standard input and output. Only the first Awake survives: it starts the
 * process, outlives scene loads and re-finds the tagged gaze button on every active scene change.
 * Output lines go through OutputHandler, which forwards gaze data and device names to the
 * EP_PositionManager registered by PositionManager_Start. X_Push and cmdprocess are static, so the
 * mode and the process persist across scenes.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EP_ExeAwake : MonoBehaviour
{
    const char blockSepChar = '#';  // データ行間を区切る文字
    const char wordSepChar = '@';  // データの行内セパレータ

    private string s;
    GameObject cautionCanvas; // フォーカスが切れた時に表示するキャンバス
    public static bool X_Push;  // テスト用：　X_Pushボタンが押されているか

    public Texture2D CursorImage;  // マウスカーソルに表示したい画像
    private Vector2 hotspot;       // マウスカーソルの当たり判定をずらしたい場合は設定、今回は使わない

    static GameObject exe_awake;
    static bool process_flag;

    Image eye_image;
    Button eye_button;

    const string MOUSE_ON = "0";
    const string MOUSE_OFF = "1";

    SynchronizationContext main_thread;
    EP_PositionManager ep_pm;

    public static Process cmdprocess { get; private set; }

    //シーンが切り替わるたびに実行する
    private void ChangedActiveScene(Scene current, Scene next)
    {
        string currentName = current.name;
        // Since the scene would be not be named as null and will actually be called Replaced
        if (currentName == null)
            currentName = "Replaced";

        UnityEngine.Debug.Log("Scenes: " + currentName + ", " + next.name);

        // Each scene therefore needs one object tagged exe_awake with Image and Button components.
        SerchEyeMoTButtonImage();
    }

    //EyeMoTボタンを見つけ出す
    void SerchEyeMoTButtonImage()
    {
        //タグ指定で検索
        GameObject eyeMoTButtonObj = GameObject.FindGameObjectWithTag("exe_awake");
        eye_image = eyeMoTButtonObj.GetComponent<Image>();

        //画像の色で起動したモードが分かるように
        eye_button = eyeMoTButtonObj.GetComponent<Button>();
        // Clicks call ClickedGazeBtn. The tint set below comes from the static X_Push, so a mode
        // turned on in an earlier scene shows white here, and off shows grey 0.3.
        eye_button.onClick.AddListener(() => ClickedGazeBtn());

        //全シーン検出したら初期化
        if (X_Push)
            eye_image.color = new Color(1f, 1f, 1f, 1f);
        else
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
    }    

    // Use this for initialization
    void Awake()
    {
        //ウィンドウ全体にマウスカーソルを表示する、マウスカーソルの移動切り替え
        //(Texture,左上座標,選択モード)
        hotspot = new Vector2(64.0f, 64.0f);
        // The hotspot (64, 64) is the texture point, measured from its top-left, that is used as
        // the click position.
        Cursor.SetCursor(CursorImage, hotspot, CursorMode.ForceSoftware);

        // このオブジェクトに初めて入ったとき、exe_awakeがnullのときはインスタンスを渡す
        if (exe_awake == null)
        {
            // process_flagはfalseのときの１回のみ通る処理が実行される   
            if (!process_flag)
            {
                main_thread = SynchronizationContext.Current;
                Process_Start();  // 目線でマウス操作とクリック
                process_flag = true;
                exe_awake = gameObject; //このオブジェクトをexe_awakeとする
                DontDestroyOnLoad(gameObject);  //シーン切り替えしても破棄しない
                SceneManager.activeSceneChanged += ChangedActiveScene;//シーンが切り替わるたびに実行する
            }
            else
            {
                // A later copy, such as the same object in a scene loaded afterwards, destroys
                // itself.
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }

        main_thread = SynchronizationContext.Current;
    }

    // Update is called once per frame
    void Update()
    {
        //Xキーを押した時にも挙動するように
        if (Input.GetKeyDown(KeyCode.X))
        {
            // This uses eye_button as set by SerchEyeMoTButtonImage and runs the same listeners as
            // a real click.
            eye_button.onClick.Invoke();
            UnityEngine.Debug.Log("X_Push");
        }
    }

    void Process_Start()
    {
        DontDestroyOnLoad(gameObject);
        if (cmdprocess == null)
        {
            cmdprocess = new Process();
            // The helper path is relative to the data folder's parent; 30 is passed as its only
            // argument.
            cmdprocess.StartInfo.FileName = Application.dataPath + @"\..\EyeMoTMouse\EyeMoTMouse_Wpf.exe";
            cmdprocess.StartInfo.Arguments = "30";     // Hz数
            cmdprocess.EnableRaisingEvents = true;         // プロセスが終了したときに Exited イベントを発生させる

            cmdprocess.StartInfo.UseShellExecute = false;  // シェル機能を使用しない
            cmdprocess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; // 隠す
            cmdprocess.StartInfo.RedirectStandardOutput = true; // 標準出力をリダイレクトする
            cmdprocess.StartInfo.RedirectStandardInput = true;  // 標準入力をリダイレクトする
            cmdprocess.OutputDataReceived += OutputHandler; // 出力が？/n付きで来る度呼ばれる
            cmdprocess.Start();
            cmdprocess.BeginOutputReadLine();
        }

        // 開始時はマウス起動をオフにする
        cmdprocess.StandardInput.WriteLine("mouse_off");
        // Sending mouse_off and clearing X_Push together puts the helper and the tint in the same
        // off state, even when the process already existed.
        X_Push = false;
    }

    private void OutputHandler(object sender, DataReceivedEventArgs args)
    {
        // The Process class raises this on a background reader thread, not on Unity's main thread.
        // Empty lines and the null sent at end of stream are skipped.
        if (!string.IsNullOrEmpty(args.Data))
        {
            s = args.Data.Trim();
            UnityEngine.Debug.Log("s:" + s);
            switch (s)
            {
                case MOUSE_ON:
                    UnityEngine.Debug.Log("Yes!");
                    break;
                case MOUSE_OFF:
                    UnityEngine.Debug.Log("No!");
                    break;
                case "StartUp":
                    // EyeMoTMouseを開いたら動き始める 自動起動をオフにする
                    cmdprocess.StandardInput.WriteLine("mouse_off");
                    break;
                default:
                    // A line containing EyeMoTMouse counts as gaze data first and is not checked
                    // for Tobii_.
                    if (s.Contains("EyeMoTMouse"))
                    {
                        // EyeMoTMouseを使う時限定で目線情報がくる
                        TobiiDataSepManage(s);
                    }
                    else if (s.Contains("Tobii_"))
                    {
                        // Only the text between the first and second underscore is kept:
                        // Tobii_Name gives Name, and Tobii_A_B gives A.
                        EyeTrackerDeviceName(s.Split('_')[1]);
                    }
                    break;
            }
        }
    }

    private void OnApplicationQuit()
    {
        cmdprocess.StandardInput.WriteLine("exit");
        // The helper gets 1500 ms to exit on its own before being killed. Clearing the property
        // afterwards lets a later Process_Start create a new one.
        if (!cmdprocess.WaitForExit(1500))
            cmdprocess.Kill();  // EyeXのプロセスを強制終了する
        cmdprocess.Dispose();  // プロセスのリソースを破棄する
        cmdprocess = null;
    }

    // ボタンをクリックしたら、GazeMouseのON/OFFを切り替えます
    public void ClickedGazeBtn()
    {
        // mouse_on or mouse_off is sent so the helper follows X_Push; white means on and grey
        // means off.
        if (!X_Push)
        {
            eye_image.color = new Color(1f, 1f, 1f, 1f);
            cmdprocess.StandardInput.WriteLine("mouse_on");
            X_Push = true;
        }
        else if(X_Push)
        {
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
            cmdprocess.StandardInput.WriteLine("mouse_off");
            X_Push = false;
        }
    }

    public void getEyePosZ()
    {
        cmdprocess.StandardInput.WriteLine("PosZ");
    }

    // 位置ポインタのUI開始！
    public async void PositionManager_Start(EP_PositionManager ep)
    {
        ep_pm = ep;
        // The caller resumes at the first await. ep_pm is set first, so lines from then on are
        // forwarded, and PositionStart follows the name request after about 100 ms.
        await cmdprocess.StandardInput.WriteLineAsync("EyeTracker_Name");
        await Task.Delay(100);  // 処理反映待ち
        await cmdprocess.StandardInput.WriteLineAsync("PositionStart");
    }

    // 位置ポインタのUI停止！
    // Written at once: on quit, "exit" follows, and a write still pending would make that one fail.
    public void PositionManager_End()
    {
        // ep_pm stays set, so data lines received afterwards are still forwarded.
        cmdprocess.StandardInput.WriteLine("PositionEnd");
    }

    private void TobiiDataSepManage(string msg)
    {
        if (ep_pm != null)
            ep_pm.TobiiDataSepManage(msg);
    }

    // 取得したデバイス名を送りつける
    private void EyeTrackerDeviceName(string name)
    {
        if (ep_pm != null)
            ep_pm.EyeTrackerDeviceName(name);
    }
}
