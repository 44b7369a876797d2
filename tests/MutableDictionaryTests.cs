/*
 * Exercises MutableDictionary in process. It parses JSON from a stream, casts values to the types
 * callers ask for, and reads missing keys without creating them. It also writes through chained
 * indexers, then checks a serialize-and-parse round trip.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	public class MutableDictionaryTests
	{
		static MutableDictionary Parse(string json)
		{
			return new MutableDictionary(new MemoryStream(Encoding.UTF8.GetBytes(json)));
		}

		[Fact]
		public void StoredValuesCastToWhatTheCallersAsk()
		{
			var d = Parse("{\"l\":5,\"d\":2.75,\"b\":true,\"s\":\"str\",\"o\":{\"x\":1},\"a\":[1,2]}");
			Assert.Equal(5, (int)d["l"]);
			Assert.Equal(5L, (long?)d["l"]);
			Assert.Equal(2.75f, (float)d["d"]);
			// The number 2.75 cast to int reads 2, so the fraction is dropped.
			Assert.Equal(2, (int)d["d"]);
			Assert.Equal((byte)5, (byte)d["l"]);
			Assert.True((bool)d["b"]);
			Assert.Equal("str", (string)d["s"]);
			Assert.Equal(1, (int)((MutableDictionary)d["o"])["x"]);
			Assert.Equal(2, ((MutableDictionary.Array)d["a"]).Count);
			// An array cast to MutableDictionary gives null instead of throwing, unlike the bool
			// cast of a number below.
			Assert.Null((MutableDictionary)d["a"]);
			int implicitInt = d["l"];
			Assert.Equal(5, implicitInt);
			Assert.Throws<InvalidCastException>(() => (bool)d["l"]);
		}

		[Fact]
		public void MissingKeysReadAsNothingAndCreateNothing()
		{
			var d = new MutableDictionary();
			Assert.False((bool)d["x"]);
			Assert.Equal(0, (int)d["x"]);
			Assert.Null((long?)d["x"]);
			Assert.Null((string)d["x"]);
			Assert.Null((MutableDictionary)d["x"]);
			// A missing key yields a value that can itself be indexed, so a chain of misses still
			// reads as zero. Count staying 0 shows that none of these reads stored anything.
			Assert.Equal(0f, (float)d["x"]["y"]["z"]);
			Assert.Equal(9, d["x"].WithDefault(9));
			Assert.Equal(0, d.Count);
			Assert.Throws<FileNotFoundException>(() => new MutableDictionary(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")));
		}

		[Fact]
		public void ChainedWritesShowThroughTheParentAndSurviveSaving()
		{
			var d = new MutableDictionary();
			d["a"]["b"]["c"] = 3;
			d["a"]["name"] = "n";
			MutableDictionary a = (MutableDictionary)d["a"];
			a["added"] = true;

			var array = new MutableDictionary.Array();
			array.Add(1.5f);
			d["list"] = array;

			// Only d is serialized, so everything read back below reached d through the chained
			// writes.
			MutableDictionary back = Parse(d.Serialize());
			Assert.Equal(3L, (long)back["a"]["b"]["c"]);
			Assert.Equal("n", (string)back["a"]["name"]);
			Assert.True((bool)back["a"]["added"]);
			Assert.Equal(1.5f, (float)((MutableDictionary.Array)back["list"])[0]);
		}
	}
}
