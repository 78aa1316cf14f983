/*
 * Tests the ISP.exe converter end to end. Each test starts it under Mono on the Windows-1250
 * sample export, or on an altered copy written to a fresh temp directory, then checks the console
 * text it prints. Successful runs also load the isp.xml it writes and check the namespace, header,
 * employer and employee elements. For malformed input, the tests check the error message and that
 * no isp.xml was written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace isp.Tests
{
	public class IspConvTests
	{
		static readonly XNamespace ns = "http://mfcr.cz/schemas/2004/ISP/1.6/";
		static readonly Encoding win1250 = Encoding.GetEncoding("windows-1250");
		/// <summary>
		/// Resolved once, when the type is initialized, so every test reads the same sample file.
		/// </summary>
		static readonly string sample = Path.Combine(FindRoot(), "samples", "isp.txt");

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs parent directories until one holds samples/isp.txt; if none does, dir ends up
			// null and Path.Combine throws, failing type initialization.
			while (!File.Exists(Path.Combine(dir, "samples", "isp.txt")))
			{
				// Trimming the trailing separator matters: GetDirectoryName(".../bin/Debug/")
				// would return ".../bin/Debug" itself, while ".../bin/Debug" yields ".../bin".
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			}
			return dir;
		}

		// Starts ISP.exe under Mono as a user does, with standard input closed so that the
		// closing ReadLine returns; gives back what it printed.
		static string Run(params string[] args)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ISP.exe");
			// Each argument is wrapped in quotes so paths with spaces stay one argument; with no
			// arguments only the exe path is passed.
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
			};
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			// A UTF-8 locale for Mono matches StandardOutputEncoding, so Czech messages compare
			// correctly.
			psi.EnvironmentVariables["LANG"] = "C.UTF-8";
			using (Process p = Process.Start(psi))
			{
				p.StandardInput.Close();
				// Reading to the end before WaitForExit keeps a full output pipe from blocking the
				// child.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				// The closing prompt is printed on success and on errors, so its absence means the
				// program stopped early.
				Assert.Contains("Stiskněte Enter pro ukončení", output);
				return output;
			}
		}

		static string TempDir()
		{
			// The "N" format gives 32 hex digits with no hyphens; directories are never deleted.
			string dir = Path.Combine(Path.GetTempPath(), "isp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void ConvertsSample()
		{
			// This "out" subdirectory is not created here, so the program must create it.
			string outDir = Path.Combine(TempDir(), "out");
			string output = Run(sample, outDir);

			Assert.Contains("Výstup byl uložen do", output);
			XDocument doc = XDocument.Load(Path.Combine(outDir, "isp.xml"));
			XElement root = doc.Root;
			Assert.Equal(ns + "ISP", root.Name);
			Assert.Equal("1.6", (string)root.Attribute("verze"));
			Assert.Equal("2004-03-15T08:30:00", (string)root.Element(ns + "vytvoreno"));
			Assert.Equal("Jan Novák", (string)root.Element(ns + "autor"));
			XElement employer = root.Element(ns + "zamestnavatel");
			Assert.Equal("Žluťoučká s.r.o.", (string)employer.Element(ns + "AA0113"));
			Assert.Equal("12", (string)employer.Element(ns + "AA0179"));
			XElement[] employees = employer.Elements(ns + "zamestnanec").ToArray();
			Assert.Equal(2, employees.Length);
			Assert.Equal("Jan", (string)employees[0].Element(ns + "AA0126"));
			Assert.Equal("00123", (string)employees[0].Element(ns + "AA0013"));
			Assert.Equal("Šťastná", (string)employees[1].Element(ns + "AA0231"));
			Assert.Equal("57", (string)employees[1].Element(ns + "AA0690"));

			// Rows past the "******" marker are no employees; without the marker the last row is one.
			string[] lines = File.ReadAllLines(sample, win1250);
			string dir = TempDir();
			File.WriteAllLines(Path.Combine(dir, "za.txt"), lines.Concat(new[] { "konec", "" }), win1250);
			File.WriteAllLines(Path.Combine(dir, "bez.txt"), lines.Take(lines.Length - 1), win1250);
			foreach (string name in new[] { "za", "bez" })
			{
				Run(Path.Combine(dir, name + ".txt"), Path.Combine(dir, name));
				XElement list = XDocument.Load(Path.Combine(dir, name, "isp.xml")).Root.Element(ns + "zamestnavatel");
				Assert.Equal(2, list.Elements(ns + "zamestnanec").Count());
			}
		}

		[Fact]
		public void RefusesBadCommandLine()
		{
			string usage = Run();
			Assert.Contains("**CHYBA: Neplatné parametry.", usage);
			Assert.Contains("ISP vstup výstup", usage);

			string missing = Path.Combine(TempDir(), "chybi.txt");
			// The file lives in a new, empty temp directory, so it cannot exist.
			Assert.Contains("**CHYBA: Vstupní soubor \"" + missing + "\" nebyl nalezen.", Run(missing, TempDir()));
		}

		[Theory]
		[InlineData("empty", "Zdrojový soubor neobsahuje data.")]
		[InlineData("header7", "Hlavička zdrojového souboru obsahuje pouze 7 položek.")]
		[InlineData("noCompany", "Nebyl nalezen zaměstnavatel.")]
		[InlineData("company10", "Záznam zaměstnavatele obsahuje pouze 10 položek")]
		[InlineData("noEmployees", "Seznam zaměstnanců nebyl nalezen.")]
		[InlineData("employee57", "Záznam zaměstnance obsahuje 57 položek. Řádek 6")]
		public void RefusesMalformedExport(string variant, string message)
		{
			string[] lines = File.ReadAllLines(sample, win1250);
			switch (variant)
			{
				case "empty": lines = new string[0]; break;
				// Cutting at the last '|' drops the final field of the header row.
				case "header7": lines[0] = lines[0].Substring(0, lines[0].LastIndexOf('|')); break;
				case "noCompany": lines[1] = "======="; break;
				case "company10": lines[2] = lines[2].Substring(0, lines[2].LastIndexOf('|')); break;
				case "noEmployees": lines[3] = "======"; break;
				// Index 5 is the sixth line, matching "Řádek 6" in the expected message.
				case "employee57": lines[5] = lines[5].Substring(0, lines[5].LastIndexOf('|')); break;
			}
			string dir = TempDir();
			string input = Path.Combine(dir, variant + ".txt");
			File.WriteAllLines(input, lines, win1250);
			string outDir = Path.Combine(dir, "out");

			Assert.Contains("**CHYBA: " + message, Run(input, outDir));
			// A refused export must write no isp.xml.
			Assert.False(File.Exists(Path.Combine(outDir, "isp.xml")));
		}
	}
}
