/*
 * Drives the invite tab. Refresh picks a share link, regenerates its QR texture only when the link
 * changes, and fills the reward, introduction and mission-progress labels from player data and
 * game config. Buttons share the QR image with the link, copy the link, save the QR as a PNG, or
 * claim pending recruit rewards, after which the reward labels are redrawn. GetShareTexture builds
 * the QR with ZXing and stamps a white-framed icon over its centre, and the introduction text is
 * rebuilt on language changes while the tab is active.
 */
using UnityEngine;
using ZXing;
using ZXing.QrCode;

/// <summary>
/// 好友邀请
/// </summary>
public class ShareWin : TabSubviewBase {
    public UIButton btn_copy_link;
    public UIButton btn_copy_image;
    public UIButton btn_gain_reward;
    public UIButton btn_copy;
    public UILabel lbl_reward_available;
    public UILabel lbl_share_status;
    public UILabel lbl_link;
    public UITexture texture_qr;
    public UILabel lbl_content;
    public UILabel lbl_total_share;
    public UISprite spr_progress_bar;

    /// <summary>
    /// True after a successful photo save; further taps then only repeat the success hint, and
    /// Refresh clears it.
    /// </summary>
    bool has_saved;
    /// <summary>
    /// Link currently encoded in texture_qr; Refresh compares against it to avoid regenerating the
    /// QR.
    /// </summary>
    string crt_link = string.Empty;

    void Awake() {
        btn_copy_link.onClick.Add(new EventDelegate(this.OnClickCopyLink));
        btn_copy_image.onClick.Add(new EventDelegate(this.OnClickSaveImage));
        btn_gain_reward.onClick.Add(new EventDelegate(this.OnClickReward));
        btn_copy.onClick.Add(new EventDelegate(this.OnClickCopy));
        UIEventListener.Get(lbl_share_status.gameObject).onPress = this.OnPressShareInfo;
        has_saved = false;
        // Subscribes to language changes; OnDestroy removes the handler so the static event stops
        // referencing this object.
        Localization.onLocalize += this.OnLocalize;
    }

    void OnDestroy() {
        Localization.onLocalize -= this.OnLocalize;
    }

