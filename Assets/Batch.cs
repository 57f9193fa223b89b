/*
 * Serializable payloads: a batch email request, and its reply holding a success flag and a coin
 * count.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class BatchData{
	public string refCode;
	public string emails;
	public string subject;
	public string content;
}

[Serializable]
public class BatchStatusData{
	public bool success;
	public int coins;
}
