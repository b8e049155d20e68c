/*
 * Sets this object's sprite and restarts its position and alpha tweens from the beginning, so each
 * Play replays the whole animation.
 */
using UnityEngine;

public class FadeAndMove : MonoBehaviour {

	private TweenAlpha _twAlpha;
	private TweenPosition _twPos;

	void Start() {
		_twAlpha = GetComponent<TweenAlpha>();
		_twPos = GetComponent<TweenPosition>();
	}

	public void Play(string sprite) {
		GetComponent<UISprite>().spriteName = sprite;
		_twPos.ResetToBeginning();
		_twPos.PlayForward();
		_twAlpha.ResetToBeginning();
		_twAlpha.PlayForward();
	}
}
