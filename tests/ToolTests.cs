/*
 * Runs the tool scenes and checks the image files they leave in the test's base directory, which
 * is also the player's working directory. Working deletes each target before the run, so a file
 * found afterwards was written by that run.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class ToolTests
{
	static string Working(string file)
	{
		string path = Path.Combine(AppContext.BaseDirectory, file);
		File.Delete(path);
		return path;
	}

	[Fact]
	public void StudioStepsThroughCarsAndSavesScreenShot()
	{
		string png = Working("ScreenShot.png");
		string output = Play.Run("Studio", "key RightArrow down", "key RightArrow up", "key RightArrow down", "key RightArrow up", "key Space down", "key Space up");
		Assert.Single(Regex.Matches(output, "ScreenShot saved to Project folder"));
		Assert.True(File.Exists(png));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void TireStudioSavesAnIconPerTire()
	{
		// The tire folders are created before the run so each icon path has a folder; the keys
		// save at the first tire, step right and save again.
		string[] icons = { Path.Combine("Assets", "Resources", "Tires", "0"), Path.Combine("Assets", "Resources", "Tires", "1") };
		for (int i = 0; i < icons.Length; i++) {
			Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, icons[i]));
			icons[i] = Working(Path.Combine(icons[i], "icon.png"));
		}
		string output = Play.Run("TireStudio", "key Space down", "key Space up", "key RightArrow down", "key RightArrow up", "key Space down", "key Space up");
		Assert.True(File.Exists(icons[0]));
		Assert.True(File.Exists(icons[1]));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void RiderRigsSetUpOnTheSceneCar()
	{
		Assert.DoesNotContain("Exception", Play.Run("Test", "wait 0.5"));
		Assert.DoesNotContain("Exception", Play.Run("Test1", "wait 0.5"));
	}

	[Fact]
	public void CaptureScreenTakesOneShotThenOneMorePerR()
	{
		// The start shot and the single R press account for frame-0 and frame-1; frame-2 would
		// need a second press.
		string[] frames = { Working("frame-0.png"), Working("frame-1.png"), Working("frame-2.png") };
		Play.Run("CaptureScreen", "wait 0.5", "key R down", "wait 0.5");
		Assert.True(File.Exists(frames[0]));
		Assert.True(File.Exists(frames[1]));
		Assert.False(File.Exists(frames[2]));
	}
}
