/*
 * Implements a popup for finding another player by username and following or unfollowing them. A
 * search trims and checks the typed name, then asks an authenticated client for the user. On
 * success it starts a profile-picture download and a follow-status query, and shows the friend
 * panel once that status arrives. The follow button then toggles the state through the same kind
 * of client. Update polls whichever client and downloader were created last, and grows the
 * background on the first search.
 */
using System.Collections.Generic;
using System.Linq;
using Drasania.Net;
using static Drasania.Net.Client;
using UnityEngine;

public class FindFriend : Popup
{
    private enum Node
    {
        None,
        Working,
        Friend,
        Error
    }
    public System.Action onClickClose;

    /// <summary>
    /// These bounds feed the input's character limit, ValidateString and the wording of the
    /// invalid-username alert.
    /// </summary>
    private static readonly int minLength = 3;
    private static readonly int maxLength = 15;
    /// <summary>
    /// Only lowercase letters are listed, which is enough because ValidateString lowercases its
    /// input before checking.
    /// </summary>
    private static readonly string validUsernamesChars = "abcdefghijklmnopqrstuvwxyz-_0123456789";

    [SerializeField]
    private UIInput inputField = null;
    [SerializeField]
    private GameObject searchNode = null;
    [SerializeField]
    private GameObject workingNode = null;
    [SerializeField]
    private GameObject friendNode = null;
    [SerializeField]
    private GameObject errorNode = null;
    [SerializeField]
    private UILabel errorLabel = null;
    [SerializeField]
    private UISprite bgSprite = null;
    [SerializeField]
    private UIButton followButton = null;
    [SerializeField]
    private UILabel followButtonLabel = null;
    [SerializeField]
    private UILabel usernameLabel = null;
    [SerializeField]
    private UISprite imageSprite = null;
    [SerializeField]
    private GameObject followSpinner = null;
    [SerializeField]
    private GameObject imageSpinner = null;
    [SerializeField]
    private UIPanel workingPanel = null;

    /// <summary>
    /// Set to false by the first search that passes validation, so the background grows only once.
    /// </summary>
    private bool isFirstSearch = true;
    /// <summary>
    /// Collapsed background height; fullHeight is read from the sprite's designed height in Awake.
    /// </summary>
    private int smallHeight = 250;
    private int fullHeight;
    private bool isAnimatingBackground = false;
    /// <summary>
    /// Animation progress from 0 to 1; it is never reset, so the growth plays a single time.
    /// </summary>
    private float tAnim = 0.0f;

    private ProfilePictureDownloader profilePictureDownloader = null;
    private AuthenticatedClient client = null;
    private bool isFollowed = false;
    private string userId = null;

    private void Awake()
    {
        inputField.characterLimit = maxLength;
        inputField.label.color = Color.white;
        ShowNode(Node.None);
        // The designed height must be captured before it is overwritten with smallHeight, or the
        // animation would have nothing to grow towards.
        fullHeight = bgSprite.height;
        bgSprite.height = smallHeight;
    }

    /// <summary>
    /// Node.None hides all three result nodes; searchNode is not touched here.
    /// </summary>
    private void ShowNode(Node node)
    {
        workingNode.SetActive(node == Node.Working);
        friendNode.SetActive(node == Node.Friend);
        errorNode.SetActive(node == Node.Error);
    }

    private void OnClickCancel()
    {
        DoBack();
        onClickClose?.Invoke();
    }

    private void OnClickSearch()
    {
        // Surrounding spaces are trimmed before validation, so " bob " is checked and searched as
        // "bob".
        string username = inputField.value.Trim();

        if (!ValidateString(username, validUsernamesChars))
        {
            Alert.Show("Invalid username", string.Format("Enter a username between {0}-{1} characters long that only includes the letters a-z, numbers, dashes, and underscores.", minLength, maxLength), Alert.Type.Ok);
            return;
        }

        // A name that fails validation returns above, so it never triggers the animation or uses
        // up the first search.
        if (isFirstSearch)
        {
            isAnimatingBackground = true;
        }

        ShowNode(Node.Working);
        isFollowed = false;

        // Each search replaces the client field, so Update polls only the most recent request.
        client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
        client.GetUser(null, username, delegate (UserData userdata)
        {
            // The picture download starts alongside the follow-status query instead of waiting for
            // it.
            GetPicture(userdata.facebookId, userdata.twitterId);

            client.IsFollowing(delegate (Dictionary<string, bool> following)
            {
                ShowNode(Node.Friend);
                usernameLabel.text = userdata.username;
                followButton.gameObject.SetActive(true);
                followSpinner.SetActive(false);
                // Only the first dictionary entry is read, as the status for the single id
                // queried; an empty dictionary makes First throw.
                isFollowed = following.First().Value;
                followButtonLabel.text = isFollowed ? "Unfollow" : "Follow";
                // userId is stored only here, so following is possible only after a lookup has
                // fully succeeded.
                userId = userdata.userId;

            }, delegate (ResponseStatus status, string msg)
            {
                ShowNode(Node.Error);
                errorLabel.text = msg;
            }, userdata.userId);
        }, delegate (ResponseStatus status, string msg)
        {
            ShowNode(Node.Error);
            errorLabel.text = msg;
        });

        isFirstSearch = false;
    }

