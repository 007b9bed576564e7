/*
 * A chat cell for an image message. initFromData shows a black placeholder, then loads a preview
 * texture; only after the preview arrives does it load the full texture used for fullscreen.
 * showCallback opens the view's fullscreen image with that sprite, and buildData writes the Json
 * that initFromData reads back.
 */
using DL;
using UnityEngine;
using UnityEngine.UI;

public class ImageBox : TableViewCell
{
    public Image imageButton;
    /// <summary>
    /// Built from the main texture, it stays null until the second load completes, so showCallback
    /// before then shows no sprite.
    /// </summary>
    private Sprite fullscreenSprite;
    private Json loadingData;
    public Text timeText;

    void Start ()
    {
	
	}
	
	void Update ()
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
        timeText.text = data["time_text"].str;
        fullscreenSprite = null;
        imageButton.sprite = null;
        // A black tint marks the placeholder until the preview arrives and sets it to white.
        imageButton.color = Color.black;
        loadingData = data;

        // A reused cell ignores loads that were started for its previous message.
        NetworkConnection.Instance.LoadTexture(data["preview_texture_path"].str,
            (Texture2D tex2dPrev) =>
            {
                if (loadingData != data)
                    return;
                // The sprite covers the whole texture, with its pivot centered and 150 pixels per
                // unit.
                imageButton.sprite = Sprite.Create(tex2dPrev, new Rect(0, 0, tex2dPrev.width, tex2dPrev.height), new Vector2(0.5f, 0.5f), 150.0f);
                imageButton.color = Color.white;

                // Nested so the full image is requested only after the preview has arrived, and
                // only if the cell still holds this message.
                NetworkConnection.Instance.LoadTexture(data["main_texture_path"].str,
                    (Texture2D tex2d) =>
                    {
                        if (loadingData != data)
                            return;
                        fullscreenSprite = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f), 150.0f);
                    });
            });
    }

    public static Json buildData(System.DateTime time, System.TimeSpan span, string filePath, string filePathPrev, int messageIdx)
    {
        Json result = new Json();
        result.AddField("type", "ImageBox");
        result.AddField("time", time.ToFileTime().ToString());
        result.AddField("message_index", messageIdx);
        result.AddField("main_texture_path", filePath);
        result.AddField("preview_texture_path", filePathPrev);
        result.AddField("time_text", timeTextStr(time.Add(span)));

        return result;
    }
    
    public void showCallback()
    {
        // The fullscreen image's parent is activated first; preserveAspect keeps the image's
        // proportions.
        CoreGameController.Instance.view.fullscreenImage.transform.parent.gameObject.SetActive(true);
        CoreGameController.Instance.view.fullscreenImage.sprite = fullscreenSprite;
        CoreGameController.Instance.view.fullscreenImage.type = Image.Type.Simple;
        CoreGameController.Instance.view.fullscreenImage.preserveAspect = true;
    }
}
