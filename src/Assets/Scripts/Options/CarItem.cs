/*
 * Shows or hides a car item's shop overlay, either by playing the TweenShop alpha tween or by
 * setting its value directly to 1 or 0.
 */
using UnityEngine;

public class CarItem : MonoBehaviour 
{
	public UITexture Tex;

	public TweenAlpha TweenShop;
	public UIButton ShopButton;

	public void ShowShop(bool show, bool instant = false)
	{
		if (show)
		{
			if (instant)
			{
				TweenShop.value = 1f;
			}
			else
			{
				TweenShop.PlayForward();
			}
		}
		else
		{
			if (instant)
			{
				TweenShop.value = 0f;
			}
			else
			{
				TweenShop.PlayReverse();
			}
		}
	}
}
