/*
 * Base ad-offer provider with no ad network behind it. It stores the user id and the callbacks it
 * is given, and reports neither a video nor a wall as ready. It returns a null default user id and
 * a fixed provider id. The virtual methods let a subclass supply real ads and call the stored
 * callbacks; this class itself never calls them.
 */
using UnityEngine;
using static SSTools;

public class AdOffers
{
	#region PROTECTED

    protected string _userid;
    protected bool _init;
    protected int _totalCredits;
    protected CallbackArg _onVideoSuccess;
    protected Callback _onVideoFailed;
    protected CallbackArg _onWallCompleted;
    protected CallbackArg _onAvailabilityChanged;

    #endregion

    public bool IsInitialized()
    {
        return _init;
    }
	/// <summary>
	/// Only stores the id and the availability callback; _init is left unchanged.
	/// </summary>
	public virtual void Initialize(string userid, CallbackArg onAvailabilityChanged = null)
    {
        _userid = userid;
        _onAvailabilityChanged = onAvailabilityChanged;
    }
    public virtual void UnInitialize()
    {
        _onAvailabilityChanged = null;
    }
    public virtual bool IsVideoReady()
    {
        return false;
    }
    public virtual void ShowVideo(CallbackArg success, Callback fail)
    {
        _onVideoSuccess = success;
        _onVideoFailed = fail;
    }

    public virtual bool IsWallReady()
    {
        return false;
    }
    public virtual void ShowWall(CallbackArg onCompleted)
    {
        _onWallCompleted = onCompleted;
    }
    public virtual void OnPause(bool pause)
    {

    }

    public virtual string GetDefaultUserId()
    {
        // A null result makes AdOfferSheet pass null as the user id when the profile has no
        // UniqueId.
        return null;
    }
    
    public virtual void Tick()
    {
    }
    public virtual int GetTotalCredits()
    {
        return _totalCredits;
    }
    public virtual string GetProviderId()
    {
        return "adxp";
    }

	public virtual void SetUserId(string userid){}
}
