/*
 * Runs the menu sheet that offers XP for watching a video ad or opening an offer wall through the
 * player's AdOffers. Rewards build up in _xp. PlayReward animates the pending amount on the XP
 * progress bar, and OnPlayRewardCompleted adds it to the player's XP and saves. DeactivateSheet
 * commits any amount still pending. Button states follow the availability the provider reports.
 */
using UnityEngine;
using static SSTools;

public class AdOfferSheet : MenuSheet
{
    public VehicleProgress XP;
    public UIButton VideoBtn;
    public UIButton MoreBtn;
    public UILabel XPValue;
    public MainMenuManager MainMenu;

    private float _volume;
    private int _xp;
    private AdOffers _ado;
    public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
    {
        base.Initialize(mgr,api,local,gd);

        _ado = local.AdOffers;

        // The id is the profile's UniqueId, or the provider's default id when it is empty. The
        // callback keeps the buttons in step with ad availability.
        _ado.Initialize(string.IsNullOrEmpty(_local.ActiveProfile.UniqueId) ? _ado.GetDefaultUserId() : _local.ActiveProfile.UniqueId, new CallbackArg(onAdAvailabilityChanged));
    }

    void onAdAvailabilityChanged(object arg)
    {
        // The argument is expected to be an object array: video availability first, wall
        // availability second.
        object[] args = arg as object[];
        VideoBtn.isEnabled = (bool)args[0];
        MoreBtn.isEnabled = (bool)args[1];
    }

    public void SetReward(int change)
    {
        _xp += change;
        PlayReward();
    }
    public override void ActivateSheet()
    {
        base.ActivateSheet();

        VideoBtn.isEnabled = _ado.IsVideoReady();
        MoreBtn.isEnabled = _ado.IsWallReady();

        XPValue.text = _local.XP.ToString();

        XP.Reset();

        XP.StartProgress(_data, _local, _manager);

    }
    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        // XP still pending when the sheet closes is added and saved here, so a reward cut short by
        // leaving the sheet is not lost.
        if (_xp > 0)
        {
            _local.XP += _xp;
            _xp = 0;
            _local.Save(_data);
        }
    }
    public void OnVideo()
    {
        // Input while the sheet is hidden is ignored.
        if (!_sheetVisible)
            return;

        // The button is turned off so the video cannot be requested twice; OnPlayRewardCompleted
        // turns it back on.
        VideoBtn.isEnabled = false;

        _ado.ShowVideo(OnVideoReward, delegate ()
        {
            _manager.Notification.Add("Sorry no more offers, check back soon!", true);
        });
    }
    public void OnWall()
    {
        if (!_sheetVisible)
            return;

        MoreBtn.isEnabled = false;

        _ado.ShowWall(delegate(object arg)
        {
            MoreBtn.isEnabled = _ado.IsWallReady();
        });
    }

    void OnVideoReward(object arg)
    {
        // The reward argument must be a boxed int holding the XP amount.
        int xp = (int)arg;
        _xp += xp;
        PlayReward();
    }

    void PlayReward()
    {
        // A reward of zero shows nothing.
        if (_xp == 0)
            return;

        // Rewards add up before the animation completes. For example, 50 and then 30 leave _xp at
        // 80, so the second notice reads "+80 XP".
        _manager.Notification.Add("+" + _xp + " XP", true);

        XP.Reset();

        XP.StartProgress(_data, _local, _manager);

        XP.XPEnd = _xp;

        XP.PlayProgress(OnPlayRewardCompleted);
    }
    void OnPlayRewardCompleted()
    {
        // The whole pending amount is committed in one step and then reset.
        _local.XP += _xp;
        _xp = 0;

        XPValue.text = _local.XP.ToString();
        _local.Save(_data);

        VideoBtn.isEnabled = _ado.IsVideoReady();
        MoreBtn.isEnabled = _ado.IsWallReady();
    }
}
