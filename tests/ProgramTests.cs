using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace JGOptimizer.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// Runs the built program through dotnet with the given arguments and returns its standard
		/// output.
		/// </summary>
		static String Run(params String[] args)
		{
			ProcessStartInfo p = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			p.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "JGOptimizer.dll"));
			foreach (String a in args)
				p.ArgumentList.Add(a);
			// ReadToEnd waits until the program closes its output, so the returned text is
			// complete.
			using (Process r = Process.Start(p))
				return r.StandardOutput.ReadToEnd();
		}

		[Fact]
		public void OptimizesListing()
		{
			String inf = Path.GetTempFileName(), outf = inf + ".out";
			// Latin1 keeps the non-ASCII character a single byte, matching how the output is read
			// back.
			File.WriteAllText(inf, "; comment\n\nMOV \xe1,1\nPUSH $00000005\nPOP AX\nPUSH $00000010\nPOP CX\nPUSH BX\nPOP BX\n"
				+ "PUSH A\nPUSH B\nPOP X\nPOP B\nPUSH C\nADD\nPUSH D\nPUSH E\nPOP F\n", System.Text.Encoding.Latin1);
			Assert.Equal("Done, 6 type I Hits, 1 type II Hits\n", Run(inf, outf));
			Assert.Equal("MOV \xe1,1\n  MOVI AX,$00000005\n  MOV.D CX,$00000010\n  MOV.D X,B\n  MOV.D B,A\nPUSH C\nADD\nPUSH D\n  MOV.D F,E\n",
				File.ReadAllText(outf, System.Text.Encoding.Latin1));
			// Pushes without pops leave nothing to rewrite, so the output equals the input.
			File.WriteAllText(inf, "PUSH A\nPUSH B\n");
			Run(inf, outf);
			Assert.Equal("PUSH A\nPUSH B\n", File.ReadAllText(outf));
		}

		[Fact]
		public void PrintsUsageForOneArgument()
		{
			// One argument instead of two triggers the usage text.
			Assert.Contains("Usage: jgoptimizer input output", Run("in.asm"));
		}
	}
}
