/*
 * A chat text bubble. buildData records the text and time, picks the left or right cell type and
 * can schedule a notification; initFromData displays the stored fields.
 */
using DL;
using UnityEngine;
using UnityEngine.UI;

public class TextBox : TableViewCell
{
    public Text text;
    public Text timeText;

    static string timeTextStr(System.DateTime date)
    {
        string m = date.Minute > 9 ? date.Minute.ToString() : "0" + date.Minute.ToString();
        string s = date.Second > 9 ? date.Second.ToString() : "0" + date.Second.ToString();
        
        return date.Hour.ToString() + ":" + m + ":" + s;
    }

    public void initFromData(Json data)
    {
        // Backslashes are removed only for display; the stored text keeps them.
        text.text = data["text"].str.Replace("\\", string.Empty);   
        timeText.text = data["time_text"].str;
    }

    public static Json buildData(System.DateTime time, System.TimeSpan span, string str, bool isLeft, int messageIdx, bool notify)
    {
        Json result = new Json();
        // The type string selects the left or right variant of the cell.
        result.AddField("type", isLeft ? "TextBoxLeft":"TextBoxRight");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("text", str);
        result.AddField("time_text", timeTextStr(time.Add(span)));

        if (notify)
        {
            // The notification fires at the same time that is displayed (time plus span), with
            // backslashes stripped from the text.
            Singleton<NotificationManager>.Instance.sendNotification(
                time.Add(span),
                str.Replace("\\", string.Empty));
        }

        return result;
    }
}
