/*
 * Checks the menu's easter egg in two ways. Through the built game, waiting past three minutes
 * spawns the egg, and the options toggle sequence enlarges the rider's head on the track. In
 * process, a sequence with steps out of order leaves the head at normal size.
 */
using System;
using System.Linq;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The menu spawns its egg after three minutes; the big-head sequence and the April bike.</summary>
	public class EasterEggTests
	{
		[Fact]
		public void AfterTheEggTheOptionsSequenceGivesTheRiderABigHead()
		{
			string output = GameRun.Run(GameRun.NewDataFolder(), new[] { "wait 183", "tree", "click MainMenu/Options", "wait 2",
				"click Sound", "click Sound", "click FlipControls", "click FlipControls", "key Escape down", "key Escape up", "wait 2" }
				.Concat(GameRun.ToTrack("Button0", "tree", "quit")).ToArray());

			// The egg must show in a tree printed before Options is clicked, so only the output up
			// to that command is searched.
			Assert.Contains("EasterEgg(Clone) [EasterEgg1]", output.Substring(0, output.IndexOf("> click MainMenu/Options")));
			string tree = GameRun.LastTree(output);
			Assert.Contains("Head [MeshRenderer, MeshFilter, Sprite] size=1.3x1.3", tree);
			Assert.Contains("Body [MeshRenderer, MeshFilter, Sprite] size=0.86x0.86", tree);
		}

		[Fact]
		public void AStepOutOfOrderStartsOverAndTheAprilBikeWaitsForASpawnedEgg()
		{
			Assert.False(EasterEggManager.useAracuanBike, "no egg spawned yet");

			foreach (string state in new[] { "SpawnEasterEgg", "OptionsMenu", "ToggleSound", "FlipControls", "ToggleSound", "ToggleSound", "FlipControls", "FlipControls" })
				EasterEggManager.State(state);

			Assert.False(EasterEggManager.isBigHead);
			// Once an egg has spawned, the April bike flag follows today's date, so this assertion
			// holds on any day of the year.
			Assert.Equal(DateTime.Now.Month == 4 && DateTime.Now.Day == 1, EasterEggManager.useAracuanBike);
		}
	}
}
