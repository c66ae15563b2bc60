using BayatGames.SaveGameFree;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// EP内でのキーコンフィグ管理
/// </summary>
public class EP_KeyConfig : MonoBehaviour
{
    /// <summary>
    /// Save key for the sync setting; the I key saves it and Start reads it.
    /// </summary>
    private const string IntractionKey = "intractionFlagKey";

    [SerializeField]
    private AudioSource selectSE;
    [SerializeField]
    private Button exitBtn;
    [SerializeField]
    private Button backBtn;
    [SerializeField]
    private Button gazeBtn;
    [SerializeField]
    private Button shortcutMenuButton;
    [SerializeField]
    private GameObject InteractionObj;
    /// <summary>
    /// Filled in Start from InteractionObj's children, so Update depends on Start having run.
    /// </summary>
    private TextMeshProUGUI interaction_Text;
    private Coroutine interactionChangeCoroutine;

    // VR視点の相互交流flag
    public static bool IntractionFlag = false;

    void Start()
    {
        // 終了ボタン
        exitBtn.onClick.AddListener(() =>
        {
            Application.Quit();
            selectSE.Play( );
        });

        // タイトルに戻るボタン
        backBtn.onClick.AddListener( ( ) =>
        {
            SceneManager.LoadSceneAsync( 0 );
            selectSE.Play( );
        } );

        // 視線ボタン
        gazeBtn.onClick.AddListener(() =>
        {
            selectSE.Play( );
        });

        interaction_Text = InteractionObj.GetComponentInChildren<TextMeshProUGUI>();
        // A missing key yields false, so a first start shows the WordManage(7) label.
        IntractionFlag = SaveGame.Load( IntractionKey, false );
        if ( IntractionFlag  )
        {
            // WordManage(5) is joined with WordManage(6) when the flag is true and WordManage(7)
            // when false; Update repeats this pairing, so the two must change together.
            interaction_Text.text = TranslateScript.WordManage( 5 ) + " : " + TranslateScript.WordManage( 6 );
        }
        else
        {
            interaction_Text.text = TranslateScript.WordManage( 5 ) + " : " + TranslateScript.WordManage( 7 );
        }
        interactionChangeCoroutine = StartCoroutine( InteractionChangeCoroutine( ) );
    }

    /// <summary>
    /// Each key is checked on its own, so several keys pressed in one frame all take effect.
    /// </summary>
    void Update( )
    {
        // Escキーで->タイトルに戻る
        if ( Input.GetKeyDown( KeyCode.Escape ) )
        {
            SceneManager.LoadSceneAsync( 0 );
        }

        // bキーで-> BGMのミュート/ミュート解除処理
        if ( Input.GetKeyDown(KeyCode.B) )
        {
            // The mute coroutine runs on this MonoBehaviour, so it ends if this object is disabled
            // or destroyed.
            StartCoroutine(BGM_SE_MuteManagement.MuteStateChange( ) );
        }

        // gキーで->視線ボタン
        if (Input.GetKeyDown(KeyCode.G))
        {
            // 視線から発生する線を表示/非表示させる処理をする
            selectSE.Play( );
            FindObjectOfType<GazeLinkLine_Create>( ).gazeLinkLineBoolReset( );
        }

        // mキーで-> コントローラーモードのカーソル移動可否の処理
        if (Input.GetKeyDown(KeyCode.M))
        {
            selectSE.Play( );
            // MACのコントローラー使用時のカーソル表示/非表示
            if (Cursor.visible)
            {
                // Flips cursor visibility on each M press.
                Cursor.visible = false;
            }
            else
            {
                Cursor.visible = true;
            }
        }

        // pキーで->shortcutMenuButton
        if ( Input.GetKeyDown( KeyCode.P ) )
        {
            // Runs the button's click listeners as if it had been clicked.
            shortcutMenuButton.onClick.Invoke( );
        }

        // iキーで->相手の視点の同期させる処理
        if ( Input.GetKeyDown( KeyCode.I ) )
        {

            // The new value is saved for the next start.
            IntractionFlag = !IntractionFlag;
            SaveGame.Save( IntractionKey, IntractionFlag );
            if ( IntractionFlag )
            {
                interaction_Text.text = TranslateScript.WordManage( 5 ) + " : " + TranslateScript.WordManage( 6 );
            }
            else
            {
                interaction_Text.text = TranslateScript.WordManage( 5 ) + " : " + TranslateScript.WordManage( 7 );
            }
            // The running coroutine is stopped first, so the label stays two seconds after the
            // latest press.
            StopCoroutine( interactionChangeCoroutine );
            interactionChangeCoroutine = StartCoroutine( InteractionChangeCoroutine( ) );
        }
    }

    /// <summary>
    /// 相互視点のON/OFF切り替えコルーチン
    /// </summary>
    /// <returns></returns>
    IEnumerator InteractionChangeCoroutine( )
    {
        InteractionObj.SetActive( true );
        // WaitForSeconds uses scaled time, so a time scale of zero keeps the label shown.
        yield return new WaitForSeconds( 2 );
        InteractionObj.SetActive( false );
    }
}
