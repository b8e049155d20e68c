/*
 * Teaser screen that shows one random teaser image for a level the player has not reached yet,
 * then closes itself. On activation it picks the textures whose XP threshold is above the player's
 * XP. After the fade-in it counts down five seconds on CloseLabel and then advances as though Next
 * were pressed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeaserSheet : MenuSheet
{
	public UITexture Tex;
	public Texture2D[] TeasersTextures;
	/// <summary>
	/// Parallel to TeasersTextures: entry i is the XP below which teaser i can be shown, so
	/// TeasersTextures must be at least as long.
	/// </summary>
	public int[] TexMaxXP;
	public UILabel CloseLabel;
	
	/// <summary>
	/// Time.time at which the sheet advances; 0 means no countdown is running.
	/// </summary>
	float _closeTime;

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		
		List<Texture2D> _lst = new List<Texture2D>();
		for( int i=0; i<TexMaxXP.Length; ++i ) {
			int xp = TexMaxXP[i];
			if (xp > _local.XP) {
				_lst.Add(TeasersTextures[i]);
			}
		}
		
		// If no teaser qualifies, the texture already on Tex stays.
		if (_lst.Count > 0) {
			Tex.mainTexture = _lst[Random.Range(0, _lst.Count)];
		}
		
		CloseLabel.text = string.Empty;
		_closeTime = 0f;
	}

	public override void OnFadeInCompleted ()
	{
		base.OnFadeInCompleted ();
		_closeTime = Time.time + 5;
	}
	
	protected override void Update ()
	{
		base.Update ();
		
		if (_closeTime > 0f) {
			// Rounded seconds left, for example 4.4 shows 4. The label reaches 0 and the sheet
			// advances once less than half a second remains.
			int nt = Mathf.RoundToInt(_closeTime - Time.time);

			CloseLabel.text = nt.ToString();

			if (nt <= 0) {
				_closeTime = 0f;
				OnNextButton();
			}
		}
	}
	
	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		_closeTime = 0f;
	}
	public override void OnNextButton ()
	{
		base.OnNextButton ();
		// Cleared so that Update does not call OnNextButton a second time.
		_closeTime = 0f;
		CloseLabel.text = string.Empty;
	}
}
