/*
 * Keeps one user's profile fields, level, item request and saved rewards, and turns a loaded
 * texture into the profile sprite before notifying listeners.
 */
using UnityEngine;

using System.Collections.Generic;

public class UserInfo
{
    public string id = string.Empty;
    public string name = string.Empty;
    public string first_name = string.Empty;
    public string last_name = string.Empty;
    
    public string picUrl = string.Empty;
	public string fbID = string.Empty;

    public Sprite picture;

    public int level = 1;

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event System.Action<UserInfo> OnProfileImageLoaded = (a) => { };

    public Dictionary<string, string> selectedRoomRewards;

    public int currentNumberHouse = 0;

    public ItemRequest itemRequest = new ItemRequest();
    public List<SaveReward> saveReward = new List<SaveReward>();

    public void LoadProfilePicture()
    {
    }

    public void OnPictureLoaded(Texture2D image)
    {
        if(this == null)
            return;

        // The sprite covers the whole texture, with its pivot at the centre.
        picture = Sprite.Create(image,
            new Rect(0, 0, image.width, image.height),
            new Vector2(0.5f, 0.5f));



		OnProfileImageLoaded(this);
    }
}