    private void OnClickFollow()
    {
        // The button stays hidden behind the spinner until a callback restores it; every success
        // and failure branch below does so.
        followSpinner.SetActive(true);
        followButton.gameObject.SetActive(false);

        client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
        if (isFollowed)
        {
            client.SetUnfollowed(userId, delegate ()
            {
                isFollowed = false;
                followButtonLabel.text = "Follow";
                followSpinner.SetActive(false);
                followButton.gameObject.SetActive(true);

            }, delegate (ResponseStatus status, string msg)
            {
                Alert.ShowError("Failed", msg);
                followSpinner.SetActive(false);
                followButton.gameObject.SetActive(true);
            });
        }
        else
        {
            client.SetFollowing(delegate (List<AuthenticatedClient.ProcessedUser> processedUsers)
            {
                // The state flips to followed only when the reply lists this userId; otherwise the
                // button returns with its state unchanged.
                if (processedUsers.Any(pu => pu.userId == userId))
                {
                    isFollowed = true;
                    followButtonLabel.text = "Unfollow";
                    followSpinner.SetActive(false);
                    followButton.gameObject.SetActive(true);
                }
                else
                {
                    followSpinner.SetActive(false);
                    followButton.gameObject.SetActive(true);
                }

            }, delegate (ResponseStatus status, string msg)
            {
                Alert.ShowError("Failed", msg);
                followSpinner.SetActive(false);
                followButton.gameObject.SetActive(true);
            }, userId);
        }

    }

    private void GetPicture(string facebookId, string twitterId)
    {
        imageSpinner.SetActive(true);
        imageSprite.enabled = false;

        // A new downloader replaces any earlier one, so only the latest download is polled.
        profilePictureDownloader = new ProfilePictureDownloader();
        profilePictureDownloader.Download(facebookId, twitterId, delegate (Texture2D tex)
        {
            SetPicture(tex);
            imageSpinner.SetActive(false);

        }, delegate (string msg)
        {
            SetPicture(null);
            imageSpinner.SetActive(false);

        });
    }

    private void SetPicture(Texture2D texture)
    {
        int width = 90;
        int height = 90;
        int depth = 0;
        Material material = null;

        // A UITexture on the sprite's GameObject shows downloaded pictures, while the sprite
        // itself serves as the placeholder.
        UITexture imageTexture = imageSprite.GetComponent<UITexture>();
        // Null comes from a failed download: the texture is hidden and the placeholder sprite is
        // shown.
        if (texture == null)
        {
            if (imageTexture != null)
            {
                imageTexture.enabled = false;
            }
            imageSprite.enabled = true;
        }
        else
        {
            imageSprite.enabled = false;
            width = imageSprite.width;
            height = imageSprite.height;
            material = imageSprite.material;
            depth = imageSprite.depth;

            // The UITexture is created once and copies the sprite's size, depth and material.
            // Later calls only swap its texture.
            if (imageTexture == null)
            {
                imageTexture = imageSprite.gameObject.AddComponent<UITexture>();
                imageTexture.width = width;
                imageTexture.height = height;
                // The material is copied so that setting mainTexture leaves the sprite's own
                // material unchanged.
                imageTexture.material = new UnityEngine.Material(material);
                imageTexture.depth = depth;
            }
            imageTexture.material.mainTexture = texture;
            imageTexture.enabled = true;
        }
    }

    protected override void Update()
    {
        if (client != null)
        {
            client.Poll();
        }

        if (profilePictureDownloader != null)
        {
            profilePictureDownloader.Poll();
        }

        if (isAnimatingBackground)
        {
            // Multiplying by 4 makes the growth take about a quarter of a second; tAnim is clamped
            // at 1 and the animation then stops.
            tAnim += Time.deltaTime * 4.0f;
            if (tAnim >= 1f)
            {
                tAnim = 1f;
                isAnimatingBackground = false;
            }

            // For example, at tAnim 0.5 the height is halfway between 250 and fullHeight. The
            // working panel's clip offset falls from its full clip height to 0, so its content
            // comes into view as the background grows.
            bgSprite.height = (int)Mathf.Lerp(smallHeight, fullHeight, tAnim);
            workingPanel.clipOffset = new UnityEngine.Vector2(0f, workingPanel.baseClipRegion.w * (1f - tAnim));
        }

        base.Update();
    }

    /// <summary>
    /// The input's submit uses the same path as the search button.
    /// </summary>
    public void OnSubmit()
    {
        OnClickSearch();
    }

    /// <summary>
    /// Uppercase letters pass because the string is lowercased. TrimStart then strips every leading
    /// character in validChars, so "Ab_1" becomes "" and is accepted, while "ab!c" leaves "!c" and
    /// is rejected. Null, or a length outside 3 to 15, fails first.
    /// </summary>
    public static bool ValidateString(string s, string validChars)
    {
        if (s == null || s.Length < minLength || s.Length > maxLength)
        {
            return false;
        }

        return string.IsNullOrEmpty(s.ToLower().TrimStart(validChars.ToCharArray()));
    }

    /// <summary>
    /// Each failing check turns the input label red before returning false.
    /// </summary>
    private bool isValid(string username) {
        if (username.Length < minLength) {
            inputField.label.color = Color.red;
            return false;
        }

        if (username.Length > maxLength) {
            inputField.label.color = Color.red;
            return false;
        }

        if (!ValidateString(username, validUsernamesChars)) {
            inputField.label.color = Color.red;
            return false;
        }

        return true;
    }
}
