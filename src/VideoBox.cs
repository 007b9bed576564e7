using DL;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat cell for video; its play button plays the file saved in its data.
/// </summary>
public class VideoBox : TableViewCell
{
    public Button playButton;
    private string filePath = string.Empty;
    
	void Start ()
    {
	
	}
	
	void Update ()
    {
	
	}

    public void initFromData(Json data)
    {
        filePath = data["file_path"].str;
    }

    public static Json buildData(string filePath)
    {
        Json result = new Json();
        // Only the type and the file are saved, with no time or message index.
        result.AddField("type", "VideoBox");
        result.AddField("file_path", filePath);
        
        return result;
    }

    public void playCallback()
    {
        Handheld.PlayFullScreenMovie(filePath, Color.black, FullScreenMovieControlMode.CancelOnInput);
    }
}
