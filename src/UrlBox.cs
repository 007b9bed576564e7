/*
 * A chat cell showing a link. buildData stores the link with its time and can schedule a
 * notification; initFromData displays it, and openURL opens the displayed text.
 */
using DL;
using UnityEngine;
using UnityEngine.UI;

public class UrlBox : TableViewCell
{
    public Text text;
    public Text timeText;

	void Start ()
    {
	
	}

    static string timeTextStr(System.DateTime date)
    {
        string m = date.Minute > 9 ? date.Minute.ToString() : "0" + date.Minute.ToString();
        string s = date.Second > 9 ? date.Second.ToString() : "0" + date.Second.ToString();
        
        return date.Hour.ToString() + ":" + m + ":" + s;
    }

    public void initFromData(Json data)
    {
        // Backslashes are stripped here, and openURL later reads this stripped text.
        text.text = data["text"].str.Replace("\\", string.Empty);
        timeText.text = data["time_text"].str;
    }

    public static Json buildData(System.DateTime time, System.TimeSpan span, string url, int messageIdx, bool notify)
    {
        Json result = new Json();
        result.AddField("type", "UrlBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", url);
        result.AddField("time_text", timeTextStr(time.Add(span)));

        if (notify)
            Singleton<NotificationManager>.Instance.sendNotification(time.Add(span), url.Replace("\\", string.Empty));

        return result;
    }

    public void openURL()
    {
        // Opens the label text, meaning the stored url with its backslashes removed.
        Application.OpenURL(text.text);
    }
}
