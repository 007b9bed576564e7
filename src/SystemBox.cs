/*
 * A system line in the chat, such as going online or offline, a win, a lost connection, the end of
 * a call or a new day. Each build method writes a Json with localized text from the controller's
 * texts and a color code string. initFromData maps the code to a label color; codes 0 and 3 also
 * set the view's network status to the online or offline text. The label is the Text on the same
 * object, looked up once on first use.
 */
using System.Globalization;
using DL;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RequireComponent ensures the label getter finds a Text.
/// </summary>
[RequireComponent(typeof (Text))]
public class SystemBox : TableViewCell
{
    private Text _label;

    void Start()
    {
    }
	
	void Update()
    {
	}

    public Text label
    {
        get
        {
            // Looked up on first access and cached after that.
            if (_label == null)
            {
                _label = GetComponent<Text>();
            }

            return _label;
        }
    }

    static string timeTextStr(System.DateTime date)
    {
        string m = date.Minute > 9 ? date.Minute.ToString() : "0" + date.Minute.ToString();
        string s = date.Second > 9 ? date.Second.ToString() : "0" + date.Second.ToString();

        return date.Hour.ToString() + ":" + m + ":" + s;
    }

    static string globalTime(System.DateTime date)
    {
        // The culture name comes from the texts entry "local_time", so month names follow that
        // culture. new CultureInfo throws on an unknown name.
        var culture = new CultureInfo(CoreGameController.Instance.texts["local_time"].str);

        // Gives a two-digit day, the full month name and a four-digit year.
        return date.ToString("dd MMMM yyyy", culture);
    }

    public void initFromData(Json data)
    {
        // "0" is white and sets status online, "1" green, "2" red, "3" white and sets status
        // offline, "4" white. Any other code leaves the current color unchanged.
        if (data["color"].str == "0")
        {
            label.color = Color.white;
            CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["online"].str;
        }
        else if (data["color"].str == "1")
        {
            label.color = Color.green;
        }
        else if (data["color"].str == "2")
        {
            label.color = Color.red;
        }
        else if (data["color"].str == "3")
        {
            label.color = Color.white;
            CoreGameController.Instance.view.netStatus.text = CoreGameController.Instance.texts["offline"].str;
        }
        else if (data["color"].str == "4")
        {
            label.color = Color.white;           
        }
        
        // The text is set whatever the color code.
        label.text = data["text"].str;
    }
    
    public static Json buildOnlineData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", CoreGameController.Instance.texts["online_msg"].str);
        result.AddField("color", "0");

        return result;
    }

    public static Json buildOfflineData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", CoreGameController.Instance.texts["offline_msg"].str);
        result.AddField("color", "3");

        return result;
    }

    public static Json buildCallEndData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", CoreGameController.Instance.texts["call_end_msg"].str);
        result.AddField("color", "4");
        // Only call-end data carries is_end_call.
        result.AddField("is_end_call", true);

        return result;
    }

    public static Json buildWINData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", CoreGameController.Instance.texts["win_msg"].str);
        result.AddField("color", "1");

        return result;
    }
    
    public static Json buildLOSTData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", CoreGameController.Instance.texts["connection_lost"].str);
        result.AddField("color", "2");

        return result;
    }

    public static Json buildNewDayData(System.DateTime time, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "SystemBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        // A new-day line uses code 4, with the culture-formatted date as its text.
        result.AddField("text", globalTime(time));
        result.AddField("color", "4");

        return result;
    }
}
