// Stand-in for the UnbiasedTime plugin (device-clock-independent time): the system's time.
using System;

public class UnbiasedTime {
	public static readonly UnbiasedTime Instance = new UnbiasedTime();

	public DateTime Now() { return DateTime.Now; }
}
