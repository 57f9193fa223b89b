/*
 * Test screen for gifts and saved-game snapshots through PGS. It keeps the current gift list,
 * starting from the launch gifts, replacing it when giftsLoaded fires and reloading it when a
 * request arrives. The text in data is saved as a snapshot when the snapshot list asks for a new
 * one, a loaded snapshot replaces that text, and filename names the save.
 */
using System;
using CyraRex;
using UnityEngine;
using System.Collections.Generic;

public class level : MonoBehaviour
{
	private List<GiftRequest> gifts;
	
	public Texture2D testImage;

	private string data = string.Empty;
	private string filename = "save1";

	void OnEnable ()
	{
		
		GarnodorManager.giftsLoadedEvent += giftsLoaded;
		GarnodorManager.requestReceivedEvent += received;
		GarnodorManager.snapshotListUserRequestedNewSnapshotEvent += snapshotListUserRequestedNewSnapshotEvent;
		GarnodorManager.snapshotListUserSelectedSnapshotEvent += snapshotListUserSelectedSnapshotEvent;
		GarnodorManager.loadSnapshotSucceededEvent += loadSnapshotSucceededEvent;
	}

	void OnDisable ()
	{
		GarnodorManager.giftsLoadedEvent -= giftsLoaded;
		GarnodorManager.requestReceivedEvent -= received;
		GarnodorManager.snapshotListUserRequestedNewSnapshotEvent -= snapshotListUserRequestedNewSnapshotEvent;
		GarnodorManager.snapshotListUserSelectedSnapshotEvent -= snapshotListUserSelectedSnapshotEvent;
		GarnodorManager.loadSnapshotSucceededEvent -= loadSnapshotSucceededEvent;
	}

	void Start ()
	{
		gifts = PGS.GetLaunchGifts ();
	}
	
	private void received()
	{
		PGS.LoadGifts ();
	}
		
	private void loadSnapshotSucceededEvent (Snapshot snapshot)
	{
		// Reinterprets the bytes as UTF-16 chars, two bytes per char, reversing the packing in
		// snapshotListUserRequestedNewSnapshotEvent; for example, 10 bytes become 5 chars.
		char[] chars = new char[snapshot.Data.Length/2];
		Buffer.BlockCopy (snapshot.Data, 0, chars, 0, snapshot.Data.Length);
		data = new string(chars);
	}

	private void snapshotListUserRequestedNewSnapshotEvent ()
	{
		// Copies the chars' raw UTF-16 memory at two bytes each, so "abc" becomes 6 bytes.
		byte[] nativeData = new byte[data.Length * 2];
		Buffer.BlockCopy (data.ToCharArray (), 0, nativeData, 0, nativeData.Length);
		PGS.SaveSnapshot (filename, true, nativeData, "deneme bir iki");

	}

	private void snapshotListUserSelectedSnapshotEvent (SnapshotMetadata metadata)
	{
				PGS.LoadSnapshot (metadata.Name);
	}
	
	private void giftsLoaded(List<CyraRex.GiftRequest> requests)
	{
		gifts = requests;
	}
	
	void OnGUI() 
	{

		Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(Screen.width/480f,Screen.height/400f, 1f));
		GUI.matrix = matrix;

		
		GUILayout.BeginArea(new Rect(48, 40, 384, 400));
		data = GUILayout.TextField (data);
		filename = GUILayout.TextField (filename);
		if(GUILayout.Button("SEND", GUILayout.ExpandWidth(true)))
		{
			PGS.SendGift("kitap","deneme bir iki",testImage);
		}
		if(GUILayout.Button("WISH"))
		{
			PGS.SendWish("kitap","deneme bir iki",testImage);
		}
		// A null list just hides the gift buttons until LOAD or a giftsLoaded event fills it
		// again.
		if(GUILayout.Button("CLEAR")) gifts = null;
		if(GUILayout.Button("LOAD")) PGS.LoadGifts();
		if(gifts != null) {
			foreach(CyraRex.GiftRequest request in gifts) 
			{
				// Each gift gets one button showing its fields, and pressing it passes that gift's
				// ID and true to PGS.HandleGift.
				if(GUILayout.Button(request.ID + " " + request.PayLoad + " " + request.Type + " " + request.SenderName + " " + request.SenderIconURI)) PGS.HandleGift(request.ID,true);
			}
		}

		
		GUILayout.EndArea();
	}
	
	void Update()
	{
		
	}
}
