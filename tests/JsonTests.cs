/*
 * Checks the Json class by round-tripping text through its parser and printer, reading numbers,
 * escapes and missing members, rejecting malformed input with FormatException, and building values
 * from an empty Json, which the first AddField turns into an object and the first Add into an
 * array.
 */
using System;
using Xunit;

public class JsonTests {
	[Theory]
	[InlineData("{\"a\":1,\"b\":[true,false,null],\"c\":{\"d\":\"x\",\"e\":[]},\"f\":{}}")]
	[InlineData("[-2.5,0.5,100,1E+20,\"\"]")]
	public void ParseThenPrintGivesSameText(string text) {
		Assert.Equal(text, new Json(text).ToString());
	}

	[Fact]
	public void NumbersAndSpaceParse() {
		Json j = new Json(" { \"x\" : -1.5e2 ,\n\"y\":\t[ 0 ] } ");
		Assert.Equal(-150f, j["x"].n);
		// The exponent form -1.5e2 is printed back as -150 and whitespace between tokens is
		// dropped, so only the values survive the round trip.
		Assert.Equal("{\"x\":-150,\"y\":[0]}", j.ToString());
	}

	[Fact]
	public void EscapesSurviveRoundTrip() {
		Json j = new Json("\"q\\\" s\\\\ n\\n \\u00e9 \\u0001 \\/\"");
		Assert.Equal("q\" s\\ n\n \u00e9 \u0001 /", j.str);
		string printed = j.ToString();
		Assert.Contains("\\u0001", printed);
		Assert.Equal(j.str, new Json(printed).str);
	}

	[Theory]
	[InlineData("{\"a\":}")]
	[InlineData("{} x")]
	public void InvalidTextThrows(string text) {
		Assert.Throws<FormatException>(() => new Json(text));
	}

	[Fact]
	public void MissingFieldIsNull() {
		Json j = new Json("{\"a\":1}");
		Assert.Null(j["b"]);
		// Indexing an array by a key also yields null rather than throwing.
		Assert.Null(new Json("[1]")["a"]);
		Assert.False(j.HasField("b"));
	}

	[Fact]
	public void FieldsTurnEmptyIntoObject() {
		Json j = new Json();
		Assert.Equal("null", j.ToString());
		j.AddField("s", "v");
		j.AddField("i", 1);
		j.AddField("t", true);
		j.SetField("t", false);
		j.SetField("o", new Json());
		Assert.Equal("{\"s\":\"v\",\"i\":1,\"t\":false,\"o\":null}", j.ToString());
		// A new key set by SetField goes after the existing ones, and setting an existing key
		// keeps its place, so keys stay in insertion order.
		Assert.Equal(new[] { "s", "i", "t", "o" }, j.keys);
		j.RemoveField("s");
		Assert.False(j.HasField("s"));
		Assert.Equal(3, j.Count);
	}

	[Fact]
	public void AddTurnsEmptyIntoArray() {
		Json j = new Json();
		j.Add(new Json("{\"a\":2}"));
		j.Add(new Json());
		Assert.Equal(2, j.Count);
		Assert.Equal(2f, j[0]["a"].n);
		Assert.Equal("[{\"a\":2},null]", j.ToString());
	}
}
