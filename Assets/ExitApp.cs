/*
 * Serializable record for one entry of SyncedData.exitApps: image, icon, cpi, name and url.
 */
using System;

[Serializable]
public class ExitApp {
	public string image;
	public string icon;
	public double cpi;
	public string name;
	public string url;
}
