// Stand-in for the Android activity android.app.Activity that the game hands its share intents to (no Android here: nothing opens).
using UnityEngine;

namespace android.app {
	public class Activity {
		public void startActivity(AndroidJavaObject intent) {
			Debug.Log("Activity: startActivity");
		}
	}
}
