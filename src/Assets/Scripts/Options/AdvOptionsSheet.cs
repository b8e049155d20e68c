/*
 * Options sheet that edits steering sensitivity through a slider, saves the player only when
 * something changed, and opens the privacy policy link.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdvOptionsSheet : MenuSheet
{
	public UISlider SteeringSensitivity;
	public UILabel SensitivityLbl;

	public UISlider Difficulty;
	public UILabel DifficultyLbl;
	

	private bool _changed;

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

		// The slider's 0 to 1 range maps to a sensitivity of 0 to 2. For example, a sensitivity of
		// 1.0 puts the slider at 0.5 and shows 100 percent.
		SteeringSensitivity.value = _local.SSensitivity / 2f;
		SensitivityLbl.text = (_local.SSensitivity * 100f).ToString("N") + "%";

        _changed = false;
	}

	public void OnSensitivityChanged()
	{
		float val = UIProgressBar.current.value;

		SensitivityLbl.text = (val * 200f).ToString("N") + "%";

		_local.SSensitivity = val * 2f;

        _changed = true;
	}

	public void OnDifficultyChanged()
	{
	}

    public override void OnPrevButton()
    {
        // Saving waits until the sheet is left, and only happens if the slider moved.
        if (_changed)
        {
            _local.Save(_data);
        }

        base.OnPrevButton();
    }

    public void OnPrivacyPolicyButton()
    {
        Application.OpenURL(PTSGlobals.PRIVACY_URL);
    }
}
