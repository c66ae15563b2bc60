using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a dropdown item's last child Image by a digit taken from the GameObject's name.
/// </summary>
public class GazeTraceDropdownITem : MonoBehaviour
{
    static Color[] eight_colors = {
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

    // Start is called before the first frame update
    void Start()
    {
        //色変更
        Debug.Log("item name:" + gameObject.name.Split('m')[1].Substring(1, 1));
        // Takes the character just after the first character following the first 'm'; the name
        // must have this form, or Parse or Substring throws.
        int num = int.Parse(gameObject.name.Split('m')[1].Substring(1, 1));
        Image[] obj = GetComponentsInChildren<Image>();
        Debug.Log("item image length: " + obj.Length.ToString());
        // The last Image in the children is taken as the swatch; the order must match the
        // dropdown's colour list.
        obj[obj.Length - 1].color = eight_colors[num];

    }
}
