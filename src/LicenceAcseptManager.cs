/*
 * Shows a licence canvas until the user accepts, and records the answer in a text file in the
 * streaming-assets folder. Awake first wires both buttons and then reads the file. The canvas
 * stays hidden only when the file's first line reads OK; a missing file or any other first line
 * shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

using BayatGames.SaveGameFree;

public class LicenceAcseptManager : MonoBehaviour
{
    const string LicenceAcceptName = "LicenceAccept" ;
    static string LicencePath = Application.streamingAssetsPath + "\\" + LicenceAcceptName + ".txt";

    [SerializeField] Canvas LicenceCanvas;
    [SerializeField] Button Y_Btn;
    [SerializeField] Button N_Btn;
    [SerializeField] AudioSource selectSE;

    private void Awake()
    {
        // Accepting overwrites the file with OK, followed by the date, the user and machine names,
        // and system details, and then hides the canvas.
        Y_Btn.onClick.AddListener(() =>
        {

            //改ざん防止のための情報
            StreamWriter sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("OK");

            //ユーザー情報を獲得して保存（保存できる情報は下記のもの）
            //接続開始日時、ユーザー名、OS、CPU情報GPU名、GPUで使用してるAPI、メモリ容量
            sw.WriteLine("Date:" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
            sw.WriteLine("UserName:" + System.Environment.UserName);
            sw.WriteLine("Host:" + System.Environment.MachineName);
            sw.WriteLine("OS:" + SystemInfo.operatingSystem.ToString());
            sw.WriteLine("CPU:" + SystemInfo.processorType.ToString());
            sw.WriteLine("GPU:" + SystemInfo.graphicsDeviceName.ToString());
            sw.WriteLine("GPU_API:" + SystemInfo.graphicsDeviceType.ToString());
            sw.WriteLine("Memory:" + SystemInfo.systemMemorySize.ToString() + "MB");

            sw.Close();

            LicenceCanvas.enabled = false;
            selectSE.Play();
        });

        // Declining overwrites the file with No, so the canvas appears again at the next launch,
        // and then quits the application.
        N_Btn.onClick.AddListener(() =>
        {
            //拒否
            StreamWriter sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("No");
            sw.Close();
            //強制終了
            Application.Quit();
            selectSE.Play();
        });

        if (File.Exists(LicencePath))
        {
            //既に実施してあるかの確認
            StreamReader sr = new StreamReader(LicencePath);
            string firstLine = sr.ReadLine();
            sr.Close();
            if(firstLine != "OK")
            {
                //まだ未承認のとき
                LicenceCanvas.enabled = true;
            }
            else
            {
                //承認済みのとき
                LicenceCanvas.enabled = false;
            }
        }
        else
        {
            //ライセンス承認案内表示
            LicenceCanvas.enabled = true;
        }
    }
}
