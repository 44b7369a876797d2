/*
 * Tests library classes by calling them directly on files and data that each test builds itself: a
 * plist round trip, an SVG shape and arc, a sound-project parameter file, CSV lines, encrypted zip
 * archives, and nested dispose pools. Tests that parse numbers run their body inside InGerman, and
 * NewFile gives each file its own fresh folder. A culture-dependent parse would show up as a wrong
 * value in the assertions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace Motocross.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The project's library code that no game path reaches yet, through its public calls on data made here.
	/// Number parsing runs under a comma-decimal culture.</summary>
	public class LibraryTests
	{
		/// <summary>
		/// The finally block puts the previous culture back even when an assertion throws. Without
		/// it, de-DE would stay on the thread for any code that runs after it.
		/// </summary>
		static void InGerman(Action action)
		{
			CultureInfo old = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try { action(); }
			finally { CultureInfo.CurrentCulture = old; }
		}

		static string NewFile(string name, string text = null)
		{
			string dir = GameRun.NewDataFolder();
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			if (text != null) File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void PlistWritesAndReadsNestedDictsAndArrays()
		{
			string path = NewFile("test.plist");
			InGerman(() =>
			{
				// The values cover several types. 12 must come back as int, 5000000000 exceeds
				// int's range and must stay long, and 2.5f and 1.25f must stay float. There are
				// also a bool, a string, and dictionaries nested inside a list.
				var plist = new Dictionary<string, object>
				{
					["name"] = "rider", ["score"] = 12, ["played"] = 5000000000L, ["speed"] = 2.5f,
					["list"] = new List<object> { true, "x", new Dictionary<string, object> { ["deep"] = 1.25f } },
					["sub"] = new Dictionary<string, object> { ["ints"] = new List<object> { 1, 2 } },
				};
				PropertyListSerializer.SavePlistToFile(path, plist);
				var read = new Dictionary<string, object>();
				PropertyListSerializer.LoadPlist(path, read);

				Assert.Equal("rider", read["name"]);
				Assert.Equal(12, read["score"]);
				Assert.Equal(5000000000L, read["played"]);
				Assert.Equal(2.5f, read["speed"]);
				var list = (List<object>)read["list"];
				Assert.Equal(true, list[0]);
				Assert.Equal(1.25f, ((Dictionary<string, object>)list[2])["deep"]);
				Assert.Equal(new List<object> { 1, 2 }, ((Dictionary<string, object>)read["sub"])["ints"]);

				var made = new Dictionary<string, object>();
				// This is the string parser rather than the file loader. Under de-DE, '.' is the
				// group separator, so a culture-dependent parse of "0.5" would give 5.
				PropertyListSerializer.LoadPlistFromString("<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>v</key><real>0.5</real></dict></plist>", made);
				Assert.Equal(0.5f, made["v"]);
			});
		}

		[Fact]
		public void SvgPathsMeshAndArcsGiveTheirCentresAndRadii()
		{
			// The first path is a closed five-point outline. The second is an arc given only
			// through sodipodi attributes, shifted by a translate transform.
			string path = NewFile("piece.svg", "<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:sodipodi=\"http://sodipodi.sourceforge.net/DTD/sodipodi-0.dtd\" width=\"200\" height=\"100\">" +
				"<path d=\"M 0,100 L 0,50.5 L 100,20 L 200,50.5 L 200,100 z\" />" +
				"<path sodipodi:type=\"arc\" sodipodi:cx=\"40.5\" sodipodi:cy=\"30\" sodipodi:rx=\"2.5\" sodipodi:ry=\"2.5\" transform=\"translate(10,5)\" /></svg>");
			InGerman(() =>
			{
				SVGHandler svg = SVGHandler.Load(path, Vector2.zero);

				Assert.Equal(new Vector2(200, 100), svg.documentSize);
				Assert.Equal(5, svg.mesh.vertices.Length);
				// Nine indices make three triangles, the n - 2 triangles that cover a five-sided
				// outline.
				Assert.Equal(9, svg.mesh.triangles.Length);
				// SVG y grows downward while the mesh y grows upward, so y is flipped against the
				// height of 100: 100 - 50.5 = 49.5.
				Assert.Equal(new Vector3(0, 49.5f, 0), svg.mesh.vertices[1]);
				// The centre (40.5, 30) is moved by translate(10, 5) to (50.5, 35), then flipped
				// against the height: 100 - 35 = 65.
				Assert.Equal(new Vector2(50.5f, 65), svg.ellipses[0].center);
				Assert.Equal(new Vector2(2.5f, 2.5f), svg.ellipses[0].radius);
			});
		}

		[Fact]
		public void SoundProjectNumbersReadTheSameInEveryCulture()
		{
			string path = NewFile("engine.xml", "<project><name>p</name><eventgroup><name>g</name><event><name>e</name><parameter>" +
				"<name>load</name><rangemin>0.25</rangemin><rangemax>0.5</rangemax></parameter></event></eventgroup></project>");
			InGerman(() =>
			{
				FMOOD.EventSystem.Create(out FMOOD.EventSystem system);
				system.Load(path, out FMOOD.EventProject project);

				FMOOD.EventParameter load = project.GetEvent("g/e").GetParameter("load");
				Assert.Equal(0.25f, load.rangeMin);
				Assert.Equal(0.5f, load.rangeMax);
			});
		}

		[Fact]
		public void CsvLinesFillTheirFieldsAndNoMore()
		{
			// The first row has five fields for a three-slot buffer, the second has one field, and
			// the third holds a quoted comma.
			string path = NewFile("nations.csv", "a,b,c,d,e\nx\n\"q,1\",2,3\n");
			var line = new string[3];
			using (var reader = new CSVReader(path))
			{
				Assert.True(reader.ReadNextLine(line));
				Assert.Equal(new[] { "a", "b", "c" }, line);
				Assert.True(reader.ReadNextLine(line));
				// Slots that the short row does not reach are set to null rather than keeping "b"
				// and "c" from the row before.
				Assert.Equal(new[] { "x", null, null }, line);
				Assert.True(reader.ReadNextLine(line));
				Assert.Equal(new[] { "q,1", "2", "3" }, line);
				// The trailing newline does not produce a fourth, empty line.
				Assert.False(reader.ReadNextLine(line));
			}
		}

		[Fact]
		public void EncryptedArchivesPackUnpackAppendAndDelete()
		{
			string dir = Path.GetDirectoryName(NewFile("x"));
			// Application.persistentDataPath is pointed at this test's folder before any ZipUtil
			// call runs.
			Application.persistentDataPath = dir;
			string F(string name) { return Path.Combine(dir, name); }

			string save = F("save.dat");
			ZipUtil.SaveJSONEncrypted(new Dictionary<string, object> { ["streak"] = 3L, ["name"] = "rider" }, save);
			Assert.Equal(3L, ZipUtil.LoadJSONEncrypted(save)["streak"]);
			using (FileStream s = File.OpenRead(save)) Assert.True(SecurityUtil.IsEncrypted(s));
			using (var plain = new MemoryStream(Encoding.ASCII.GetBytes("{\"streak\":3}"))) Assert.False(SecurityUtil.IsEncrypted(plain));

			File.WriteAllText(F("track.txt"), "short");
			// Both targets are filled with 5000 characters first. Reading back only "short" then
			// shows that packing and unpacking replace the whole file instead of writing over its
			// start.
			File.WriteAllText(F("track.pak"), new string('x', 5000));
			File.WriteAllText(F("track.out"), new string('y', 5000));
			Assert.True(ZipUtil.PackFile(F("track.txt"), F("track.pak")));
			// The packed entry is looked up by the source file's name alone, not its full path.
			Assert.True(ZipUtil.UnpackFile("track.txt", F("track.pak"), F("track.out")));
			Assert.Equal("short", File.ReadAllText(F("track.out")));

			string zip = F("blobs.zip");
			Assert.True(ZipUtil.AppendZip("a.txt", new MemoryStream(Encoding.ASCII.GetBytes("first")), zip));
			Assert.True(ZipUtil.AppendZip("b.txt", new MemoryStream(Encoding.ASCII.GetBytes("second")), zip));
			Assert.True(ZipUtil.DeleteZipEntry("a.txt", zip));
			Assert.True(ZipUtil.UnpackFile("b.txt", zip, F("b.out")));
			Assert.Equal("second", File.ReadAllText(F("b.out")));
			// After the delete, the removed entry no longer unpacks, while b.txt still does.
			Assert.False(ZipUtil.UnpackFile("a.txt", zip, F("a.out")));

			// An archive that does not read takes no entry and stays encrypted on disk as it was.
			var corrupt = new MemoryStream();
			// The bytes pass the encryption step but are not an archive, so the file looks
			// encrypted yet cannot be opened as a zip.
			SecurityUtil.FastEncrypt(new MemoryStream(Encoding.ASCII.GetBytes("not a zip")), corrupt);
			File.WriteAllBytes(zip, corrupt.ToArray());
			Assert.False(ZipUtil.AppendZip("c.txt", new MemoryStream(Encoding.ASCII.GetBytes("third")), zip));
			Assert.Equal(corrupt.ToArray(), File.ReadAllBytes(zip));
		}

		/// <summary>
		/// Counts Dispose calls so the test can see exactly when, and how often, a pool disposed an
		/// object.
		/// </summary>
		sealed class Counted : IDisposable
		{
			public int disposed;
			public void Dispose() { disposed++; }
		}

		[Fact]
		public void AndroidWrappersJoinTheOpenPoolAndGoWithIt()
		{
			var outer = new Counted();
			// Adding an object when no pool is open throws instead of being ignored.
			Assert.Throws<InvalidOperationException>(() => Android.DisposePool.AddDisposable(outer));  // no open pool
			var inner = new Counted();
			using (Android.DisposePool.NewPool())
			{
				Android.DisposePool.AddDisposable(outer);
				var intent = new Android.Intent("android.intent.action.VIEW", new Android.Uri());
				intent.SetPackage("com.example");
				var activity = new Android.Activity(new AndroidJavaObject("android.app.Activity"));
				activity.StartActivity(intent);
				// The inner pool disposes its own object as soon as its using block ends. The
				// outer object is disposed only when the outer block ends.
				using (Android.DisposePool.NewPool()) Android.DisposePool.AddDisposable(inner);
				Assert.Equal(1, inner.disposed);
				Assert.Equal(0, outer.disposed);
			}
			Assert.Equal(1, outer.disposed);
		}
	}
}