    void OnLocalize() {
        if (gameObject.activeSelf) {
            lbl_content.text = Localization.Format("share-introduction",
                MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_share_gold")),
                MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_checkin_gold")),
                MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_charge_crystal")));
        }
    }

    public override void Refresh() {
        RefreshReward();
        has_saved = false;
        // The remote "share" value is used when longer than one character; the default "1" or any
        // single character falls back to the player's own shareLink.
        string newLink = BraneVioConfig.GetString("share", "1");
        if (newLink.Length <= 1) {
            newLink = Singleton<PlayerData>.Instance.shareLink;
        }

        if (!newLink.Equals(crt_link)) {
            crt_link = newLink;
            lbl_link.text = crt_link;
            texture_qr.mainTexture = GetShareTexture(crt_link);
        }
        lbl_content.text = Localization.Format("share-introduction",
                    MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_share_gold")),
                    MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_checkin_gold")),
                    MyUtils.GetResourceDisplay(Grid.GetGameConfig<string>("recruit_charge_crystal")));

        // Progress is allShareNum over the configured target, default 3000000, e.g. 750000 shares
        // fill a quarter of the bar.
        int missionTarget = Grid.GetGameConfig<int>("share_mission_target", 3000000);
        lbl_total_share.text = string.Format("{0}/{1}", Singleton<PlayerData>.Instance.allShareNum, missionTarget);
        spr_progress_bar.fillAmount = (float)Singleton<PlayerData>.Instance.allShareNum / (float)missionTarget;
    }

    /// <summary>
    /// Renders the text as a QR code of the given pixel size with no quiet zone and error
    /// correction Q, which recovers roughly a quarter of damaged modules, leaving room for the icon
    /// pasted over the centre.
    /// </summary>
    static Color32[] Encode(string textForEncoding, int width, int height) {
        var writer = new BarcodeWriter {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions {
                Height = height,
                Width = width,
                Margin = 0,
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q
            }
        };

        return writer.Write(textForEncoding);
    }

    void RefreshReward() {
        ShareRewards rewards = Singleton<PlayerData>.Instance.shareRewards;
        lbl_reward_available.text = string.Format("(g){0}      (c){1}", rewards.recruitGold, rewards.recruitCrystal);
        // The claim button is enabled only while gold or crystal is pending.
        btn_gain_reward.isEnabled = rewards.recruitGold > 0 || rewards.recruitCrystal > 0;
        lbl_share_status.text = string.Format("(clk){0}      (ivt){1}", Singleton<PlayerData>.Instance.shareNum, rewards.totalNum);
    }

    void OnClickCopyLink() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Shares the QR texture with the link text; texture_qr must already hold the Texture2D
        // that Refresh created.
        MobileNative.ShareImage((Texture2D)texture_qr.mainTexture, crt_link);
    }
    void OnClickCopy() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MobileNative.SetClipboard(crt_link);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("copy-success", true));
    }

    void OnClickSaveImage() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Saves the QR as PNG once; after a successful save, further taps just show the success
        // hint.
        if (!has_saved) {
            MobileNative.SavePhoto(((Texture2D)texture_qr.mainTexture).EncodeToPNG(), OnFinishSavePhoto);
        } else {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("save-success", true));
        }
    }

    /// <summary>
    /// A null or empty error means success; a failure clears has_saved so the player can retry.
    /// </summary>
    void OnFinishSavePhoto(string error) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (string.IsNullOrEmpty(error)) {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("save-success", true));
            has_saved = true;
        } else {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("save-failed", true));
            has_saved = false;
        }
    }

    /// <summary>
    /// Reward labels are redrawn only when the server confirms the claim.
    /// </summary>
    void OnClickReward() {
        WebSocketClient.instance.GainShareReward(delegate(bool s) {
            if (s) {
                RefreshReward();
                return true;
            } else {
                return false;
            }
        });
    }

    /// <summary>
    /// Pressing shows a popup at the status label with click and invite counts, showing "????" when
    /// shareRewards is null; releasing closes it.
    /// </summary>
    void OnPressShareInfo(GameObject go, bool pressed) {
        if (pressed) {
            GameObject winObj = MyPage.RootPopUp("ItemInfoWin");
            ItemInfoPopup popup = winObj.GetComponent<ItemInfoPopup>();
            if (popup != null) {
                string title = Localization.Get("share-status", true);
                string desc = Localization.Format("click-num", string.Empty) + string.Format("(clk){0}", Singleton<PlayerData>.Instance.shareNum) + "      " + Localization.Format("invite-num", string.Empty);
                if (Singleton<PlayerData>.Instance.shareRewards != null) {
                    desc += string.Format("(ivt){0}", Singleton<PlayerData>.Instance.shareRewards.totalNum);
                } else {
                    desc += "????";
                }
                popup.Init(title, desc, lbl_share_status.transform.position, false);
            }
        } else {
            MyPage.RootPopDown("ItemInfoWin");
        }
    }

    /// <summary>
    /// Builds a 256×256 RGB565 QR, pastes the Resources "mini_icon" at its centre, then paints a
    /// 4-pixel white frame around it. The icon starts at half the leftover space, rounded: a
    /// 48-pixel icon starts at (256-48)*0.5 = 104 and covers 104–151, with the frame spanning
    /// 100–155. Icon pixels are read row by row, so pixel (i, j) is icon_colors[j*width + i].
    /// </summary>
    public static Texture2D GetShareTexture(string link) {
        // main texture
        Texture2D qr_texture = new Texture2D (256, 256, TextureFormat.RGB565, false);
        qr_texture.wrapMode = TextureWrapMode.Clamp;
        Color32[] qr_colors = Encode(link, qr_texture.width, qr_texture.height);
        qr_texture.SetPixels32(qr_colors);

        // insert icon
        const float prefix = 0.5f;
        Texture2D icon_texture = Resources.Load("mini_icon") as Texture2D;
        Color[] icon_colors = icon_texture.GetPixels();
        int start_x = Mathf.RoundToInt((qr_texture.width - icon_texture.width) * prefix);
        int start_y = Mathf.RoundToInt((qr_texture.height - icon_texture.height) * prefix);
        int width = icon_texture.width;
        int height = icon_texture.height;
        for (int i = 0; i < width; ++i) {
            for (int j = 0; j < height; ++j) {
                qr_texture.SetPixel(start_x + i, start_y + j, icon_colors[j * width + i]);
            }            
        }
        int padding = 4;
        // The loop covers the padded square but writes only outside the icon, leaving the pasted
        // pixels intact.
        for (int i = start_x - padding; i < start_x + width + padding; ++i) {
            for (int j = start_y - padding; j < start_y + height + padding; ++j) {
                if (i < start_x || i >= start_x + width || j < start_y || j >= start_y + height) {
                    qr_texture.SetPixel(i, j, Color.white);
                }
            }
        }

        // Apply uploads every pixel write above to the GPU; until then the texture does not show
        // them.
        qr_texture.Apply();

        return qr_texture;
    }

}
