// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (engine not available here).
namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void OnRectTransformDimensionsChange() { }
	}
}
