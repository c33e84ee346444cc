// Stands in for the Unity engine's UI (see README.md): a text on screen, with nothing drawn.
namespace UnityEngine.UI {

	public class Text : Behaviour {
		public string text = "";
		public Color color = Color.white;
	}
}
