using DL;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat cell for video; filePath is never set in this class, so it stays empty.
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
    }

    public static Json buildData()
    {
        Json result = new Json();
        // Only the type is saved, with no time or message index.
        result.AddField("type", "VideoBox");
        
        return result;
    }

    public void playCallback()
    {
        Handheld.PlayFullScreenMovie(filePath, Color.black, FullScreenMovieControlMode.CancelOnInput);
    }
}
