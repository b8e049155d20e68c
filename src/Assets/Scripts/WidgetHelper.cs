using UnityEngine;

// Holds the parts of a list item that its sheet fills in: a level's mission buttons, a photo's
// loading sign and delete button, its labels.
public class WidgetHelper : MonoBehaviour
{
	public GameObject[] Objects;
	public UIWidget[] Widgets;
}
