/*
 * Checks three helpers without a scene or service: SimpleJSON parsing, lookup and writing,
 * AdContent's mapping of an ad response into typed fields, and StringCipher's encrypt/decrypt
 * round trip.
 */
using System;
using System.Security.Cryptography;
using SimpleJSON;
using Xunit;

namespace BellaVan.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void SimpleJsonParsesAndWritesBack()
		{
			// The escapes must decode to a"b, a newline and A, and -1.5e2 must read as -150.
			JSONNode json = JSON.Parse(" {\"s\": \"a\\\"b\\n\\u0041\", \"n\": -1.5e2, \"i\": 7, \"t\": true, \"z\": null, \"a\": [1, {\"k\": \"v\"}], \"o\": {}} ");
			Assert.Equal("a\"b\nA", (string)json["s"]);
			Assert.Equal(-150f, json["n"].AsFloat);
			Assert.Equal(7, json["i"].AsInt);
			Assert.True(json["t"].AsBool);
			Assert.True(json["z"] == null);
			Assert.Equal("v", (string)json["a"][1]["k"]);
			Assert.Equal(2, json["a"].AsArray.Count);
			Assert.NotNull(json["o"].AsObject);

			// Lookups through absent keys don't throw; the result equals null, reports IsNull,
			// casts to a null string and reads as 0 and false.
			JSONNode missing = json["nope"]["deeper"];
			Assert.True(missing == null && missing.IsNull);
			Assert.Null((string)missing);
			Assert.Equal(0, missing.AsInt);
			Assert.False(missing.AsBool);
			Assert.False(json["s"].IsNull);

			JSONNode written = new JSONClass();
			written["f"] = new JSONData(0.425f);
			written["i"] = new JSONData(3);
			written["s"] = "x\"y";
			// Output has no whitespace, writes 0.425f as 0.425 and re-escapes the quote.
			Assert.Equal("{\"f\":0.425,\"i\":3,\"s\":\"x\\\"y\"}", written.ToString());
			Assert.Equal(json.ToString(), JSON.Parse(json.ToString()).ToString());
			// An object without its closing brace must raise FormatException.
			Assert.Throws<FormatException>(() => JSON.Parse("{\"a\": 1"));
		}

		[Fact]
		public void AdContentMapsTypesAndReadsEndCards()
		{
			var ad = new AdContent("{\"type\": \"bellavan\", \"ad_type\": \"video\", \"media\": {\"url\": \"http://h/v.xml\", \"source\": \"net\"}, \"skippable\": true, \"skipTime\": 3,"
				+ " \"endCard\": {\"img\": \"http://h/b.png\", \"notificationText\": \"More\", \"cta\": {\"text\": \"Go\", \"action\": \"http://h/go\"}}, \"backupAdEndCard\": null}");
			Assert.Equal(AdImpressionType.BellavanAdNetwork, ad.type);
			Assert.Equal("video", ad.adType);
			Assert.Equal(0, ad.media.contentId);
			Assert.Equal("net", ad.media.source);
			Assert.True(ad.skippable);
			Assert.Equal(3, ad.skipTime);
			Assert.Equal("http://h/go", ad.endCard.cta.action);
			Assert.Null(ad.backupAdEndCard);

			Assert.Equal(AdImpressionType.Direct, new AdContent("{\"type\": \"direct\", \"media\": {\"contentId\": 5}}").type);
			Assert.Equal(AdImpressionType.Passback, new AdContent("{\"type\": \"passback\"}").type);
			// Unmapped type strings become Unsupported; with no sections given, endCard is null
			// but media still exists with a null url, and backupAdSkippable is false.
			var unknown = new AdContent("{\"type\": \"banner\"}");
			Assert.Equal(AdImpressionType.Unsupported, unknown.type);
			Assert.Null(unknown.endCard);
			Assert.Null(unknown.media.url);
			Assert.False(unknown.backupAdSkippable);
		}

		[Fact]
		public void StringCipherRoundTripsAndRefusesAnotherKey()
		{
			string key = "ABCDEFGHIJKLMNOPQRSTUVWXYZ012345";
			string cipher = StringCipher.Encrypt("0.425 and more", key);
			// Two encryptions of the same text must differ, so the output is randomized per call.
			Assert.NotEqual(cipher, StringCipher.Encrypt("0.425 and more", key));
			Assert.Equal("0.425 and more", StringCipher.Decrypt(cipher, key));
			// A key differing in one character must fail with a CryptographicException or a
			// subtype, and empty plaintext throws ArgumentNullException.
			Assert.ThrowsAny<CryptographicException>(() => StringCipher.Decrypt(cipher, "ZBCDEFGHIJKLMNOPQRSTUVWXYZ012345"));
			Assert.Throws<ArgumentNullException>(() => StringCipher.Encrypt("", key));
		}
	}
}
