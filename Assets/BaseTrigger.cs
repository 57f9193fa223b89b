/*
 * Component carrying a single TriggerType value and no behaviour of its own.
 */
using UnityEngine;

public class BaseTrigger : MonoBehaviour {
	public TriggerType triggerType;
}
