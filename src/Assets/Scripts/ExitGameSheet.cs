/*
 * Quits the application as soon as this sheet is activated.
 */
using UnityEngine;

public class ExitGameSheet : MenuSheet {
	public override void ActivateSheet() {
		base.ActivateSheet();
		Application.Quit();
	}
}
