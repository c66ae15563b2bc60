/*
 * Runs the title screen: it wires the start, exit and option controls, handles keyboard shortcuts,
 * and keeps the start button disabled until an eye-tracker name is reported. The gaze-trail
 * options are loaded from SaveGame into sliders and a dropdown. Each change handler writes its
 * value to one of the public static fields, saves it, and restarts the scene's GazeLinkLine_Create
 * so that it rereads those statics. The static fields carry the settings across to the trail
 * drawer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;

public class TitleManager : MonoBehaviour
{
    //色変更
    public static float GazeTrace_Time;
    public static bool GazeTrace_Flag;
    public static Color GazeTrace_Color;
    public static float GazeTrace_Width;

    //UI
    [SerializeField] AudioSource selectSE;
    [SerializeField] Button startButton;
    [SerializeField] Button exitButton;
    [SerializeField] Button gazeButton;
    [SerializeField] Button shortcutMenuButton;
    [SerializeField] TextMeshProUGUI eyeTrackerName;

    //option
    [SerializeField] Button[] OptionTab_Button;
    [SerializeField] GameObject[] OptionTab_Panel;
    [SerializeField] Button defalt_Button;
    [SerializeField] GameObject defalt_dialog_Panel;

    //option gaze
    [SerializeField] TMP_Dropdown gazeTraceColor_Dropdown;

    [SerializeField] Slider gazeTraceTime_Slider;
    [SerializeField] Button[] gazeTraceTime_Btn;
    [SerializeField] TextMeshProUGUI gazeTraceTime_Text;
    [SerializeField] Slider gazeTraceWidth_Slider;
    [SerializeField] Button[] gazeTraceWidth_Btn;
    [SerializeField] TextMeshProUGUI gazeTraceWidth_Text;
    [SerializeField] Slider gazeTraceEnable_Slider;

    [SerializeField] Sprite spriteImage;



    // Start is called before the first frame update
    void Start()
    {
        //スタートボタンを押すと次のシーンに遷移
        startButton.onClick.AddListener(() =>
        {
            SceneManager.LoadScene(1);
            selectSE.Play();
        });

        //終了ボタンを押すとゲーム終了
        exitButton.onClick.AddListener(() =>
        {
            Application.Quit();
            selectSE.Play();
        });

        //視線ボタンを押したら
        gazeButton.onClick.AddListener(() =>
        {
            selectSE.Play();
        });

        //視線option タブボタンの処理
        TabButton_Init();
        DefaltButton_Init();
        GazeTrace_Init();
        // TobiiTrackerConnectCheck enables it once a tracker name appears.
        startButton.interactable = false;
        StartCoroutine(TobiiTrackerConnectCheck());
    }

    // Update is called once per frame
    void Update()
    {
        //Escキーを押すとゲーム終了
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();

        }
        //Bキーを押すとBGMのミュートを調整できるようになる
        if (Input.GetKeyDown(KeyCode.B))
        {
            // Starts the mute-toggle coroutine of BGM_SE_MuteManagement.
            StartCoroutine(BGM_SE_MuteManagement.MuteStateChange());
        }

        //Gキーで視線軌跡を有効にできるようにする
        if (Input.GetKeyDown(KeyCode.G))
        {
            selectSE.Play();
            // Goes through the enable slider, so its change handler updates GazeTrace_Flag and
            // resets the trail.
            GazeTraceEnbleSlider_Change();
        }

        //マウス操作モード
        if (Input.GetKeyDown(KeyCode.M))
        {
            selectSE.Play();
            if (Cursor.visible == true)
            {
                Cursor.visible = false;
            }
            else
            {
                Cursor.visible = true;
            }

        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Reuses the shortcut menu button's click handlers, so the key acts like a click.
            shortcutMenuButton.onClick.Invoke();
        }

    }

    /// <summary>
    /// Polls once per frame, at end of frame, showing placeholder text until
    /// Exe_Awake.EyeTrackerDeviceName returns a non-empty name. It then shows that name, enables
    /// the start button and stops.
    /// </summary>
    IEnumerator TobiiTrackerConnectCheck()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            if (Exe_Awake.EyeTrackerDeviceName() != "")
            {
                eyeTrackerName.text = Exe_Awake.EyeTrackerDeviceName();
                startButton.interactable = true;
                break;
            }
            else
            {
                eyeTrackerName.text = "No EyeTracker.";
            }
        }
    }

    void TabButton_Init()
    {
        Color on_color = new Color(0, 0, 0);
        Color off_color = new Color(0.75f, 0.75f, 0.75f);
        for (int i = 0; i < OptionTab_Button.Length; i++)
        {
            // A copy of i, so each closure keeps its own tab index instead of the shared loop
            // variable.
            int k = i;
            OptionTab_Button[i].onClick.AddListener(() => {
                // Loops over the panels and indexes the buttons with the same j, so the button
                // array needs at least as many entries as the panel array.
                for (int j = 0; j < OptionTab_Panel.Length; j++)
                {

                    if (j == k)
                    {
                        OptionTab_Button[j].GetComponent<Image>().color = on_color;
                        OptionTab_Panel[j].SetActive(true);
                    }
                    else
                    {
                        OptionTab_Button[j].GetComponent<Image>().color = off_color;
                        OptionTab_Panel[j].SetActive(false);
                    }
                }
                Debug.Log("_k:" + k.ToString());
                selectSE.Play();
            });
        }

        // Panel 1, the second tab, is selected on entry.
        int SelectPanelNum = 1;
        for (int j = 0; j < OptionTab_Panel.Length; j++)
        {

            if (j == SelectPanelNum)
            {
                OptionTab_Button[j].GetComponent<Image>().color = on_color;
                OptionTab_Panel[j].SetActive(true);
            }
            else
            {
                OptionTab_Button[j].GetComponent<Image>().color = off_color;
                OptionTab_Panel[j].SetActive(false);
            }
        }
    }

    void DefaltButton_Init()
    {
        defalt_Button.onClick.AddListener(() => {
            defalt_dialog_Panel.SetActive(true);
            selectSE.Play();
        });

        // Takes the first two Button components found under the dialog; both of them only close
        // it.
        Button[] dialogButton = defalt_dialog_Panel.GetComponentsInChildren<Button>();

        dialogButton[0].onClick.AddListener(() => {
            defalt_dialog_Panel.SetActive(false);
            selectSE.Play();
        });
        dialogButton[1].onClick.AddListener(() => {
            defalt_dialog_Panel.SetActive(false);
            selectSE.Play();
        });
    }

    /// <summary>
    /// Order matters here. Each listener is attached before its control's saved value is assigned,
    /// so an assignment that changes a value runs the handler and sets the matching static.
    /// Assigning a value equal to the current one fires nothing, which is why the statics and
    /// labels are also set directly at the end.
    /// </summary>
    void GazeTrace_Init()
    {
        //保存用キー
        string gazeTraceEnableKey = "gazeTraceEnable_Key";

        string timeKey = "gazeTraceTime_Key";
        string widthKey = "gazeTraceWidth_Key";
        string colorKey = "gazeTraceColor_Key";

        string[] gazeTraceColor_Dropdown_Text = {
            "Black",
            "Red",
            "Yellow",
            "Magenta",
            "Green",
            "Cyan",
            "Blue",
            "White"
        };
        // Indexed by the dropdown value, and kept parallel to the names above.
        Color[] color = {
            //0.0f ~ 1.0f
            new Color( 0.0f , 0.0f , 0.0f  ) ,		//  0:Black
            new Color( 1.0f , 0.0f , 0.0f  ) ,		//  1:Red
            new Color( 1.0f , 1.0f , 0.0f  ) ,		//  2:Yellow
            new Color( 1.0f , 0.0f , 1.0f  ) ,		//  3:Magenta
            new Color( 0.0f , 1.0f , 0.0f  ) ,		//  4:Green
            new Color( 0.0f , 1.0f , 1.0f  ) ,		//  5:Cyan
            new Color( 0.0f , 0.0f , 1.0f  ) ,		//  6:Blue
            new Color( 1.0f , 1.0f , 1.0f  ) ,		//  7:White
        };

        EnableSlider_Management enableSlider_Management = gazeTraceEnable_Slider.GetComponent<EnableSlider_Management>();
        gazeTraceEnable_Slider.onValueChanged.AddListener((float value) =>
        {
            // On the 0 to 1 slider, 0 means off and 1 means on.
            if (gazeTraceEnable_Slider.value == 0)
            {
                GazeTrace_Flag = false;
            }
            else
            {
                GazeTrace_Flag = true;
            }
            Debug.Log("GazeTraace_Flag::" + GazeTrace_Flag.ToString());
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });
        // Loads the stored 0/1 through the component. Because the listener is already attached, a
        // stored 1 on a slider at 0 sets GazeTrace_Flag to true, while a stored 0 on a slider at 0
        // leaves the flag unchanged.
        enableSlider_Management.Slider_Init(gazeTraceEnableKey);


        // Trail lifetime runs from 1 to 10 seconds. The ±1 buttons cannot push it past these
        // limits, because the slider clamps assigned values.
        gazeTraceTime_Slider.minValue = 1f;
        gazeTraceTime_Slider.maxValue = 10f;
        gazeTraceTime_Slider.onValueChanged.AddListener((float value) =>
        {
            GazeTrace_Time = gazeTraceTime_Slider.value;
            gazeTraceTime_Text.text = GazeTrace_Time.ToString() + "s";
            BayatGames.SaveGameFree.SaveGame.Save(timeKey, gazeTraceTime_Slider.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });
        gazeTraceTime_Btn[0].onClick.AddListener(() =>
        {
            gazeTraceTime_Slider.value -= 1;
            selectSE.Play();
        });
        gazeTraceTime_Btn[1].onClick.AddListener(() =>
        {
            gazeTraceTime_Slider.value += 1;
            selectSE.Play();
        });

        // Line width runs from 1 to 20 pixels and is clamped the same way.
        gazeTraceWidth_Slider.minValue = 1f;
        gazeTraceWidth_Slider.maxValue = 20f;
        gazeTraceWidth_Slider.onValueChanged.AddListener((float value) =>
        {
            GazeTrace_Width = gazeTraceWidth_Slider.value;
            BayatGames.SaveGameFree.SaveGame.Save(widthKey, gazeTraceWidth_Slider.value);
            gazeTraceWidth_Text.text = GazeTrace_Width.ToString() + "px";
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });
        gazeTraceWidth_Btn[0].onClick.AddListener(() =>
        {
            gazeTraceWidth_Slider.value -= 1;
            selectSE.Play();
        });
        gazeTraceWidth_Btn[1].onClick.AddListener(() =>
        {
            gazeTraceWidth_Slider.value += 1;
            selectSE.Play();
        });

        // Rebuilds the options from the eight names, each with the same sprite, so option index i
        // matches color[i].
        gazeTraceColor_Dropdown.ClearOptions();
        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < gazeTraceColor_Dropdown_Text.Length; i++)
        {
            dropdownOptions.Add(new TMP_Dropdown.OptionData(gazeTraceColor_Dropdown_Text[i], spriteImage));
        }
        gazeTraceColor_Dropdown.AddOptions(dropdownOptions);
        gazeTraceColor_Dropdown.onValueChanged.AddListener((int value) =>
        {
            GazeTrace_Color = color[gazeTraceColor_Dropdown.value];
            BayatGames.SaveGameFree.SaveGame.Save(colorKey, gazeTraceColor_Dropdown.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
            gazeTraceColor_Dropdown.captionImage.color = color[gazeTraceColor_Dropdown.value];
        });

        //保存データの反映
        gazeTraceEnable_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<int>(gazeTraceEnableKey, 0);
        gazeTraceTime_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<float>(timeKey, 3);
        gazeTraceWidth_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<float>(widthKey, 5);
        // If the saved value equals the dropdown's current value, no change event fires, so the
        // trail and caption colours are also set below.
        gazeTraceColor_Dropdown.value = BayatGames.SaveGameFree.SaveGame.Load<int>(colorKey, 0);
        GazeTrace_Color = color[gazeTraceColor_Dropdown.value];
        gazeTraceColor_Dropdown.captionImage.color = color[gazeTraceColor_Dropdown.value];

        // Covers values that raised no change event, for example a saved time of 3 on a slider
        // already at 3.
        GazeTrace_Time = gazeTraceTime_Slider.value;
        GazeTrace_Width = gazeTraceWidth_Slider.value;
        gazeTraceTime_Text.text = GazeTrace_Time.ToString() + "s";
        gazeTraceWidth_Text.text = GazeTrace_Width.ToString() + "px";
    }

    /// <summary>
    /// Assigning the new value fires the enable slider's change handler, which sets GazeTrace_Flag
    /// and restarts the trail.
    /// </summary>
    public void GazeTraceEnbleSlider_Change()
    {
        if (gazeTraceEnable_Slider.value == 0)
        {
            gazeTraceEnable_Slider.value = 1;
        }
        else
        {
            gazeTraceEnable_Slider.value = 0;
        }
        Debug.Log("gazeTraceEnable_Slider.value::" + gazeTraceEnable_Slider.value.ToString());
    }
}
