/*
 * Menu sheet that keeps only the base MenuSheet show, hide and navigation behavior.
 */
using UnityEngine;

public class CookiesSheet : MenuSheet {
}
