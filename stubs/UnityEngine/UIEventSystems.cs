// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour, EventSystem): keeps the current
// event system and the selected object; no pointer is ever over the UI.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		private static readonly System.Collections.Generic.List<EventSystem> s_EventSystems = new System.Collections.Generic.List<EventSystem>();

		// The first enabled event system, as in Unity; setting one moves it to the front.
		public static EventSystem current
		{
			get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
			set
			{
				s_EventSystems.Remove(value);
				if (value != null) s_EventSystems.Insert(0, value);
			}
		}

		private GameObject m_CurrentSelected;

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject(GameObject selected) { m_CurrentSelected = selected; }

		// Nothing is drawn, so no pointer is ever over a UI element.
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		protected virtual void OnEnable()
		{
			s_EventSystems.Add(this);
		}

		protected virtual void OnDisable()
		{
			s_EventSystems.Remove(this);
		}
	}
}
