/*
 * Asks the player to rate the game. Next moves on and sets a flag, and when the sheet closes with
 * that flag set, a player who hasn't rated yet gets 200 XP once, after which the store page opens.
 * Going back instead marks the player as rated without any reward.
 */
using UnityEngine;
using UnityEngine.Advertisements;


public class RateSheet : MenuSheet {
    // Private properties
    private bool _startRating;

    public override void OnNextButton() {
        base.OnNextButton();

        _startRating = true;
    }

    public override void OnPrevButton() {
        // no need to ask more
        _local.Rated = true;
        _local.Save(_data);
        base.OnPrevButton();
    }

    public override void OnFadeInCompleted() {
        base.OnFadeInCompleted();

        _manager.Notification.Add("Receive +200 XP!");
    }

    public override void DeactivateSheet() {
        base.DeactivateSheet();

        if (_startRating == true) {
            _startRating = false;

            // The XP is granted only once, guarded by the Rated flag.
            if (_local.Rated == false) {
                // Hopefully got rated
                _local.Rated = true;
                _local.XP += 200;
                _local.Save(_data);
            }

            StaticInterop.CallShowDetailStorePage();
        }
    }
}
